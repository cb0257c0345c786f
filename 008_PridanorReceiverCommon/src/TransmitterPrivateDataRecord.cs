/*
 * Wraps one transmitter private data record read from a byte buffer at an offset, and exposes its
 * fields for display and XML export. The constructor accepts only revision 1. It has
 * ReceiverTools.DatabaseRecordFactory parse the bytes into an inner record, then calls InitHeader,
 * which checks IsHeader and, when it is set, parses PayloadBytes again as a header record. Scalar
 * fields are fetched by name from the inner record through DoGetProperty and
 * CommonTools.GetProperty. The Header* string properties read the cached header and fall back to
 * an empty string. ToXml writes the fields as attributes, then adds either the header's own XML or
 * the raw payload.
 */
using System;
using d42o_1b0x7m8717vup5h2pvpdhbtl9n;
using mijnnz5ik9arlux5bntuijkg79g80;
using nk7yip4s72chrag2qj14j41m7ehsk0;
using k3p6qfrx9wzmnmypdkrq3hotk526sn;
using Pridanor.Common;
using Pridanor.Common.Data;

namespace Pridanor.Receiver.Common
{
	public class TransmitterPrivateDataRecord : IGenericRecord
	{
		/// <summary>
		/// Parsed inner record. SystemSeconds, DisplaySeconds, IsHeader, the payload, both
		/// timestamps and RecordType are all read from it.
		/// </summary>
		private ReceiverTransmitterPrivateDataRecord _requestRecord;

		private int _recordRevision;

		/// <summary>
		/// Set only by InitHeader and left null unless IsHeader was true at construction, which is
		/// why each Header* property checks IsHeader before touching it.
		/// </summary>
		private TransmitterPrivateDataHeaderRecord _header;

		/// <summary>
		/// The constructor does not fill this, so it stays 0 until a caller assigns RecordNumber,
		/// and ToXml writes whatever value it holds at that time.
		/// </summary>
		private uint _recordNumber;

		private uint _pageNumber;

		private object _tag;

		public int RecordRevision
		{
			get
			{
				return _recordRevision;
			}
			private set
			{
				_recordRevision = value;
			}
		}

		public TransmitterPrivateDataRecord(byte[] data, int offset, int recordRevision)
		{
			// Only revision 1 is parsed; any other value, such as 2, goes straight to the
			// exception below without building the inner record.
			if (recordRevision == 1)
			{
				_requestRecord = (ReceiverTransmitterPrivateDataRecord)ReceiverTools.DatabaseRecordFactory(_requestRecord.RecordType, recordRevision, data, offset);
				// RecordRevision must be set before InitHeader, because IsHeader and PayloadBytes
				// go through DoGetProperty, which picks its source by revision and throws for
				// anything other than 1 or 2.
				RecordRevision = recordRevision;
				InitHeader(recordRevision);
				return;
			}
			throw new PridaNorException(string.Format(rmA1YwidQkKtKvsHW4z8.JOM8sWI2UQMTh085UdO0(2080259732), recordRevision, ReceiverRecordType.TransmitterPrivateData.ToString()));
		}

		private void InitHeader(int revision)
		{
			// Cleared first so that a record whose IsHeader is false ends with a null Header.
			Header = null;
			if (IsHeader)
			{
				// The header is parsed from offset 0 of the payload, using the same revision as
				// the outer record.
				Header = new TransmitterPrivateDataHeaderRecord(PayloadBytes, 0, revision);
			}
		}

		/// <summary>
		/// Reads a named property from the inner record through CommonTools.GetProperty; both known
		/// revisions use the same object, and an unknown revision throws.
		/// </summary>
		private T DoGetProperty<T>(string propertyName)
		{
			object informationObject = null;
			if (RecordRevision == 1)
			{
				informationObject = _requestRecord;
			}
			else if (RecordRevision == 2)
			{
				informationObject = _requestRecord;
			}
			else
			{
				throw new PridaNorException(string.Format(rmA1YwidQkKtKvsHW4z8.JOM8sWI2UQMTh085UdO0(2080259732), RecordRevision, ReceiverRecordType.TransmitterPrivateData.ToString()));
			}
			return CommonTools.GetProperty<T>(propertyName, informationObject);
		}

		public uint SystemSeconds => DoGetProperty<uint>(rmA1YwidQkKtKvsHW4z8.JOM8sWI2UQMTh085UdO0(2080259734));

		public uint DisplaySeconds => DoGetProperty<uint>(rmA1YwidQkKtKvsHW4z8.JOM8sWI2UQMTh085UdO0(2080259735));

		public bool IsHeader => DoGetProperty<bool>(rmA1YwidQkKtKvsHW4z8.JOM8sWI2UQMTh085UdO0(2080259741));

		public byte[] PayloadBytes => DoGetProperty<byte[]>(rmA1YwidQkKtKvsHW4z8.JOM8sWI2UQMTh085UdO0(2080259733));

		public int PayloadLength => DoGetProperty<int>(rmA1YwidQkKtKvsHW4z8.JOM8sWI2UQMTh085UdO0(2080259734));

		public TransmitterPrivateDataHeaderRecord Header
		{
			get
			{
				return _header;
			}
			private set
			{
				_header = value;
			}
		}

