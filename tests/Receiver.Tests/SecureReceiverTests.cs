/*
 * Exercises the secure receiver's building blocks without a device. It reads a firmware header's
 * XML attributes into a dynamic record and calls the API's version check by reflection. It also
 * covers schema loading and bitfield decoding in a record built from a schema structure. The last
 * tests check the bit helpers at bit 31 and the byte layout and limits of composed packets.
 */
using System;
using System.Reflection;
using System.Text;
using System.Xml;
using Pridanor.Receiver.Secure;
using Pridanor.Receiver.Secure.Schema;
using Xunit;

namespace Receiver.Tests
{
    public class SecureReceiverTests
    {
        /// <summary>
        /// Attributes only; the record reads them by name, so no schema is involved.
        /// </summary>
        private const string FirmwareHeaderXml =
            "<FirmwareHeader SchemaId=\"7\" SoftwareVersion=\"2.4.3.4\" FirmwareVersion=\"2.4.3.4\" ProductName=\"Receiver\" />";

        /// <summary>
        /// A minimal schema whose only structure, Status, is a 2-byte bitfield of four entries of
        /// 1, 3, 1 and 8 bits.
        /// </summary>
        private const string SchemaXml =
            "<ReceiverSchema version=\"1.2\" SchemaID=\"7\"><common><CommonStructs>" +
            "<Enumerations/>" +
            "<Structures><Status Size=\"2\"><bitfield Size=\"2\">" +
            "<Low Bits=\"1\" Type=\"uint16\"/><Mode Bits=\"3\" Type=\"uint16\"/><High Bits=\"1\" Type=\"uint16\"/><Count Bits=\"8\" Type=\"uint16\"/>" +
            "</bitfield></Status></Structures>" +
            "<Unions/></CommonStructs></common>" +
            "<Database><Structures/></Database><Commands><Enumerations/><Structures/></Commands></ReceiverSchema>";

        [Fact]
        public void FirmwareHeaderFieldsAreReadByNameInAnyCase()
        {
            IDynamicRecord header = ReadOnlyDynamicRecord.CreateFromXmlNodeAttributes("receiver-firmware-header", Encoding.ASCII.GetBytes(FirmwareHeaderXml));

            Assert.Equal("2.4.3.4", header[EnumNames.SwVersion]);
            // The lower-case name still matches the ProductName attribute, while an unknown name
            // throws rather than returning null.
            Assert.Equal("Receiver", header["productname"]);
            Assert.Throws<PridanorException>(() => header["NoSuchField"]);
            // a header read again from the same bytes is the same key
            Assert.Single(new System.Collections.Generic.HashSet<IDynamicRecord> { header, ReadOnlyDynamicRecord.CreateFromXmlNodeAttributes("receiver-firmware-header", Encoding.ASCII.GetBytes(FirmwareHeaderXml)) });
        }

        [Fact]
        public void ApiVersionAcceptsDeviceOfItsGenerationOnly()
        {
            // The check is private and static, so it is called by reflection; its third argument
            // is passed as null and its result is unboxed to bool.
            MethodInfo check = typeof(SecureReceiverApi).GetMethod("DoCheckCompatibleApiVersion", BindingFlags.NonPublic | BindingFlags.Static);
            Func<string, bool> compatible = device =>
            {
                object[] arguments = { new Version(device), SecureReceiverApi.ApiVersion, null };
                return (bool)check.Invoke(null, arguments);
            };

            Assert.True(compatible("2.4.3.4"));
            Assert.False(compatible("2.5.0.1"));
            Assert.False(compatible("3.0.0.0"));
        }

        [Fact]
        public void SchemaXmlGivesVersionAndId()
        {
            ReceiverSchema schema = ReceiverSchema.Create(SchemaXml);

            Assert.Equal(new Version(1, 2), schema.Version);
            Assert.Equal("7", schema.ID);
            // Status sits only under common and the Database structures are empty, so no record
            // definition carries that name.
            Assert.False(schema.ContainsRecordDefinition("Status"));
        }

        [Fact]
        public void SchemaWithoutRootIsRejected()
        {
            // The root element must be ReceiverSchema; a schema with any other root name is
            // refused.
            Assert.Throws<PridanorException>(() => ReceiverSchema.Create("<Schema version=\"1.0\"/>"));
        }

