using System;
using System.Xml;
using Pridanor.Common.Data;
using Xunit;

namespace DataManager.Tests
{
    public class PatientRecordsAndArchiveTests
    {
        [Fact]
        public void A1cDateIsKeptThroughItsXml()
        {
            // The edit window's date picker binds Date; the A1c tab and reports read TimeStamp.
            XA1cData xA1c = new XA1cData { Value = 6.5, Date = new DateTime(2024, 3, 1) };

            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(xA1c.Element.OuterXml);
            XA1cData xLoaded = new XA1cData(xDoc.DocumentElement);

            Assert.Equal(new DateTime(2024, 3, 1), xLoaded.Date);
            Assert.Equal(new DateTimeOffset(new DateTime(2024, 3, 1)), xLoaded.TimeStamp);
        }
    }
}
