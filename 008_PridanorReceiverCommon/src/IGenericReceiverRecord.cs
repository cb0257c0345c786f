using System;
using System.Linq;

namespace Pridanor.Receiver.Common
{
    /// <summary>
    /// Order records by SystemTimeStamp, because DisplayTimeStamp can jump when the clock is set or
    /// daylight saving time changes.
    /// </summary>
    public interface IGenericReceiverRecord
    {
        /// <summary>
        /// System timestamp is seconds since a specific point in time (i.e. January 1, 2009  00:00:00).  This
        /// time is continuous (always increasing) and is immune to user setting time changes or daylight saving
        /// time.  Generally, it is used for logging, diagnostic and accurate time interval purposes.
        /// </summary>
        DateTime SystemTimeStamp { get; }

        /// <summary>
        /// Display timestamp is derived from the System Time and is the human readable time of day the event occurred.
        /// It takes into account time set changes and daylight saving time.
        /// </summary>
        DateTime DisplayTimeStamp { get; }

        ReceiverRecordType RecordType { get; }

        /// <summary>
        /// The 16-bit CRC as stored with the record.
        /// </summary>
        ushort RecordedCrc { get; }

        /// <summary>
        /// Size in bytes of one record of this type.
        /// </summary>
        int RecordSize { get; }
    }
}
