/*
 * Carries a registration outcome: a success flag, error messages, and the assigned profile id,
 * program start date and reminder time.
 */
using System;
using System.Collections.Generic;

namespace EvreNix.DTO
{
  public class RegistrationResult
  {
    public bool Success { get; set; }

    public List<string> Errors { get; set; }    

    public DateTime ProgramStartDate { get; set; }

    public int ProfileId { get; set; }

    public DateTime ReminderTime { get; set; }    
  }
}
