/*
 * Registration fields: school id, user type, name and email address.
 */
namespace EvreNix.DTO
{
  public class Registration
  {
    public int SchoolId { get; set; }
    public UserType UserType { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }
  }
}
