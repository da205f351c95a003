using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

// Die Tests teilen Pfade.Daten und launcher.lokal.json neben starten.exe.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lanvevex.Launcher.Tests
{
    // Die signierte Testliste aus daten/ und frische Ordner.
    static class Gemeinsam
    {
        public static readonly string Daten = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "daten");
        public static readonly string Web = Path.Combine(Daten, "web");

        public static string Adresse(string datei) => new Uri(datei).AbsoluteUri;

        // launcher.lokal.json neben starten.exe nennt die Quelle; geladen wird wie in Fenster.
        public static Liste Laden(string quelle)
        {
            File.WriteAllText(Path.Combine(Pfade.ExeOrdner, "launcher.lokal.json"),
                J.Schreib(new Dictionary<string, object> { { "quelle", quelle } }));
            return ListenLader.Laden().Result;
        }

        // Wie beim ersten Start: kein gemerkter Zähler, kein Cache.
        public static Liste Testliste()
        {
            foreach (string f in new[] { Pfade.Zaehler, Pfade.ListeCache, Pfade.SigCache, Pfade.HashCache })
                if (File.Exists(f)) File.Delete(f);
            return Laden(Adresse(Path.Combine(Web, "launcher.json")));
        }

        public static Liste MitAnticheat(string ac) => new Liste { Geladen = true, Roh = J.Lies("{\"anticheat\":" + ac + "}") };

        // Ein Loopback-Port, an dem gerade niemand horcht.
        public static int FreierPort()
        {
            TcpListener frei = new TcpListener(IPAddress.Loopback, 0);
            frei.Start();
            int port = ((IPEndPoint)frei.LocalEndpoint).Port;
            frei.Stop();
            return port;
        }

        public static string Ordner()
        {
            string o = Path.Combine(Path.GetTempPath(), "lanvevex-test", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(o);
            return o;
        }
    }
}
