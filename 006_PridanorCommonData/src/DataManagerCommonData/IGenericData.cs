/*
 * Time-stamped data items that carry an internal time and a display offset and can be compared to
 * one another.
 */
using System;
using System.Xml.Serialization;

namespace Pridanor.Common.Data.DataManagerCommonData
{
    public interface IGenericData : IComparable
    {
        DateTime InternalTime { get; set; }

        TimeSpan DisplayOffset { get; set; }
    }
}
