/*
 * Checks how the program admits partners and keeps them on disk. Test peers register or ping over
 * loopback sockets against a started protocol. In one test the protocol itself contacts a partner
 * that was added with an address. A partner list is also saved to a temporary file and reloaded.
 * Each socket test uses its own port numbers.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Xunit;

namespace TurboCharger.Tests
{
    public class PartnerTests
    {
        [Fact]
        public void PeerRegistersOnceByName()
        {
            using (ProgramSide me = new ProgramSide(47111))
            using (TestPeer peer = new TestPeer("peer"))
            using (TestPeer impostor = new TestPeer("peer"))
            {
                me.Protocol.Start();
                peer.Connect(47111);
                // Registration carries the peer's ID, its client version and its own listening IP
                // and port. After the success code, the reply carries the program's ID and
                // protocol version.
                TCMessage reply = peer.Ask(TCMessageType.RQRegister, peer.UniqueID, TestPeer.VERSION, "127.0.0.1", 47112);
                Assert.Equal(TCMessageType.ACKRegister, reply.Type);
                Assert.Equal(new object[] { TCMessage.SUCCESS, TCSettings.UniqueID, TCProtocol.Version }, reply.Parameters);
                Partner partner = me.Partners.GetPartnerByName("peer");
                // The stored address joins IP and port with a colon, and a peer that has just
                // registered shows as Online.
                Assert.Equal(new object[] { peer.UniqueID, TestPeer.VERSION, "127.0.0.1:47112", PartnerStatus.Online },
                    new object[] { partner.UniqueID, partner.ClientVersion, partner.Address, partner.Status });

                impostor.Connect(47111);
                // A second peer under a name already taken is refused with PARTNER_ALREADY_EXISTS,
                // and no second entry is added. Register() registers passively with an empty IP
                // and port 0.
                Assert.Equal(TCMessage.PARTNER_ALREADY_EXISTS, impostor.Register().ResponseCode);
                Assert.Single(me.Partners);
            }
        }

        [Fact]
        public void PingIsAnsweredAndStrangerIsNot()
        {
            using (ProgramSide me = new ProgramSide(47121))
            using (TestPeer peer = new TestPeer("peer"))
            using (TestPeer stranger = new TestPeer("stranger"))
            {
                me.Protocol.Start();
                peer.Connect(47121);
                peer.Register();
                // The ping comes after registering, and the reply returns the program's protocol
                // version after the success code.
                TCMessage reply = peer.Ask(TCMessageType.RQPing, TestPeer.VERSION);
                Assert.Equal(TCMessageType.ACKPing, reply.Type);
                Assert.Equal(new object[] { TCMessage.SUCCESS, TCProtocol.Version }, reply.Parameters);

                stranger.Connect(47121);
                // A sender that never registered gets RQIdontKnowYou instead of a ping answer.
                Assert.Equal(TCMessageType.RQIdontKnowYou, stranger.Ask(TCMessageType.RQPing, TestPeer.VERSION).Type);
            }
        }

        [Fact]
        public void PartnerAddedByAddressRegistersThenGoesOffline()
        {
            using (ProgramSide me = new ProgramSide(47131))
            using (TestPeer peer = new TestPeer("peer"))
            {
                // The peer listens before Start, so the program's outgoing connection to an
                // active, unregistered partner finds it.
                peer.Listen(47132);
                Partner partner = new Partner();
                partner.IP = "127.0.0.1";
                partner.Port = 47132;
                partner.ActiveIP = true;
                partner.Status = PartnerStatus.Unregistered;
                me.Partners.Add(partner);
                me.Protocol.Start();

                peer.Accept();
                TCMessage request = peer.Receive();
                Assert.Equal(TCMessageType.RQRegister, request.Type);
                // The program's own registration request is expected to carry its port as the
                // string "47131", after its ID, version and IP.
                Assert.Equal(new object[] { TCSettings.UniqueID, TCProtocol.Version, "127.0.0.1", "47131" }, request.Parameters);
                // This answer, sent under the peer's sender name with its ID and version, is what
                // fills in the partner's Name and UniqueID below.
                peer.Send(TCMessageType.ACKRegister, TCMessage.SUCCESS, peer.UniqueID, TestPeer.VERSION);
                ProgramSide.WaitFor(() => partner.Status == PartnerStatus.Online);
                Assert.Equal("peer", partner.Name);
                Assert.Equal(peer.UniqueID, partner.UniqueID);
                // The request that opened the link came once: the next is the answer to a ping.
                Assert.Equal(TCMessageType.ACKPing, peer.Ask(TCMessageType.RQPing, TestPeer.VERSION).Type);

                // The socket is taken before the peer closes, so the wait below can watch that
                // very link drop.
                Socket link = partner.ActiveConnection;
                peer.Dispose();
                ProgramSide.WaitFor(() => !AsynchronousSocketClient.IsClientConnection(link));
                // WakeUp is called only once the link is down, and then the partner is expected to
                // turn Offline.
                me.Protocol.WakeUp();
                ProgramSide.WaitFor(() => partner.Status == PartnerStatus.Offline);
            }
        }

        [Fact]
        public void PartnerListKeepsFieldsAndDropsRemoved()
        {
            string path = Path.GetTempFileName();
            PartnerList partners = new PartnerList();
            Partner bob = new Partner();
            bob.Name = "bob";
            bob.IP = "127.0.0.1";
            bob.Port = 47141;
            bob.ActiveIP = true;
            // Saved as Online, this partner is expected back as Offline after loading.
            bob.Status = PartnerStatus.Online;
            bob.LastSeen = new DateTime(2020, 1, 2, 3, 4, 5);
            bob.ClientVersion = "1.4.0.32";
            bob.UniqueID = "uid";
            bob.LastKnownIP = "127.0.0.1:47141";
            partners.Add(bob);
            Partner passive = new Partner();
            passive.Name = "carol";
            passive.Status = PartnerStatus.Offline;
            partners.Add(passive);
            Partner removed = new Partner();
            removed.Name = "dave";
            removed.Status = PartnerStatus.Removed;
            partners.Add(removed);
            partners.Save(path);

            PartnerList loaded = new PartnerList();
            loaded.Load(path);
            // The partner marked Removed is left out, so two of the three come back, in their
            // saved order.
            Assert.Equal(2, loaded.Count);
            Partner b = loaded[0];
            Assert.Equal(new object[] { "bob", "127.0.0.1:47141", PartnerStatus.Offline, bob.LastSeen, "1.4.0.32", "uid", "127.0.0.1:47141" },
                new object[] { b.Name, b.Address, b.Status, b.LastSeen, b.ClientVersion, b.UniqueID, b.LastKnownIP });
            // A partner saved without IP or port reads back with "(Passive)" as its address.
            Assert.Equal("(Passive)", loaded[1].Address);
            // A partner whose version is not known yet gets no encrypted names.
            Assert.True(loaded[0].CanEncrypt());
            Assert.False(loaded[1].CanEncrypt());

            // A file that cannot be read whole is not taken for the whole list.
            File.WriteAllText(path, "bob\n127.0.0.1\nnot a port\n");
            // The third line must parse as a port, so text there makes Load throw FormatException.
            Assert.Throws<FormatException>(() => loaded.Load(path));
            File.Delete(path);
            // Cleanup also deletes the .bak file beside the list.
            File.Delete(path + ".bak");
        }
    }
}
