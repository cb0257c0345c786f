/*
 * Internal shape of a paged query result: a record count, start positions for the next and
 * previous pages, and the records as XML, serializable through GetObjectData.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Xml.Linq;

namespace Pridanor.Common.Data
{
    internal interface IQueryResult
    {
        int Count { get; set; }
        int NextStart { get; set; }
        int PreviousStart { get; set; }
        XObject Records { get; }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        void GetObjectData(SerializationInfo info, StreamingContext context);
    }
}
