/*
 * Loads the signed update list from the test web folder and checks that every rejected or
 * unreachable list falls back to the cached copy with its own error text. The cache and the stored
 * counter come from Gemeinsam.Testliste, so each fact calls it first.
 */
using System.IO;
using Xunit;

namespace Lanvevex.Launcher.Tests
{
    public class ListenLaderTest
    {
        [Fact]
        public void SignierteListeWirdGeladen()
        {
            Liste l = Gemeinsam.Testliste();
            Assert.True(l.Geladen);
            Assert.False(l.AusCache);
            Assert.Equal("", l.Fehler);
            Assert.EndsWith("/web/dateien/", l.Basis);
            Assert.Equal(new[] { "cef\\client.dll", "models\\gta3.img" }, l.Dateien.ConvertAll(d => d.Pfad));
            Assert.Equal(64, l.NeueSha.Length);
            Assert.True(l.UpdateDa);
            // After a successful load the counter file holds the list's serial, 20, which later
            // loads compare against.
            Assert.Equal("20", File.ReadAllText(Pfade.Zaehler));
        }

        [Fact]
        public void AbgelehnteListeFaelltAufDenCacheZurueck()
        {
            // Called first so a valid list with serial 20 is cached and counted; the four
            // fallbacks below read it back.
            Gemeinsam.Testliste();
            const string Ungueltig = "Die Signatur der Update-Liste ist ungültig.";

            string veraendert = Gemeinsam.Ordner();
            byte[] json = File.ReadAllBytes(Path.Combine(Gemeinsam.Web, "launcher.json"));
            // Flipping the lowest bit of the middle byte changes the content while the copied
            // signature stays the old one.
            json[json.Length / 2] ^= 1;
            File.WriteAllBytes(Path.Combine(veraendert, "launcher.json"), json);
            File.Copy(Path.Combine(Gemeinsam.Web, "launcher.json.sig"), Path.Combine(veraendert, "launcher.json.sig"));
            AusDemCache(Gemeinsam.Laden(Gemeinsam.Adresse(Path.Combine(veraendert, "launcher.json"))), Ungueltig);

            string ohneSig = Gemeinsam.Ordner();
            File.Copy(Path.Combine(Gemeinsam.Web, "launcher.json"), Path.Combine(ohneSig, "launcher.json"));
            // Without a .sig file the list gets the same signature error as a tampered one.
            AusDemCache(Gemeinsam.Laden(Gemeinsam.Adresse(Path.Combine(ohneSig, "launcher.json"))), Ungueltig);

            // This list has a valid signature but a lower serial than the counter, so it is
            // refused as older.
            AusDemCache(Gemeinsam.Laden(Gemeinsam.Adresse(Path.Combine(Gemeinsam.Daten, "alt", "launcher.json"))),
                "Die Update-Liste ist älter als die zuletzt geladene.");

            // A free port with no listener gives the connection error.
            AusDemCache(Gemeinsam.Laden("http://127.0.0.1:" + Gemeinsam.FreierPort() + "/launcher.json"), "Keine Verbindung zum Update-Server.");
        }

        /// <summary>
        /// Each fallback must report its own error yet still count as loaded from the cache with
        /// serial 20.
        /// </summary>
        private static void AusDemCache(Liste l, string fehler)
        {
            Assert.Equal(fehler, l.Fehler);
            Assert.True(l.Geladen && l.AusCache);
            Assert.Equal(20, l.Serial);
        }
    }
}
