using System;

namespace Pridanor.Common.Data
{
    public class TablePartition<t>
    {
        #region Properties

        /// <summary>
        /// Index of the column used to create the partition within the table.
        /// </summary>
        public int PartitionNumber { get { return partitionNumber; } set { partitionNumber = value; } }

        /// <summary>
        /// Number of rows within the partition.
        /// </summary>
        public int RowCount { get { return rowCount; } set { rowCount = value; } }

        /// <summary>
        /// Column index the paritions are based off of.
        /// </summary>
        public t PartitionFunctionValue { get { return partitionFunctionValue; } set { partitionFunctionValue = value; } }

        #endregion
        #region private fields

        private int partitionNumber;
        private int rowCount;
        private t partitionFunctionValue;

        #endregion

        #region Constructors

        public TablePartition()
        {

        }

        #endregion
    }
}
