using System.Collections.Generic;

namespace Pridanor.Receiver.Secure.Schema
{
    internal partial class RecordDefinition
    {
        private readonly int recordId;

        /// <summary>
        /// The record type identifier given in the schema, or -1 when the schema gives none.
        /// </summary>
        internal int RecordId
        {
            get
            {
                return recordId;
            }
        }

        private RecordDefinition(string name, int byteLength, int offset, int index, int recordId, int recordSpace, List<IStructureElement> fields)
            : base(name, byteLength, offset, index, fields, System.Array.Empty<int>(), false)
        {
            this.recordId = recordId;
            RecordSpace = recordSpace;
        }
    }
}