        [Fact]
        public void DynamicRecordReadsBitfieldEntriesAtTheirBitPositions()
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(SchemaXml);
            XmlNode status = document.SelectSingleNode("//Structures/Status");
            // Built straight from the Status node with empty enumeration and structure tables,
            // since its entries use only plain uint16 types.
            var definition = BasicStructureDefinition.CreateBasicStructureDefinition(status, 0, 0,
                new System.Collections.Generic.Dictionary<string, EnumerationDefinition>(),
                new System.Collections.Generic.Dictionary<string, BasicStructureDefinition>(), false);
            // Low = 0 (bit 0), Mode = 1 (bits 1-3), High = 1 (bit 4), Count = 0x5A (bits 5-12): 0x0B52, at offset 2
            byte[] data = { 0xFF, 0xFF, 0x52, 0x0B };

            // Reading starts at offset 2; the two 0xFF bytes before it would turn every entry on
            // if they were read instead.
            IDynamicRecord record = DynamicRecord.Create(definition, data, 2);

            // The four entries, 13 bits in all, fit the 2 bytes Status declares.
            Assert.Equal(2, definition.ByteLength);
            // One-bit entries come back as bool and wider entries as integers.
            Assert.Equal(false, record["Low"]);
            Assert.Equal(1, record["Mode"]);
            Assert.Equal(true, record["High"]);
            Assert.Equal(0x5A, record["Count"]);
            Assert.Throws<PridanorException>(() => record["Missing"]);
            // a record over a copy of the same bytes is the same key
            Assert.Single(new System.Collections.Generic.HashSet<IDynamicRecord> { record, DynamicRecord.Create(definition, (byte[])data.Clone(), 2) });
        }

        [Fact]
        public void BitHelpersReachTheTopBitOfUInt32()
        {
            // All 32 bits come back as 0x80000001 in a long, so the top bit is not lost to a sign.
            Assert.Equal(0x80000001L, ReceiverApiHelpers.GetIntegerFromBits(0x80000001u, 0, 32));
            // Setting one bit at position 31 of zero gives 0x80000000.
            Assert.Equal(0x80000000u, ReceiverApiHelpers.SetIntegerFromBits(0u, 31, 1, 1));
        }

        [Fact]
        public void PacketHoldsCommandLengthAndParametersLittleEndian()
        {
            // The packet tool is built with the 1020-byte payload limit declared at the end of the
            // class.
            PacketTools packet = new PacketTools(PridanorConstantsMaxPayload);

            packet.ComposePacket(SecurityLevel.Authenticated, ReceiverCommand.WriteFlashChunk,
                (byte)0x01, true, (short)-2, (ushort)0x0304, 0x05060708, 0x090A0B0Cu, 0x0102030405060708L, new byte[] { 0xAA, 0xBB });

            // The command comes first, then the payload length 0x0018 = 24 (1 + 1 + 2 + 2 + 4 + 4
            // + 8 + 2 bytes of parameters). Each parameter follows low byte first: true as 0x01,
            // -2 as FE FF, and the byte array as it is.
            Assert.Equal(new byte[]
            {
                0x34, 0x00, 0x18, 0x00,
                0x01, 0x01, 0xFE, 0xFF, 0x04, 0x03, 0x08, 0x07, 0x06, 0x05, 0x0C, 0x0B, 0x0A, 0x09,
                0x08, 0x07, 0x06, 0x05, 0x04, 0x03, 0x02, 0x01, 0xAA, 0xBB
            }, packet.GetPacket());
        }

        [Fact]
        public void PacketRefusesUnknownParametersAndOverlongPayloads()
        {
            PacketTools packet = new PacketTools(PridanorConstantsMaxPayload);

            // A string is not a parameter type the tool writes, and 1021 bytes is one past the
            // limit; both throw ArgumentException.
            Assert.Throws<ArgumentException>(() => packet.ComposePacket(SecurityLevel.Authenticated, ReceiverCommand.Ping, "text"));
            Assert.Throws<ArgumentException>(() => packet.ComposePacket(SecurityLevel.Authenticated, ReceiverCommand.Ping, new byte[PridanorConstantsMaxPayload + 1]));
        }

        private const int PridanorConstantsMaxPayload = 1020;
    }
}
