/*
 * A category that quotes link to through their CategoryId, with texts.
 */
namespace EvreNix.DTO
{
  public class Category
  {
    public int Id { get; set; }
    public string Name { get; set; }
    public string Title { get; set; }
    public string Text { get; set; }
  }
}
