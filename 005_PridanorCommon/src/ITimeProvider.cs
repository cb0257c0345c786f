using System;

namespace Pridanor.Common
{
    /// <summary>
    /// Provides a way to control the "Date/Time" perceived by various
    /// entities within the service system.
    /// </summary>
    public interface ITimeProvider
    {
        /// <summary>
        /// Every value here is real time plus Delta, so all four move together when Delta changes.
        /// </summary>
        DateTimeOffset  DateTimeOffsetNow           { get; }
        /// <summary>
        /// The UTC and local forms differ by the offset only, not by Delta.
        /// </summary>
        DateTimeOffset  DateTimeOffsetUtcNow        { get; }

        DateTime        DateTimeNow                 { get; }
        /// <summary>
        /// Returns DateTime values without offset, so pick the UTC one when storing.
        /// </summary>
        DateTime        DateTimeUtcNow              { get; }

        /// <summary>
        /// The delta time shift that will be added to the
        /// current/actual "local" time when calculating
        /// the time values used in executing service system
        /// components.  This can be positive or negative.
        /// </summary>
        TimeSpan        Delta                       { get; set; }

        /// <summary>
        /// Adds the specified 'increment' to the current delta value.
        /// </summary>
        /// <param name="increment">The positive or negative increment value to
        /// be added to the current 'Delta'.</param>
        void            IncrementDelta(TimeSpan increment);
   }
}
