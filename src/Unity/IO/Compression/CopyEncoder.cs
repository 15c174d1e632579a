/*
 * Writes one deflate stored (uncompressed) block: a three-bit header, padding to a byte boundary,
 * the 16-bit length and its one's complement, then the raw bytes taken from the input.
 */
using System;

namespace Unity.IO.Compression
{
    internal class CopyEncoder
    {
        private const int PaddingSize = 5;
        
        // 65531 for base S+2 = 65536
        private const int MaxUncompressedBlockSize = 65536;

        public void GetBlock(DeflateInput input, OutputBuffer output, bool isFinal)
        {
            int avail = 0;
            if (input != null)
            {
                // The count is limited by the input size and by the output room left after five
                // padding bytes and pending bits, then capped at 65531; null input yields an empty
                // block.
                avail = Math.Min(input.Count, output.FreeBytes - PaddingSize - output.BitsInBuffer);
                if (avail > MaxUncompressedBlockSize - 5)
                {
                    avail = MaxUncompressedBlockSize - 5;
                }
            }

            if (isFinal)
            {
                // Three bits: the final-block flag plus a block type of zero, meaning stored.
                output.WriteBits(3, 1);
            }
            else
            {
                output.WriteBits(3, 0);
            }
            output.FlushBits();

            WriteLenNLen((ushort)avail, output);
        
            if (input != null && avail > 0)
            {
                output.WriteBytes(input.Buffer, input.StartIndex, avail);
                input.ConsumeBytes(avail);
            }
        }


        private void WriteLenNLen(ushort len, OutputBuffer output)
        {
            output.WriteUInt16(len);
            // For example, a length of 5 is followed by 0xFFFA.
            ushort bitComplimentOfLen = (ushort)~len;
            
            output.WriteUInt16(bitComplimentOfLen);
        }
    }
}
