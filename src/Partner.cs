/*
 * Holds what the program knows about one peer: its name, configured address, status, client
 * version, traffic counters and current socket. ConnectPartner and Disconnect set and clear the
 * socket together with the connection time. ConnectPartner also records the remote endpoint in
 * LastKnownIP, which StartClient in AsynchronousSocketClient tries on the second and third of
 * every four attempts, counted in FailedConnectionAttempt.
 */
using System;
using System.Net.Sockets;
using System.Xml.Serialization;

namespace TurboCharger
{
    public class Partner
    {
        private string name;

        public bool Suspended;

        public PartnerStatus Status;
        public PartnerStatus DeletedStatus;

        /// <summary>
        /// Falls back to "?" while no name is set, whereas ToString returns the stored name as it
        /// is.
        /// </summary>
        public string Name { 
            get
            {
               if (name == null)
                   return "?";
               else
                   return name;
            }
            set
            {
                name = value;
            }
        }
        public string StatusText { get {
            return Status.ToString();            
        } }

        public string IP;
        public int Port;
        /// <summary>
        /// Shown as IP:Port only for a partner this node connects to; otherwise "(Passive)".
        /// </summary>
        public string Address {
            get {
                if (ActiveIP)
                {
                    return string.Format("{0}:{1}", IP, Port);
                }
                else
                {
                    return "(Passive)";
                }
            }
        }
        public bool ActiveIP;

        public DateTime LastSeen
        {
            get { return lastseen; }
            set { lastseen = value; }
        }
        private DateTime lastseen = DateTime.Now;

        public string ClientVersion
        {
            get { return clientVersion; }
            set { clientVersion = value; }
        }
        
        private string clientVersion = "";
        public Socket ActiveConnection = null;
        public String UniqueID;

        private string connectedSince = String.Empty;
        public string ConnectedSince { get {
            if (Suspended)
                return "Suspended";
            else
                return connectedSince;
        } }
        public string LastKnownIP = "";
        /// <summary>
        /// The live socket's endpoint, or LastKnownIP when there is no connected socket.
        /// </summary>
        public string RemoteIP { 
            get {
                if (ActiveConnection == null || !ActiveConnection.Connected)
                    return LastKnownIP;
                return ActiveConnection.RemoteEndPoint.ToString();
            } 
        }

        public long BytesUploaded = 0;
        public long BytesDownloaded = 0;

        public int FailedConnectionAttempt = 0;

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Both AlreadyExists and Removed count as deleted.
        /// </summary>
        public bool IsDeleted()
        {
            if (Status == PartnerStatus.AlreadyExists || Status == PartnerStatus.Removed)
                return true;
            return false;
        }

        public bool CanEncrypt()
        {
            if (HasVersion("1.4.0.32"))
                return true;
            return false;
        }

        public void UserWasSpotted()
        {
            lastseen = DateTime.Now;
        }

        /// <summary>
        /// Only a different socket resets the connection time, so calling again with the same
        /// socket keeps the original time.
        /// </summary>
        public void ConnectPartner(Socket connection) 
        {
            if (ActiveConnection != connection)
            {
                ActiveConnection = connection;
                connectedSince = DateTime.Now.ToString();
                LastKnownIP = connection.RemoteEndPoint.ToString();
            }
        }
        
        public void Disconnect()
        {
            ActiveConnection = null;
            connectedSince = string.Empty;
        }

        //very simple method for version control
        public bool HasVersion(string version)
        {
            string[] v = version.Split(".".ToCharArray());
            int need = Convert.ToInt16(v[v.Length - 1]);
            v = this.clientVersion.Split(".".ToCharArray());
            // An unknown version, such as the empty default, has no version at all.
            short has;
            if (!Int16.TryParse(v[v.Length - 1], out has))
                return false;
            if (has >= need)
                return true;
            return false;
        }
    }
}
