/*
 * Paged query request with start, count, distinct flag, condition and order text, timeout and
 * column-info flag, plus a GetObjectData hook for custom serialization.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Pridanor.Common.Data
{
    public interface IQueryRequest
    {
        int Start { get; set; }
        int Count { get; set; }
        bool Distinct { get; set; }
        string Condition { get; set; }
        string OrderBy { get; set; }
        TimeSpan Timeout { get; set; }
        bool ColumnInfo { get; set; }
        /// <summary>
        /// Immediate callers must hold serialization formatter permission.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        void GetObjectData(SerializationInfo info, StreamingContext context);
    }
}
