using System;
using System.Collections.Generic;
using System.Resources;

namespace Pridanor.Common
{
  /// <summary>
  /// This is a utility class used for multi-lingual support.
  /// </summary>
  public class GlobalizationUtils
  {
    /// <summary>
    /// This method converts our common days of week to .net's standard days of week enum.
    /// </summary>
    /// <param name="daysOfWeekList"></param>
    /// <returns></returns>
    public static List<DayOfWeek> GetSystemDayOfWeek(List<DaysOfWeek> daysOfWeekList)
    {
      var tmp = new List<DayOfWeek>();
      foreach (var dayOfWeek in daysOfWeekList)
      {
        //Monday - Sunday
        if (Enum.IsDefined(typeof(DayOfWeek), dayOfWeek.ToString()))
        {
          tmp.Add((DayOfWeek)Enum.Parse(typeof(DayOfWeek), dayOfWeek.ToString()));
        }
      }
      return tmp;
    }
  }
}
