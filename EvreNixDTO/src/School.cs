/*
 * A school by id and name, as GetSchools and GetDefaultSchools list them.
 */
namespace EvreNix.DTO
{
  public class School
  {
    public int Id { get; set; }
    public string Name { get; set; }
  }
}
