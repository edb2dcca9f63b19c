/*
 * Decompresses a bit-packed stream of blocks into an output stream. Inflate pulls chunks from an
 * Inflater until it returns 0. The Inflater parses each block header through a BitReader, then
 * serves raw bytes or tree-coded literals and length-distance matches, copying matches out of
 * OutputWindow, a ring of recent output. The open block type, the unfinished match length and its
 * distance persist in fields between ReadDecompressed calls, so callers may request output in any
 * chunk size.
 */
using System;
using System.IO;

internal sealed class InflateUtil
{
    /// <summary>
    /// Stops at the first zero return, which comes only once the final block is drained; the output
    /// stream is not flushed or closed here.
    /// </summary>
    public static void Inflate(Stream input, Stream output)
    {
        byte[] buffer = new byte[81920];
        Inflater inflater = new Inflater(input);
        while (true)
        {
            int read = inflater.ReadDecompressed(buffer, 0, buffer.Length);
            if (read <= 0)
            {
                break;
            }
            output.Write(buffer, 0, read);
        }
    }

    public sealed class Inflater
    {
        private BitReader reader;
        private CodeTables tables;
        private bool lastBlock;
        private int storedRemaining;
        private long blockStart;
        private long blockEnd;
        private bool finished;
        /// <summary>
        /// Match bytes still owed when the caller's buffer filled mid-match; together with distance
        /// it lets the next call resume the copy.
        /// </summary>
        private int pendingLength;
        /// <summary>
        /// Set when symbol 256 ends a coded block, and set up front for raw blocks so ReadBlock's
        /// coded branch never runs for them.
        /// </summary>
        private bool endOfBlock;
        /// <summary>
        /// Every byte handed out is mirrored here because matches copy earlier output by distance.
        /// </summary>
        private OutputWindow window = new OutputWindow(32769);
        private int blockType = -1;
        private int distance = -1;

        public Inflater(Stream input)
        {
            reader = new BitReader(input);
        }

        public int ReadDecompressed(byte[] buffer, int offset, int count)
        {
            if (count == 0 || finished)
            {
                return 0;
            }
            int total = 0;
            while (total < count)
            {
                while (blockType < 0 && !finished)
                {
                    // ReadBlockHeader returns false only after the block flagged last has been
                    // consumed, so finished marks the true end of input.
                    finished = !ReadBlockHeader();
                }
                if (finished)
                {
                    break;
                }
                int read = ReadBlock(buffer, offset + total, count - total);
                if (read > 0)
                {
                    total += read;
                }
                else
                {
                    // A block that yields nothing is spent, so the loop reads the next header; a
                    // block ending mid-call returns its bytes now and yields the 0 on a later
                    // pass.
                    blockType = -1;
                }
            }
            return total;
        }

        private bool ReadBlockHeader()
        {
            if (lastBlock)
            {
                return false;
            }
            blockStart = reader.BitPosition;
            lastBlock = reader.ReadBits(1) > 0;
            // Type 8 opens a raw block, 9 uses shared fixed tables and 13 reads its tables from
            // the stream.
            blockType = reader.ReadBits(4);
            if (blockType == 8)
            {
                reader.AlignToByte();
                int length = reader.ReadBits(16) ^ 16298;
                storedRemaining = length;
                tables = null;
                endOfBlock = true;
            }
            else if (blockType == 9)
            {
                storedRemaining = 0;
                tables = DeflateTables.FixedTables;
                endOfBlock = false;
            }
            else if (blockType == 13)
            {
                HuffmanEntry[] literals, distances;
                ReadDynamicTables(reader, out literals, out distances);
                storedRemaining = 0;
                tables = DeflateTables.BuildTables(literals, distances);
                endOfBlock = false;
            }
            blockEnd = reader.BitPosition;
            return true;
        }

        private int ReadBlock(byte[] buffer, int offset, int count)
        {
            int start = offset;
            if (blockType == 8)
            {
                // Raw bytes come straight from the stream, which works because AlignToByte emptied
                // the bit buffer; they are mirrored into the window so a later coded block can
                // refer back to them.
                if (storedRemaining > 0)
                {
                    int length = Math.Min(count, storedRemaining);
                    reader.ReadRawBytes(buffer, offset, length);
                    window.Write(buffer, offset, length);
                    storedRemaining -= length;
                    count -= length;
                    offset += length;
                }
            }
            else if (!endOfBlock)
            {
                if (pendingLength > 0)
                {
                    CopyMatch(buffer, ref offset, ref count);
                }
                if (count > 0)
                {
                    do
                    {
                        int symbol = DecodeSymbol(reader, tables.LiteralTree);
                        endOfBlock = symbol == 256;
                        if (endOfBlock)
                        {
                            break;
                        }
                        // Below 256 is a literal byte; 257 to 285 start a match.
                        if (symbol < 256)
                        {
                            buffer[offset++] = (byte)symbol;
                            window.WriteByte((byte)symbol);
                            count--;
                            continue;
                        }
                        if (symbol <= 285)
                        {
                            int length = ReadLength(reader, symbol);
                            int matchDistance = ReadDistance(reader, tables.DistanceTree);
                            // Storing the match in fields before copying lets a match longer than
                            // the remaining buffer resume on the next call.
                            distance = matchDistance;
                            pendingLength = length;
                            CopyMatch(buffer, ref offset, ref count);
                        }
                    } while (count > 0);
                }
            }
            blockEnd = reader.BitPosition;
            return offset - start;
        }

