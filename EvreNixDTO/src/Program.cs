/*
 * Bundles category, author and quote lists; each list stays null until assigned.
 */
using System.Collections.Generic;

namespace EvreNix.DTO
{
  public class Program
  {    
    public List<Category> Categories { get; set; }

    public List<Author> Authors { get; set; }

    public List<Quote> Quotes { get; set; }
  }
}
