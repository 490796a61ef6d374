/*
 * Plain data holder for a team's numeric id and name.
 */
namespace EvreNix.DTO
{
  public class Team
  { 
    public int Id { get; set; }
    public string Name { get; set; }
  }
}
