// Stand-in for Unity.IO.Compression: DeflateInput and OutputBuffer, the buffers a deflate encoder uses.
using System;

namespace Unity.IO.Compression
{
    /// <summary>The unread part of an input: Count bytes of Buffer from StartIndex.</summary>
    public class DeflateInput
    {
        public byte[] Buffer { get; set; }
        public int StartIndex { get; set; }
        public int Count { get; set; }

        public void ConsumeBytes(int n)
        {
            StartIndex += n;
            Count -= n;
        }
    }

    /// <summary>
    /// Writes bits least significant first (the deflate order) and whole bytes into a byte array.
    /// </summary>
    public class OutputBuffer
    {
        byte[] m_buffer;
        int m_pos;
        uint m_bits;
        int m_bitCount;

        public OutputBuffer() : this(new byte[0]) { }

        public OutputBuffer(byte[] output) { UpdateBuffer(output); }

        public void UpdateBuffer(byte[] output)
        {
            m_buffer = output;
            m_pos = 0;
        }

        public int BytesWritten { get { return m_pos; } }

        public int FreeBytes { get { return m_buffer.Length - m_pos; } }

        /// <summary>Bytes to keep free for the bits not yet written out (at least one).</summary>
        public int BitsInBuffer { get { return m_bitCount / 8 + 1; } }

        public void WriteBits(int n, uint bits)
        {
            m_bits |= (bits & (n >= 32 ? uint.MaxValue : (1u << n) - 1)) << m_bitCount;
            m_bitCount += n;
            while (m_bitCount >= 8)
            {
                m_buffer[m_pos++] = (byte)m_bits;
                m_bits >>= 8;
                m_bitCount -= 8;
            }
        }

        /// <summary>Writes the pending bits padded with zeros to a whole byte.</summary>
        public void FlushBits()
        {
            if (m_bitCount > 0) m_buffer[m_pos++] = (byte)m_bits;
            m_bits = 0;
            m_bitCount = 0;
        }

        public void WriteUInt16(ushort value)
        {
            WriteBits(8, value & 0xFFu);
            WriteBits(8, (uint)value >> 8);
        }

        public void WriteBytes(byte[] bytes, int offset, int count)
        {
            if (m_bitCount == 0)
            {
                Array.Copy(bytes, offset, m_buffer, m_pos, count);
                m_pos += count;
                return;
            }
            for (int i = 0; i < count; i++) WriteBits(8, bytes[offset + i]);
        }
    }
}
