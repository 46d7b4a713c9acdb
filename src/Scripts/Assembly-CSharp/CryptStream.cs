/*
 * Wraps another stream and transforms each byte in one direction, chosen at construction, moving
 * one byte at a time through the wrapped stream. In Crypt mode, writing adds 200 plus the byte's
 * stream position and then XORs with the key byte for that position mod 4. In Decrypt mode,
 * reading applies the same XOR and then subtracts the same amount, so the two undo each other when
 * bytes keep their positions. Length, position and seeking all pass straight through to the
 * wrapped stream.
 */
using System.IO;

namespace Crypt
{
    public class CryptStream : Stream
    {
        private Stream baseStream;

        private CryptMode mode;

        /// <summary>
        /// Captured once in the constructor, and reads are clamped to it, so bytes added to the
        /// wrapped stream later are not returned.
        /// </summary>
        private long baseStreamLength;

        /// <summary>
        /// Only the low 32 bits of the ulong key are kept, lowest byte first.
        /// </summary>
        private byte[] xorKey = new byte[4];

        public override bool CanRead => mode == CryptMode.Decrypt && baseStream.CanRead;

        public override bool CanSeek => baseStream.CanSeek;

        public override bool CanWrite => mode == CryptMode.Crypt && baseStream.CanWrite;

        public override long Length => baseStream.Length;

        public override long Position
        {
            get
            {
                return baseStream.Position;
            }
            set
            {
                baseStream.Position = value;
            }
        }

        public CryptStream(Stream stream, CryptMode mode, ulong xorKey)
        {
            baseStream = stream;
            this.mode = mode;
            // For example, key 0x11223344 yields {0x44, 0x33, 0x22, 0x11}.
            this.xorKey[0] = (byte)(xorKey & 0xFF);
            this.xorKey[1] = (byte)((xorKey & 0xFF00) >> 8);
            this.xorKey[2] = (byte)((xorKey & 0xFF0000) >> 16);
            this.xorKey[3] = (byte)((xorKey & 0xFF000000) >> 24);
            baseStreamLength = baseStream.Length;
        }

        public override void Flush()
        {
            baseStream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return baseStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            baseStream.SetLength(value);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int result = _Decrypt(buffer, offset, count);
            return result;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _Crypt(buffer, offset, count);
        }

        private int _Crypt(byte[] buffer, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Position is read before each WriteByte, so it is the offset where this byte
                // lands; each write then moves it on by one.
                long position = Position;
                byte b = buffer[offset + i];
                // Byte arithmetic wraps mod 256: 10 at position 3 gives 213, and 10 at position
                // 100 gives 310 - 256 = 54.
                byte b2 = (byte)(b + 200 + position);
                b2 = (byte)_XorByte(b2, position);
                baseStream.WriteByte(b2);
            }
            return count;
        }

        private int _Decrypt(byte[] buffer, int offset, int count)
        {
            // Clamps the request to the bytes left, e.g. length 10, position 8 and count 5 read
            // only 2.
            if (baseStreamLength - Position < count)
            {
                count = (int)(baseStreamLength - Position);
            }
            for (int i = 0; i < count; i++)
            {
                long position = Position;
                int num = baseStream.ReadByte();
                if (num == -1)
                {
                    // An early end of the wrapped stream returns the number of bytes decoded so
                    // far.
                    return i;
                }
                byte sourceByte = (byte)num;
                byte b = (byte)_XorByte(sourceByte, position);
                // Subtraction wraps mod 256, undoing the addition in _Crypt for the same position.
                b = (byte)(b - 200 - position);
                buffer[offset + i] = b;
            }
            return count;
        }

        private byte _XorByte(byte sourceByte, long position)
        {
            // The position picks one of the four key bytes, e.g. position 6 uses xorKey[2].
            byte b = xorKey[position % 4];
            byte result = (byte)(sourceByte ^ b);
            return result;
        }
    }
}