        /// <summary>
        /// Emits min(pendingLength, count) bytes from distance back, fetching at most distance
        /// bytes, since later bytes of an overlapping match are not written yet. A longer match
        /// repeats that chunk, writing each copy to the window; e.g. with 'a' last, distance 1 and
        /// length 4 fetch one byte and emit 'aaaa'.
        /// </summary>
        private void CopyMatch(byte[] buffer, ref int offset, ref int count)
        {
            int length = Math.Min(pendingLength, count);
            byte[] chunk = window.CopyLast(distance, Math.Min(length, distance));
            count = count - length;
            pendingLength -= length;
            while (length > chunk.Length)
            {
                Array.Copy(chunk, 0, buffer, offset, chunk.Length);
                offset = offset + chunk.Length;
                length -= chunk.Length;
                window.Write(chunk, 0, chunk.Length);
            }
            Array.Copy(chunk, 0, buffer, offset, length);
            offset = offset + length;
            window.Write(chunk, 0, length);
        }

        /// <summary>
        /// Returns false if the data ended before count bytes were discarded; e.g. Skip(2500) reads
        /// 1024, 1024, then 452.
        /// </summary>
        public bool Skip(int count)
        {
            byte[] buffer = new byte[1024];
            int read;
            while (count > 0 && (read = ReadDecompressed(buffer, 0, Math.Min(1024, count))) > 0)
            {
                count -= read;
            }
            return count <= 0;
        }

        public void Drain()
        {
            byte[] buffer = new byte[1024];
            do
            {
            } while (ReadDecompressed(buffer, 0, 1024) > 0);
        }

        /// <summary>
        /// Walks one bit per level, a 1 to One and a 0 to Zero, until a leaf supplies the symbol.
        /// </summary>
        private static int DecodeSymbol(BitReader reader, HuffmanNode node)
        {
            while (node != null && !node.IsLeaf)
            {
                node = reader.ReadBits(1) > 0 ? node.One : node.Zero;
            }
            return node.Value;
        }

        /// <summary>
        /// The symbol picks a base and an extra-bit count; e.g. a base of 11 with one extra bit
        /// reading 1 gives 12.
        /// </summary>
        private static int ReadLength(BitReader reader, int symbol)
        {
            int baseLength, extraBits;
            DeflateTables.GetLengthBase(symbol, out baseLength, out extraBits);
            if (extraBits > 0)
            {
                return baseLength + reader.ReadBits(extraBits);
            }
            return baseLength;
        }

        private static int ReadDistance(BitReader reader, HuffmanNode tree)
        {
            int code = DecodeSymbol(reader, tree);
            int baseDistance = DeflateTables.DistanceBase[code];
            int extraBits = DeflateTables.DistanceExtraBits[code];
            if (extraBits <= 0)
            {
                return baseDistance;
            }
            int extra = reader.ReadBits(extraBits);
            return baseDistance + extra;
        }

        private void ReadDynamicTables(BitReader reader, out HuffmanEntry[] literals, out HuffmanEntry[] distances)
        {
            // Counts span 257 to 288 literal codes, 1 to 32 distance codes and 4 to 19 code-length
            // codes.
            int literalCount = reader.ReadBits(5) + 257;
            int distanceCount = reader.ReadBits(5) + 1;
            int codeLengthCount = reader.ReadBits(4) + 4;
            int[] order = DeflateTables.CodeLengthOrder;
            int[] codeLengths = new int[19];
            for (int i = 0; i < codeLengthCount; i++)
            {
                codeLengths[order[i]] = reader.ReadBits(3);
            }
            HuffmanNode codeLengthTree = DeflateTables.BuildTree(DeflateTables.CreateEntries(codeLengths));
            // Literal and distance lengths decode as one run, so a repeat may cross from the last
            // literal entry into the first distance entry before the split.
            int[] lengths = ReadCodeLengths(reader, codeLengthTree, literalCount + distanceCount);
            literals = new HuffmanEntry[literalCount];
            for (int i = 0; i < literalCount; i++)
            {
                literals[i].Length = lengths[i];
            }
            DeflateTables.AssignCodes(literals);
            distances = new HuffmanEntry[distanceCount];
            for (int i = 0; i < distanceCount; i++)
            {
                distances[i].Length = lengths[i + literalCount];
            }
            DeflateTables.AssignCodes(distances);
        }