		public string HeaderStreamLength
		{
			get
			{
				if (!IsHeader)
				{
					return "";
				}
				uint streamLength = Header.StreamLength;
				return streamLength.ToString();
			}
		}

		public string HeaderStartTransmitterTime
		{
			get
			{
				if (!IsHeader)
				{
					return "";
				}
				return Header.StartTransmitterTime.ToString();
			}
		}

		public string HeaderEndTransmitterTime
		{
			get
			{
				if (!IsHeader)
				{
					return "";
				}
				return Header.EndTransmitterTime.ToString();
			}
		}

		public string HeaderManifestHeaderIndex
		{
			get
			{
				if (!IsHeader)
				{
					return "";
				}
				uint manifestHeaderIndex = Header.ManifestHeaderIndex;
				return manifestHeaderIndex.ToString();
			}
		}

		public string HeaderStreamingPayloadCRC
		{
			get
			{
				if (IsHeader)
				{
					ushort streamingPayloadCRC = Header.StreamingPayloadCRC;
					return streamingPayloadCRC.ToString();
				}
				return "";
			}
		}

		public string HeaderTransmitterId
		{
			get
			{
				if (IsHeader)
				{
					uint transmitterId = Header.TransmitterId;
					return transmitterId.ToString();
				}
				return "";
			}
		}

		public string HeaderTransmitterCode
		{
			get
			{
				if (IsHeader)
				{
					return Header.TransmitterCode;
				}
				return "";
			}
		}

		/// <summary>
		/// Appends each payload byte, widened to int, using the format string returned for the
		/// given key; an empty payload yields an empty string.
		/// </summary>
		public string PayloadBytesString
		{
			get
			{
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
				byte[] payloadBytes = PayloadBytes;
				foreach (byte num in payloadBytes)
				{
					int num2 = Convert.ToInt32(num);
					stringBuilder.AppendFormat(rmA1YwidQkKtKvsHW4z8.JOM8sWI2UQMTh085UdO0(2080259742), num2);
				}
				return stringBuilder.ToString();
			}
		}

		public DateTime SystemTime
		{
			get
			{
				return _requestRecord.SystemTimeStamp;
			}
		}

		public DateTime DisplayTime => _requestRecord.DisplayTimeStamp;

		public ReceiverRecordType RecordType
		{
			get
			{
				return _requestRecord.RecordType;
			}
		}

		public uint RecordNumber
		{
			get
			{
				return _recordNumber;
			}
			set
			{
				_recordNumber = value;
			}
		}

		public uint PageNumber
		{
			get
			{
				return _pageNumber;
			}
			set
			{
				_pageNumber = value;
			}
		}

		public object Tag
		{
			get
			{
				return _tag;
			}
			set
			{
				_tag = value;
			}
		}

		/// <summary>
		/// A new XmlDocument owns the element, so the result is not tied to any document the caller
		/// holds.
		/// </summary>
		public System.Xml.XmlElement ToXml()
		{
			return ToXml(new System.Xml.XmlDocument());
		}

		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xOwner)
		{
			XObject xObject = new XObject(rmA1YwidQkKtKvsHW4z8.JOM8sWI2UQMTh085UdO0(2080259738), xOwner);
			xObject.SetAttribute(rmA1YwidQkKtKvsHW4z8.JOM8sWI2UQMTh085UdO0(2080259746), RecordNumber);
			xObject.SetAttribute(rmA1YwidQkKtKvsHW4z8.JOM8sWI2UQMTh085UdO0(2080259735), RecordRevision);
			xObject.SetAttribute(rmA1YwidQkKtKvsHW4z8.JOM8sWI2UQMTh085UdO0(2080259731), SystemTime);
			xObject.SetAttribute(rmA1YwidQkKtKvsHW4z8.JOM8sWI2UQMTh085UdO0(2080259739), DisplayTime);
			xObject.SetAttribute(rmA1YwidQkKtKvsHW4z8.JOM8sWI2UQMTh085UdO0(2080259734), SystemSeconds);
			xObject.SetAttribute(rmA1YwidQkKtKvsHW4z8.JOM8sWI2UQMTh085UdO0(2080259735), DisplaySeconds);
			xObject.SetAttribute(rmA1YwidQkKtKvsHW4z8.JOM8sWI2UQMTh085UdO0(2080259741), IsHeader);
			// A header record embeds the header's XML, while any other record stores its payload
			// bytes instead.
			if (IsHeader)
			{
				xObject.AppendChild(new XObject(Header.ToXml(xOwner)));
			}
			else
			{
				// A placeholder element is appended first and then replaced by the binary element
				// from DataTools.CreateBinaryXmlElement, so the payload takes the placeholder's
				// position among the children.
				XObject xObject2 = new XObject(rmA1YwidQkKtKvsHW4z8.JOM8sWI2UQMTh085UdO0(2080259733), xOwner);
				xObject.AppendChild(xObject2);
				System.Xml.XmlElement xmlElement = DataTools.CreateBinaryXmlElement(PayloadBytes, rmA1YwidQkKtKvsHW4z8.JOM8sWI2UQMTh085UdO0(2080259733), xOwner);
				xObject.Element.ReplaceChild(xmlElement, xObject2.Element);
			}
			return xObject.Element;
		}
	}
}
