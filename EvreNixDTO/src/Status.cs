/*
 * Pairs a profile id with a 64-bit quotes status value.
 */
namespace EvreNix.DTO
{
  public class Status
  {    
    public int ProfileId { get; set; }

    public long QuotesStatus { get; set; }
  }
}
