using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Lanvevex.Launcher.Tests
{
    public class DateienTest
    {
        private static void Laden(Liste l, string gta, SyncStand stand, CancellationToken abbruch = default(CancellationToken))
        {
            // GetResult rethrows the task's own exception, so ThrowsAny sees an
            // OperationCanceledException rather than an AggregateException.
            Dateien.Laden(l, gta, stand, (anteil, datei) => { }, abbruch).GetAwaiter().GetResult();
        }

        [Fact]
        public void SpielordnerWirdAbgeglichen()
        {
            Liste l = Gemeinsam.Testliste();
            string gta = Gemeinsam.Ordner();
            SyncStand leer = Dateien.Pruefen(l, gta);
            // In an empty folder both listed files are missing, and the bytes to load are the sum
            // of all listed sizes.
            Assert.Equal(2, leer.Fehlend);
            Assert.Equal(l.Dateien.Sum(d => d.Groesse), leer.Bytes);

            List<double> anteile = new List<double>();
            Dateien.Laden(l, gta, leer, (anteil, datei) => anteile.Add(anteil), CancellationToken.None).Wait();
            // Progress ends at 1.0, compared to six decimal places.
            Assert.Equal(1.0, anteile.Last(), 6);
            Assert.Equal(0, Dateien.Pruefen(l, gta).Fehlend);
            string img = Path.Combine(gta, "models", "gta3.img");
            Assert.Equal(l.Dateien[1].Groesse, new FileInfo(img).Length);
            // A finished download leaves no ".teil" file behind.
            Assert.False(File.Exists(img + ".teil"));

            // The appended byte changes the length, so only this file becomes open again.
            File.AppendAllText(Path.Combine(gta, "cef", "client.dll"), "x");
            SyncStand eine = Dateien.Pruefen(l, gta);
            Assert.Equal("cef\\client.dll", Assert.Single(eine.Offen).Pfad);
            Laden(l, gta, eine);
            Assert.Equal(0, Dateien.Pruefen(l, gta).Fehlend);
        }

        [Fact]
        public void PruefsummeGiltBisZumLeerenDesCaches()
        {
            Liste l = Gemeinsam.Testliste();
            string gta = Gemeinsam.Ordner();
            Laden(l, gta, Dateien.Pruefen(l, gta));
            string client = Path.Combine(gta, "cef", "client.dll");
            // A fixed time lets length and write time match before and after the change.
            DateTime zeit = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(client, zeit);
            Assert.Equal(0, Dateien.Pruefen(l, gta).Fehlend);

            // Gleiche Länge und Schreibzeit, anderer Inhalt.
            byte[] b = File.ReadAllBytes(client);
            b[0] ^= 1;
            File.WriteAllBytes(client, b);
            File.SetLastWriteTimeUtc(client, zeit);
            // Length and write time are unchanged, so the cached checksum still counts until the
            // cache is emptied.
            Assert.Equal(0, Dateien.Pruefen(l, gta).Fehlend);
            Dateien.CacheLeeren();
            Assert.Equal(1, Dateien.Pruefen(l, gta).Fehlend);
        }

        [Fact]
        public void FehlerEinerDateiUeberspringtNurSie()
        {
            Liste echt = Gemeinsam.Testliste();
            // A zero hash for the first file means its download can never match.
            string json = File.ReadAllText(Path.Combine(Gemeinsam.Web, "launcher.json")).Replace(echt.Dateien[0].Sha, new string('0', 64));
            Liste l = new Liste { Geladen = true, Basis = echt.Basis, Roh = J.Lies(json) };
            string gta = Gemeinsam.Ordner();
            SyncStand stand = Dateien.Pruefen(l, gta);
            // An already cancelled token throws before any file is written.
            Assert.ThrowsAny<OperationCanceledException>(() => Laden(l, gta, stand, new CancellationToken(true)));

            // The failing file is skipped and leaves neither a target nor a ".teil" file; the
            // other file still loads.
            Laden(l, gta, stand);
            Assert.Equal("cef\\client.dll", Assert.Single(Dateien.Pruefen(l, gta).Offen).Pfad);
            Assert.False(File.Exists(Path.Combine(gta, "cef", "client.dll")));
            Assert.False(File.Exists(Path.Combine(gta, "cef", "client.dll.teil")));
        }
    }
}
