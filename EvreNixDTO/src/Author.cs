/*
 * Plain data holder for an author's numeric id, name and position.
 */
namespace EvreNix.DTO
{
  public class Author
  { 
    public int Id { get; set; }
    public string Name { get; set; }
    public string Position { get; set; }
  }
}
