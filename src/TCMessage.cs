/*
 * Defines the message format sent between partners: a type byte, two length bytes (low then high),
 * a check byte, the sender name, then parameters written as length-prefixed strings or as raw
 * bytes. GetBytes builds and caches these bytes; the Stream constructor parses them back, checks
 * the length and the XOR check byte, and leaves Parameters null when anything is off. IsCorrupt
 * reports such messages, and ToString and ResponseCode rely on it before touching Parameters.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.IO;

namespace TurboCharger
{
    /// <summary>
    /// A TurboCharger üzenetformátuma
    /// </summary>
    public class TCMessage
    {
        /// <summary>
        /// Reply codes, which ResponseCode returns when one of them is sent as the first parameter.
        /// </summary>
        public const string SUCCESS = "SUCCESS";
        public const string ERROR = "ERROR";
        public const string PARTNER_UNKNOWN = "PARTNER_UNKNOWN";
        public const string PARTNER_ALREADY_EXISTS = "PARTNER_ALREADY_EXISTS";
        public const string DISK_FULL = "DISK_FULL";
        public const string FILE_WAS_REMOVED = "FILE_WAS_REMOVED";
        public const string FILE_ALREADY_EXISTS = "FILE_ALREADY_EXISTS";
        public const string TRANSFER_SUSPENDED = "TRANSFER_SUSPENDED";
        public const string FILE_RECOMMENDED = "FILE_RECOMMENDED";
        public const string FILE_PAUSED = "FILE_PAUSED";

        public TCMessageType Type;
        public object[] Parameters;
        public string SenderName;

        /// <summary>
        /// XOR of every byte of a received message; zero means the check byte matched. Messages
        /// built locally keep zero.
        /// </summary>
        private byte CRC;
        /// <summary>
        /// The first GetBytes result is kept and reused, so later changes to Type, SenderName or
        /// Parameters are not reflected in it.
        /// </summary>
        private byte[] getBytesCache;

        public TCMessage(TCMessageType type)
        {
            this.Type = type;
            this.SenderName = TCSettings.Name;
        }



        /// <summary>
        /// Bájtokból előállítja az üzenetet
        /// </summary>
        /// <param name="stream">Bemeno bajtok</param>
        public TCMessage(Stream stream)
        {
            try
            {
                BinaryReader reader = new BinaryReader(stream);

                // Parsing always starts from the first byte, whatever the stream position was.
                stream.Position = 0;
                // Típus
                this.Type = (TCMessageType)reader.ReadByte();

                // An unknown type byte becomes None with no parameters, which IsCorrupt treats as
                // corrupt.
                if (!Enum.IsDefined(typeof(TCMessageType), this.Type))
                {
                    this.Type = TCMessageType.None;
                    this.Parameters = null;
                    return;
                }
                // Little-endian length of the whole packet, e.g. bytes 44 and 1 give 44 + 256 =
                // 300.
                int length = reader.ReadByte() + reader.ReadByte() * 256;
                reader.ReadByte();
                stream.Position = 0;
                // The whole packet is read again from the start both to prove that the claimed
                // number of bytes is present and to feed the XOR check.
                byte[] lengthTestBuffer = reader.ReadBytes(length);
                // Fewer bytes than claimed, or a length that does not even cover the four header
                // bytes, leaves Parameters null.
                if (lengthTestBuffer.Length != length || length < 4)
                {
                    this.Parameters = null;
                    return;
                }
                stream.Position = 4;

                int c = 0;
                // GetBytes stores the XOR of all other bytes in the check byte, so XOR over the
                // full packet including that byte is zero when nothing changed.
                foreach (byte b in lengthTestBuffer)
                {
                    c = c ^ b;
                }

                // CRC check!
                this.CRC = (byte)c;

                if (this.CRC != 0)
                {
                    this.Parameters = null;
                    return;
                }



                // Küldő
                this.SenderName = reader.ReadString();

                List<object> list = new List<object>();

                // Paraméterek
                try
                {
                    // Reading ends at the claimed packet end or at ten entries, whichever comes
                    // first.
                    while (stream.Position < length && list.Count < 10) // csak vegigolvas 10 param-et, hogy ne szalljon el vegtelen hosszal a ciklus!
                    {
                        // For segment types the parameter at index 2 (index 3 for the "2"
                        // variants) is taken as raw bytes up to the packet end, because GetBytes
                        // writes byte arrays without a length prefix; such an array must therefore
                        // be the last parameter.
                        if ((this.Type == TCMessageType.RQSendFileSegment  || this.Type == TCMessageType.RQSendFileSegmentFast)  && list.Count == 2 ||
                            (this.Type == TCMessageType.RQSendFileSegment2 || this.Type == TCMessageType.RQSendFileSegmentFast2) && list.Count == 3) // Segment novelese, kevesebb explicit list.Count ellenorzessel
                        {//binaris kiolvasas
                           long lengthRestOfPacket1 = length - stream.Position;
                           if (lengthRestOfPacket1 > 0)
                           {
                              // After this read the position reaches the packet end, so the loop
                              // stops.
                              byte[] buffer = new byte[lengthRestOfPacket1];
                                 stream.Read(buffer, 0, Convert.ToInt32(lengthRestOfPacket1));
                                 list.Add(buffer);
                           }
                        }
                        else
                        {//sztring kiolvasas
                            list.Add(reader.ReadString());
                            // String reading stops once six parameters are collected.
                            if (list.Count > 5) break; // DoS támadás ellen
                        }
                    }
                }
                catch
                {
                    // A read error keeps whatever parameters were read before it.
                    ;
                }

                // A message with no parameters keeps Parameters null and so counts as corrupt.
                if (list.Count == 0)
                    this.Parameters = null;
                else if (list.Count >= 10)
                {
                    this.Type = TCMessageType.None;
                    this.Parameters = null;
                }
                else
                {
                    this.Parameters = new object[list.Count];
                    for (int i = 0; i < list.Count; i++)
                    {
                        this.Parameters[i] = list[i];
                    }
                }
            }
            catch
            {
                // Header or stream errors leave the object marked corrupt and are passed to the
                // caller.
                this.Parameters = null;
                throw;
            }
        }


        /// <summary>
        /// Létrehoz egy TCMessage-et a Type és a Parameters adatokból
        /// </summary>
        /// <param name="type">Üzenet típusa</param>
        /// <param name="parameters">Paraméterek tömbje</param>
        public TCMessage(TCMessageType type, object[] parameters)
        {
            this.Type = type;
            this.SenderName = TCSettings.Name;
            this.Parameters = parameters;
        }

        /// <summary>
        /// Visszaadja az üzenet string-ként
        /// </summary>
        /// <returns>üzenet string-ként</returns>
        public override string ToString()
        {
            if (this.IsCorrupt())
                return "Unknown";

            if (!Enum.IsDefined(typeof(TCMessageType), this.Type))
                return "Unknown";
            
            // Below trace level 3 only sender and type are shown; parameters are listed just at
            // higher levels.
            if (TCLogger.TRACE_LEVEL < 3)
                return this.SenderName + ": " + this.Type.ToString();

            string temp = this.SenderName + ": " + this.Type.ToString() + " (";
            
            foreach (object param in this.Parameters)
            {
                if (param == null) continue;

                    // Parameters are joined with spaces; a byte array shows only its type name.
                    temp +=" "+param.ToString().Normalize().Trim();
            }

            return temp.Trim() + ")";
        }

        /// <summary>
        /// Visszaadja az üzenetet byte tömbként
        /// </summary>
        /// <returns>byte tömb</returns>
        public byte[] GetBytes()
        {
            if (getBytesCache != null)
                return getBytesCache;

            MemoryStream ms = new MemoryStream(4);
            BinaryWriter writer = new BinaryWriter(ms);

            // Típus, CRC és hossz hely
            writer.Write((byte)this.Type);
            // Placeholders for the two length bytes and the check byte, filled in once the full
            // length is known.
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write((byte)0);


            // Küldő neve
            if (this.SenderName != null)
                writer.Write(this.SenderName);
            else
                writer.Write("");

            // Paraméterek
            if (this.Parameters != null)
            {
                foreach (object obj in this.Parameters)
                {
                    if (obj == null) continue;
                    // Byte arrays go out raw with no length prefix, unlike strings.
                    if (obj.GetType() == typeof(Byte[]))
                    {
                        byte[] buffer = obj as byte[];
                        writer.Write(buffer);
                    }
                    else
                    {
                        string text = obj.ToString();
                        if (text == null)
                            text = "";
                        writer.Write(text);
                    }
                }
            }

            int length = (int)writer.BaseStream.Position;

            // Shrinking the capacity to the written length makes GetBuffer return exactly the
            // message bytes with no unused tail.
            if (length < ms.Capacity)
                ms.Capacity = length;

            writer.Flush();
            writer.Close();
            byte[] temp = ms.GetBuffer();

            // length beirása
            temp[1] = Convert.ToByte(length & 255);
            // E.g. a length of 300 stores 44 in byte 1 and 1 in byte 2.
            temp[2] = Convert.ToByte((length / 256) & 255);


            //CRC check topmost byte
            int c = 0;
            // The XOR is taken while the check byte is still zero, so storing it makes the XOR of
            // the whole packet zero, as the reading constructor expects.
            foreach (byte b in temp)
            {
                c = c ^ b;
            }
            temp[3] = (byte)c;
            getBytesCache = temp;
            return temp;
        }

        /// <summary>
        /// Visszadja az üzenet választ kódját (pl ERROR, SUCESS stb..)
        /// </summary>
        /// <returns>Válasz kód</returns>
        public string ResponseCode
        {
            get
            {
                // Returning empty for a corrupt message also keeps Parameters[0] from being read
                // when Parameters is null.
                if (this.IsCorrupt())
                    return string.Empty;
                return this.Parameters[0].ToString();
            }
        }

        /// <summary>
        /// Ellenőrzi, hogy az üzenet megfelel-e a protokolnak
        /// </summary>
        /// <returns>True: megfelel, False: nem felel meg</returns>
        public bool IsCorrupt()
        {
            if (!Enum.IsDefined(typeof(TCMessageType), this.Type))
                return true;
            // Type value zero is refused even when it is a defined member.
            if((byte)this.Type == 0)
                return true;
            if (this.Parameters == null)
                return true;

            if(this.CRC != 0)
                return true;

            return false;
        }
    }
}
