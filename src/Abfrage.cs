using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Lanvevex.Launcher
{
    // Was der Spiel-Server über sich sagt.
    internal class ServerStand
    {
        public bool Online;
        public int Spieler, Max;
        public string Name = "";
    }

    // Fragt den SA-MP-Server über UDP nach Spielerzahl und Namen.
    internal static class Abfrage
    {
        // Keine Antwort, kein auflösbarer Name oder keine gültige Antwort: offline. Wirft nie.
        public static async Task<ServerStand> Server(string host, int port)
        {
            ServerStand stand = new ServerStand();
            try
            {
                IPAddress ip = (await Dns.GetHostAddressesAsync(host).ConfigureAwait(false))
                    .First(a => a.AddressFamily == AddressFamily.InterNetwork);
                // "SAMP", die Adresse des Servers, der Port (Little Endian) und der Befehl 'i'.
                byte[] kopf = Encoding.ASCII.GetBytes("SAMP").Concat(ip.GetAddressBytes())
                    .Concat(new[] { (byte)(port & 0xFF), (byte)(port >> 8), (byte)'i' }).ToArray();
                using (UdpClient udp = new UdpClient(AddressFamily.InterNetwork))
                {
                    await udp.SendAsync(kopf, kopf.Length, new IPEndPoint(ip, port)).ConfigureAwait(false);
                    Task<UdpReceiveResult> empfang = udp.ReceiveAsync();
                    if (await Task.WhenAny(empfang, Task.Delay(3000)).ConfigureAwait(false) != empfang) return stand;
                    byte[] a = (await empfang.ConfigureAwait(false)).Buffer;
                    // Die Antwort wiederholt den Kopf, dann: Passwort (1 Byte), Spieler und
                    // Höchstzahl (je 2 Byte), Länge des Namens (4 Byte) und der Name.
                    if (a.Length < kopf.Length + 9 || !a.Take(kopf.Length).SequenceEqual(kopf)) return stand;
                    int i = kopf.Length + 1;
                    int laenge = BitConverter.ToInt32(a, i + 4);
                    if (laenge < 0 || i + 8 + laenge > a.Length) return stand;
                    stand.Spieler = BitConverter.ToUInt16(a, i);
                    stand.Max = BitConverter.ToUInt16(a, i + 2);
                    stand.Name = Encoding.GetEncoding(1252).GetString(a, i + 8, laenge);
                    stand.Online = true;
                }
            }
            catch (Exception e) { Log.Zeile("Serverabfrage " + host + ":" + port + ": " + e.Message); }
            return stand;
        }
    }
}
