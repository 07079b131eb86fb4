/*
 * Reads and writes strings for inter-process messages. Reading uses the stream given to the
 * constructor and expects a two-byte big-endian length, followed by that many bytes of UTF-16
 * text. Writing takes a named pipe client as an argument and sends only the string's UTF-8 bytes,
 * with no length header. Because the two methods use different streams and encodings, each one
 * must be paired with a peer that uses the same format.
 */
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace ZenneNor.CyleVel.Core.IPC
{
    /// <summary>
    /// Class for implementing a string stream for client-server communication.
    /// </summary>
    public class StreamString
    {
        #region Fields
        /// <summary>
        /// Input output stream.
        /// </summary>
        private readonly Stream ioStream;

        /// <summary>
        /// Unicode stream encoding.
        /// </summary>
        private readonly UnicodeEncoding streamEncoding;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new instance of the <see cref="StreamString"/> class with a specific <see cref="Stream"/>.
        /// </summary>
        /// <param name="ioStream">Input output stream.</param>
        public StreamString(Stream ioStream)
        {
            this.ioStream = ioStream;

            streamEncoding = new UnicodeEncoding();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Read data from the stream.
        /// </summary>
        /// <returns>Corresponding string data.</returns>
        public string ReadString()
        {
            // The first byte is the high half of the length. Bytes 0x01 and 0x02 give 256 + 2 =
            // 258.
            int high = ioStream.ReadByte();
            int low = ioStream.ReadByte();
            if (high < 0 || low < 0)
            {
                throw new EndOfStreamException();
            }
            int length = high * 256 + low;

            var inBuffer = new byte[length];
            int offset = 0;
            while (offset < length)
            {
                int read = ioStream.Read(inBuffer, offset, length - offset);
                if (read == 0)
                {
                    throw new EndOfStreamException();
                }
                offset += read;
            }

            // With default settings, UnicodeEncoding decodes little-endian UTF-16, so each basic
            // character takes two bytes.
            return streamEncoding.GetString(inBuffer);
        }

        /// <summary>
        /// Writes data to the stream.
        /// </summary>
        /// <param name="outString">String argument to write as data.</param>
        /// <param name="stream"><see cref="NamedPipeClientStream"/> to write to.</param>
        /// <returns>Returns length of passed data</returns>
        public int WriteString(string outString, NamedPipeClientStream stream)
        {
            var utfByteEncoder = new UTF8Encoding();
            byte[] outBuffer = utfByteEncoder.GetBytes(outString);

            // Bytes are written only when the pipe reports that it can write. Otherwise nothing is
            // sent.
            if (stream.CanWrite)
            {
                stream.Write(outBuffer, 0, outBuffer.Length);
                stream.Flush();
            }

            // Returns the UTF-8 byte count plus 2, so "abc" gives 5. This value is returned
            // whether or not anything was written.
            return outBuffer.Length + 2;
        }
        #endregion
    }
}
