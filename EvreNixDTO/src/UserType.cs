/*
 * Names the two user kinds, Player and Other.
 */
namespace EvreNix.DTO
{
  public enum UserType
  {
    /// <summary>
    /// Player is value zero, so an unset UserType reads as Player.
    /// </summary>
    Player, //default
    Other
  }
}
