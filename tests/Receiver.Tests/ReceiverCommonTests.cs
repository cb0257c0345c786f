/*
 * Checks how receiver records are read from raw bytes. An EGV record of revision 5 is parsed from
 * a known layout at a non-zero offset, and a transmitter info record is written to XML. The tests
 * also check that an unknown revision and a buffer too short are refused.
 */
using System;
using Pridanor.Common;
using Pridanor.Receiver.Common;
using Xunit;

namespace Receiver.Tests
{
    public class ReceiverCommonTests
    {
        [Fact]
        public void EgvRecordRevision5IsParsedFromItsBytes()
        {
            // Three padding bytes, then the 27 bytes of a revision 5 record, so the test also
            // shows the offset is honoured.
            byte[] data = new byte[3 + 27];
            int offset = 3;
            BitConverter.GetBytes(100u).CopyTo(data, offset);          // system seconds
            // The display clock runs 60 seconds ahead of the system clock (160 - 100); applied to
            // the EGV system time of 90, this gives the display time of 150 asserted below.
            BitConverter.GetBytes(160u).CopyTo(data, offset + 4);      // display seconds
            BitConverter.GetBytes(90u).CopyTo(data, offset + 8);       // EGV system seconds
            BitConverter.GetBytes(7000u).CopyTo(data, offset + 12);    // EGV transmitter seconds
            BitConverter.GetBytes((ushort)123).CopyTo(data, offset + 16);
            BitConverter.GetBytes((ushort)130).CopyTo(data, offset + 18);
            data[offset + 20] = (byte)TrendArrow.SingleUp;
            data[offset + 21] = (byte)NoiseMode.Clean;
            // The filtered rate stored as the signed byte -15, which the record reads back as
            // -1.5.
            data[offset + 22] = unchecked((byte)(sbyte)-15);
            data[offset + 23] = 6;
            data[offset + 24] = 0x08;                                  // backfilled

            EGVRecord record = new EGVRecord(data, offset, 5);

            Assert.Equal(123, record.GlucoseValue);
            Assert.Equal(130, record.PredictedGlucoseValue);
            Assert.Equal(TrendArrow.SingleUp, record.TrendArrow);
            Assert.Equal(-1.5, record.FilteredRateDouble);
            Assert.True(record.IsBackfilled);
            Assert.False(record.IsDisplayOnly);
            Assert.Equal(new DateTime(2009, 1, 1).AddSeconds(90), record.EGVSystemTime);
            Assert.Equal(new DateTime(2009, 1, 1).AddSeconds(150), record.EGVDisplayTime);
            Assert.Equal(ReceiverRecordType.EGVData, record.RecordType);
            Assert.Equal("123", record.ToXml().GetAttribute("GlucoseValue"));
        }

        [Fact]
        public void TransmitterInfoRecordIsWrittenToXml()
        {
            var record = new TransmitterInfoRecord(new byte[64], 0, 1);

            Assert.True(record.ToXml().HasAttribute("Transmitter_Activate_By_Date"));
        }

        [Fact]
        public void EgvRecordOfUnknownRevisionIsRefused()
        {
            // Revision 9 is refused even though 64 bytes would be long enough.
            Assert.Throws<PridaNorException>(() => new EGVRecord(new byte[64], 0, 9));
        }

        [Fact]
        public void EgvRecordBeyondTheDataIsRefused()
        {
            // Twenty bytes from offset 0 fall short of the 27 bytes the revision 5 test above lays
            // out.
            Assert.Throws<ArgumentException>(() => new EGVRecord(new byte[20], 0, 5));
        }
    }
}