        /// <summary>
        /// Symbols 0 to 15 are lengths; 16 repeats the previous length 3 to 6 times, 17 gives 3 to
        /// 10 zeros and 18 gives 11 to 138; zeros need no store since the new array already holds
        /// 0.
        /// </summary>
        private static int[] ReadCodeLengths(BitReader reader, HuffmanNode tree, int count)
        {
            int[] lengths = new int[count];
            for (int i = 0; i < count; i++)
            {
                int symbol = DecodeSymbol(reader, tree);
                if (symbol < 16)
                {
                    lengths[i] = symbol;
                }
                else if (symbol == 16)
                {
                    int repeat = reader.ReadBits(2) + 3;
                    for (int j = 0; j < repeat; j++)
                    {
                        lengths[i + j] = lengths[i - 1];
                    }
                    i += repeat - 1;
                }
                else if (symbol == 17)
                {
                    int zeros = reader.ReadBits(3) + 3;
                    // i lands on the last filled slot because the loop adds the final 1; e.g. at i
                    // = 5 a 17 with extra bits 2 covers 5 to 9, and the next symbol goes to 10.
                    i += zeros - 1;
                }
                else if (symbol == 18)
                {
                    int zeros = reader.ReadBits(7) + 11;
                    i += zeros - 1;
                }
            }
            return lengths;
        }
    }

    /// <summary>
    /// Reads bits least-significant first, loading bytes only when needed. Fewer than 8 unread bits
    /// remain after any call, all from the current byte, which is why AlignToByte can simply
    /// discard them.
    /// </summary>
    private sealed class BitReader
    {
        private uint bitBuffer;
        /// <summary>
        /// bitOffset is the first unread bit in bitBuffer and bitCount the number of bits loaded.
        /// </summary>
        private int bitOffset;
        private int bitCount;
        private Stream stream;
        internal long BitPosition;

        internal BitReader(Stream input)
        {
            stream = input;
        }

        internal int ReadBits(int count)
        {
            BitPosition += count;
            // Each pass loads one byte above the held bits; e.g. with 3 pending bits a 16-bit read
            // loads two bytes and leaves 3 pending.
            for (int missing = count - (bitCount - bitOffset); missing > 0; missing -= 8)
            {
                // At end of stream ReadByte returns -1 and the checked cast throws
                // OverflowException, so truncated input fails rather than reading zeros.
                bitBuffer |= checked((uint)stream.ReadByte()) << bitCount;
                bitCount += 8;
            }
            int value = (int)(bitBuffer >> bitOffset) & ((1 << count) - 1);
            bitOffset += count;
            if (bitCount == bitOffset)
            {
                bitCount = bitOffset = 0;
                bitBuffer = 0u;
                return value;
            }
            if (bitOffset >= 8)
            {
                bitBuffer >>= bitOffset;
                bitCount -= bitOffset;
                bitOffset = 0;
            }
            return value;
        }

        internal void AlignToByte()
        {
            if (bitCount != bitOffset)
            {
                BitPosition += bitCount - bitOffset;
            }
            bitCount = bitOffset = 0;
            bitBuffer = 0u;
        }

        internal void ReadRawBytes(byte[] buffer, int offset, int count)
        {
            int read = stream.Read(buffer, offset, count);
            BitPosition += read << 3;
        }
    }

    /// <summary>
    /// A ring of recent output; position is the next write slot, just past the newest byte, and
    /// TotalWritten counts every byte written.
    /// </summary>
    private sealed class OutputWindow
    {
        private byte[] buffer;
        private int position;
        internal int size;
        internal long TotalWritten;

        internal OutputWindow(int windowSize)
        {
            size = windowSize;
            buffer = new byte[windowSize];
        }

        internal void WriteByte(byte value)
        {
            buffer[position++] = value;
            if (position >= size)
            {
                position = 0;
            }
            TotalWritten++;
        }

        internal void Write(byte[] data, int offset, int length)
        {
            TotalWritten += length;
            // An oversized write keeps only its last size bytes; with position reset to 0 the
            // oldest of them is the next overwritten.
            if (length >= size)
            {
                Array.Copy(data, offset + length - size, buffer, 0, size);
                position = 0;
                return;
            }
            if (position + length > size)
            {
                // E.g. size 10, position 8, length 5 writes 2 bytes at 8 to 9, 3 at 0 to 2, and
                // leaves position 3.
                int first = size - position;
                int rest = position + length - size;
                Array.Copy(data, offset, buffer, position, first);
                Array.Copy(data, offset + first, buffer, 0, rest);
                position = rest;
                return;
            }
            Array.Copy(data, offset, buffer, position, length);
            position += length;
            if (position == size)
            {
                position = 0;
            }
        }

        /// <summary>
        /// Returns length bytes starting distance back from position; callers keep length at most
        /// distance. E.g. size 10, position 2, distance 5, length 4: wrapped is 3, giving bytes 7
        /// to 9 then byte 0.
        /// </summary>
        internal byte[] CopyLast(int distance, int length)
        {
            byte[] result = new byte[length];
            if (position >= distance)
            {
                Array.Copy(buffer, position - distance, result, 0, length);
                return result;
            }
            int wrapped = distance - position;
            if (wrapped >= length)
            {
                Array.Copy(buffer, size - wrapped, result, 0, length);
            }
            else
            {
                Array.Copy(buffer, size - wrapped, result, 0, wrapped);
                Array.Copy(buffer, 0, result, wrapped, length - wrapped);
            }
            return result;
        }
    }
}
