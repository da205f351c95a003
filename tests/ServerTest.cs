/*
 * Covers two outside sources: forum news read from an Atom feed by Forum.Neuigkeiten, and player
 * counts from a UDP query by Abfrage.Server. Feeds are written to a scratch file and read through
 * a local address. The server is a loopback UdpClient that answers one query on a background task,
 * or stays silent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Lanvevex.Launcher.Tests
{
    public class ServerTest
    {
        // Der Feed aus src/Selbsttest.cs.
        private const string Feed = "<?xml version='1.0' encoding='UTF-8'?><feed xmlns='http://www.w3.org/2005/Atom'>"
            + "<entry><title type='html'>News &amp;amp; Updates • Willkommen</title>"
            + "<updated>2026-11-10T10:00:00+01:00</updated>"
            + "<link href='https://forum.spielgemeinschaft.example/viewtopic.php?t=1'/></entry>"
            + "<entry><title>Zweites Thema</title><category term='Allgemein' label='Allgemein'/>"
            + "<updated>2026-11-09T10:00:00+01:00</updated></entry></feed>";

        private static List<Meldung> Lies(string feed, int hoechstens = 6)
        {
            // Writes the feed with a UTF-8 byte-order mark, then reads at most hoechstens entries
            // through its local address.
            string datei = Path.Combine(Gemeinsam.Ordner(), "feed.xml");
            File.WriteAllText(datei, feed, new UTF8Encoding(true));
            return Forum.Neuigkeiten(Gemeinsam.Adresse(datei), hoechstens).Result;
        }

        [Fact]
        public void NeuigkeitenAusDemFeed()
        {
            List<Meldung> m = Lies(Feed);
            Assert.Equal(2, m.Count);
            // The html title is decoded twice, so the amp entity ends as &. It is then split at
            // the bullet, and the part before it becomes the place, joined to the date as
            // dd.MM.yyyy with a middle dot.
            Assert.Equal(("Willkommen", "News & Updates · 10.11.2026", "https://forum.spielgemeinschaft.example/viewtopic.php?t=1"), (m[0].Titel, m[0].Wo, m[0].Link));
            // Without a bullet the category label becomes the place, and a missing link gives the
            // empty string.
            Assert.Equal(("Zweites Thema", "Allgemein · 09.11.2026", ""), (m[1].Titel, m[1].Wo, m[1].Link));
            // A limit of 1 keeps a single entry.
            Assert.Single(Lies(Feed, 1));

            // The same feed placed behind a DOCTYPE with an entity declaration must yield no
            // entries.
            Assert.Empty(Lies("<?xml version='1.0'?><!DOCTYPE feed [<!ENTITY x 'y'>]>" + Feed.Substring(Feed.IndexOf("<feed"))));
            // An empty address gives an empty list.
            Assert.Empty(Forum.Neuigkeiten("", 6).Result);
        }

        [Fact]
        public void DatumHeuteUndGestern()
        {
            string Eintrag(DateTimeOffset t) => "<entry><title>Forum • Thema</title><updated>" + t.ToString("yyyy-MM-ddTHH:mm:sszzz") + "</updated></entry>";
            List<Meldung> m = Lies("<feed xmlns='http://www.w3.org/2005/Atom'>" + Eintrag(DateTimeOffset.Now) + Eintrag(DateTimeOffset.Now.AddDays(-1)) + "</feed>");
            // Entries from today and yesterday show heute and gestern instead of a date, with the
            // place taken from before the bullet.
            Assert.Equal(new[] { "Forum · heute", "Forum · gestern" }, m.Select(x => x.Wo));
        }

        [Fact]
        public void ServerAntwortetMitSeinenZahlen()
        {
            using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = ((IPEndPoint)server.Client.LocalEndPoint).Port;
                // Answers a single query in the background and returns the received bytes for
                // checking.
                Task<byte[]> frage = Task.Run(() =>
                {
                    IPEndPoint von = null;
                    byte[] f = server.Receive(ref von);
                    byte[] name = Encoding.ASCII.GetBytes("LANVEVEX Test");
                    // The reply echoes the 11 query bytes, then adds a zero byte, players 42 and
                    // maximum 200 as two-byte values, the name length as four bytes, and the name,
                    // all in BitConverter byte order.
                    List<byte> a = f.Take(11).ToList();
                    a.Add(0);
                    a.AddRange(BitConverter.GetBytes((ushort)42));
                    a.AddRange(BitConverter.GetBytes((ushort)200));
                    a.AddRange(BitConverter.GetBytes(name.Length));
                    a.AddRange(name);
                    server.Send(a.ToArray(), a.Count, von);
                    return f;
                });
                ServerStand s = Abfrage.Server("127.0.0.1", port).Result;
                // The expected query is "SAMP", the four address bytes, the port low byte first,
                // then 'i'; port 7777 would give 0x61 then 0x1E.
                byte[] soll = Encoding.ASCII.GetBytes("SAMP").Concat(new byte[] { 127, 0, 0, 1, (byte)port, (byte)(port >> 8), (byte)'i' }).ToArray();
                Assert.Equal(soll, frage.Result);
                // Abfrage must read the counts and the name from the reply in that order.
                Assert.Equal((true, 42, 200, "LANVEVEX Test"), (s.Online, s.Spieler, s.Max, s.Name));
            }
        }

        [Fact]
        public void StummerServerIstOffline()
        {
            // The socket is bound but never replies, so the result must be offline; Result waits
            // until Abfrage gives up.
            using (UdpClient stumm = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                Assert.False(Abfrage.Server("127.0.0.1", ((IPEndPoint)stumm.Client.LocalEndPoint).Port).Result.Online);
        }
    }
}
