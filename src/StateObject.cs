using System.Net.Sockets;
using System.IO;

namespace TurboCharger
{
    public class StateObject
    {
        // A hálózati műveletekhez használt puffer mérete
        public const int BufferSize = 65100;

        public byte[] buffer = new byte[65101];

        // A jelenlegi munkafolyamathoz tartozó socket
        public Socket workSocket;

        // Ide általában üzenetek gyűlnek össze többcsomagos üzenetek esetén
        public MemoryStream stream = new MemoryStream();

        /// <summary>
        /// Reads the little-endian 16-bit total message length from bytes 1 and 2 of the header. It
        /// is 0 until three bytes have arrived. For example, bytes 0x10 and 0x02 give 16 + 2*256 =
        /// 528.
        /// </summary>
        public int ExpectedLength()
        {
          if (stream.Length < 3) return 0;
          long positionBackup = stream.Position;
          stream.Position = 1;
          int length = stream.ReadByte() + stream.ReadByte() * 256;
          stream.Position = positionBackup;
          return length;
        }

        /// <summary>
        /// Ellenőrzi, hogy a puffer végén állunk-e
        /// </summary>
        public bool EOF
        {
            get
            {
                if (stream.Length < 3) return false;

                // True once at least the announced length is buffered; the stream may hold more
                // than that.
                int expectedLength = ExpectedLength();
                if (expectedLength <= 0) return false;
                TCLogger.WriteLine(3, "Packet size: {0} - {1}", stream.Length, expectedLength);
                if (stream.Length < expectedLength) return false; //there is something more to read
                return true;
            }
        }
    }
}
