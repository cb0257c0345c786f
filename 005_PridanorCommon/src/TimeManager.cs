using System;

namespace Pridanor.Common
{
  /// <summary>
  /// Utility class to manage time options that can be mocked for testing etc
  /// </summary>
  public static class TimeManager
  {
    #region [ Private Properties ]
    static ITimeProvider timeProvider;
    #endregion

    #region [ Public Properties ]
    public static ITimeProvider TimeProvider
    {
      get
      {
        return timeProvider;
      }
      set
      {
        timeProvider = value;
      }
    }

    public static DateTimeOffset DateTimeOffsetNow 
    { 
      get 
      {
        return TimeProvider.DateTimeOffsetNow; 
      } 
    }

    public static DateTimeOffset DateTimeOffsetUtcNow 
    { 
      get 
      { 
        return TimeProvider.DateTimeOffsetUtcNow; 
      } 
    }

    public static DateTime DateTimeNow 
    { 
      get 
      { 
        return TimeProvider.DateTimeNow; 
      } 
    }

    public static DateTime DateTimeUtcNow
    { 
      get 
      { 
        return TimeProvider.DateTimeUtcNow; 
      }
    }

    public static TimeSpan Delta
    {
      get
      {
        return TimeProvider.Delta;
      }
      set
      {
        TimeProvider.Delta = value;
      }
    }
    #endregion

    #region [ Public Methods ]
    /// <summary>
    /// Add an increment to the current 'delta' value or start a delta if one was never set
    /// </summary>
    /// <param name="increment">Amount of time to increment (or add to dc.Delta). It can be negative.</param>
    public static void IncrementDelta(TimeSpan increment)
    {
      TimeProvider.IncrementDelta(increment);
    }
    #endregion

    #region [ Constructor ]
    static TimeManager()
    {
      timeProvider = new RealTime();
    }
    #endregion
  }
}
