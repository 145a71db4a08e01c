using System;
using System.Text;

namespace Hunter.Pun
{
    /// <summary>
    /// Packs values into a bit stream for DataStream. Bits are laid down one after another, lowest
    /// bit first, from bit 0 of byte 0; a value written with n bits keeps its n lowest bits.
    /// </summary>
    public class BitWriter
    {
        private byte[] buffer = new byte[0];
        private int bitPos;

        /// <summary>
        /// Clears the stream and makes room for bit_size bits.
        /// </summary>
        public void ReInit(int bit_size)
        {
            buffer = new byte[(bit_size + 7) / 8];
            bitPos = 0;
        }

        public void Write(bool data)
        {
            WriteBits(data ? 1UL : 0UL, 1);
        }

        public void Write<T>(T data, int bit_size) where T : struct, IConvertible
        {
            WriteBits(unchecked((ulong)data.ToInt64(null)), bit_size);
        }

        public void Write(long data)
        {
            WriteBytes(BitConverter.GetBytes(data));
        }

        public void Write(ulong data)
        {
            WriteBytes(BitConverter.GetBytes(data));
        }

        public void Write(double data)
        {
            WriteBytes(BitConverter.GetBytes(data));
        }

        public void Write(string data, CompressInfo info)
        {
            WriteBytes(Encoding.Default.GetBytes(data));
        }

        public void Write(byte[] data, CompressInfo info)
        {
            WriteBytes(data);
        }

        /// <summary>
        /// The first bytes of the stream, enough to hold bit_size bits.
        /// </summary>
        public byte[] GetData(int bit_size)
        {
            byte[] data = new byte[(bit_size + 7) / 8];
            Array.Copy(buffer, data, Math.Min(data.Length, buffer.Length));
            return data;
        }

        private void WriteBytes(byte[] bytes)
        {
            foreach (byte b in bytes)
            {
                WriteBits(b, 8);
            }
        }

        /// <summary>
        /// The buffer grows when more is written than ReInit made room for.
        /// </summary>
        private void WriteBits(ulong value, int bit_count)
        {
            int needBytes = (bitPos + bit_count + 7) / 8;
            if (needBytes > buffer.Length)
            {
                Array.Resize(ref buffer, needBytes);
            }
            for (int i = 0; i < bit_count; i++, bitPos++)
            {
                if (((value >> i) & 1UL) != 0)
                {
                    buffer[bitPos >> 3] |= (byte)(1 << (bitPos & 7));
                }
            }
        }
    }

    /// <summary>
    /// Reads a stream made by BitWriter in the order it was written.
    /// </summary>
    public class BitReader
    {
        private byte[] buffer = new byte[0];
        private int bitPos;

        public void ReInit(byte[] data)
        {
            buffer = data;
            bitPos = 0;
        }

        /// <summary>
        /// Reads the next bit_count bits into result, lowest bit first from bit 0 of result[0].
        /// Reading past the end of the stream throws.
        /// </summary>
        public void Read(int bit_count, byte[] result)
        {
            if (bitPos + bit_count > buffer.Length * 8)
            {
                throw new IndexOutOfRangeException("read past the end of the bit stream");
            }
            for (int i = 0; i < bit_count; i++, bitPos++)
            {
                if ((buffer[bitPos >> 3] & (1 << (bitPos & 7))) != 0)
                {
                    result[i >> 3] |= (byte)(1 << (i & 7));
                }
            }
        }
    }
}
