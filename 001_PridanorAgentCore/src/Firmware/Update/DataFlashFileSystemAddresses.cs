namespace Pridanor.Agent.Core.Firmware.Update
{
    /// <summary>
    /// This class defines the methods that are used to work with the dataflash addresses of the Firmware App Image.
    /// Dataflash is organized into blocks of 4096 bytes with a block of 128 bytes of spare area.
    /// </summary>
    public class DataFlashFileSystemAddresses
    {
        /// <summary>
        /// This method returns the first byte address of the block containing the address provided.
        /// It also returns the offset within the block of the byte at the address provided.
        /// </summary>
        /// <param name="address">An address in the data flash file system</param>
        /// <param name="offsetInBlock">The offset within the block (smaller than block) of the byte at the address provided.</param>
        /// <returns>The first byte of the block in the data flash file system.</returns>
        internal static uint GetFirstByteAddressInBlock(uint address, out uint offsetInBlock)
        {
            // 4224 is one whole block, 4096 data bytes plus 128 spare bytes, so integer division
            // gives the block index. For example, address 9000 is in block 2.
            uint dataflashBlock = address / 4224u;
            // The offset is always below 4224 and may land in the spare area; for 9000 it is 552.
            offsetInBlock = address % 4224u;

            // For 9000 this returns 8448, the first byte of block 2.
            return dataflashBlock * 4224u;
        }
    }
}
