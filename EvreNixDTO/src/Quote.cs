namespace EvreNix.DTO
{
  /// <summary>
  /// One quote of the program; Day is the program day on which it unlocks.
  /// </summary>
  public class Quote
  {
    public int Id { get; set; }
    public int Day { get; set; }
    public int CategoryId { get; set; }
    public int AuthorId { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string Text { get; set; }
    public string Image { get; set; }
    public string Share { get; set; }
  }
}
