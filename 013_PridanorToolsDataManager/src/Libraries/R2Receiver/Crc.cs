namespace Pridanor.R2Receiver
{
    public static class Crc
    {
        /// <summary>
        /// CRC-16 (CCITT polynomial 0x1021, initial value 0) of count bytes from offset.
        /// </summary>
        public static ushort CalculateCrc16(byte[] data, int offset, int count)
        {
            ushort crc = 0;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }
    }
}
