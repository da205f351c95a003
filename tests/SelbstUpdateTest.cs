/*
 * Exercises the self-update: the new launcher is downloaded and checked against the list's hash, a
 * wrong hash is refused, and cleanup removes the download. It also covers copying the running exe
 * to a target path and the autostart entry under the current user's Run key.
 */
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace Lanvevex.Launcher.Tests
{
    public class SelbstUpdateTest
    {
        [Fact]
        public void UpdateWirdGeladenUndGeprueft()
        {
            Liste l = Gemeinsam.Testliste();
            // The progress callback is ignored; the SHA-256 of the returned file must equal
            // NeueSha from the list.
            string neu = SelbstUpdate.Laden(l, anteil => { }, CancellationToken.None).Result;
            Assert.Equal(l.NeueSha, Hash.Sha256Datei(neu));
            Assert.Throws<InvalidDataException>(() => SelbstUpdate.Einspielen(neu, new string('0', 64), ""));
            // Aufraeumen must remove the downloaded file.
            SelbstUpdate.Aufraeumen();
            Assert.False(File.Exists(neu));
        }

        [Fact]
        public void ErsetzenKopiertSichInDenZielpfad()
        {
            // The folder name holds an ampersand, parentheses, a percent sign, spaces and an
            // umlaut, so the copy is checked against characters a command line treats specially.
            string ordner = Path.Combine(Gemeinsam.Ordner(), "a&b (1) 100% ü");
            Directory.CreateDirectory(ordner);
            string kopie = Path.Combine(ordner, "Kopie.exe");
            // Ersetze copies Pfade.Exe to the target and returns 0.
            Assert.Equal(0, SelbstUpdate.Ersetze(kopie, 0, false));
            Assert.Equal(File.ReadAllBytes(Pfade.Exe), File.ReadAllBytes(kopie));
            // With a missing parent folder, Ersetze returns non-zero.
            Assert.NotEqual(0, SelbstUpdate.Ersetze(Path.Combine(ordner, "fehlt", "Kopie.exe"), 0, false));
        }

        [Fact]
        public void AutostartSetztUndEntferntDenEintrag()
        {
            const string Run = @"Software\Microsoft\Windows\CurrentVersion\Run";
            // Any value in the Run key counts, as long as its data is the quoted exe path followed
            // by --tray.
            string wert = "\"" + Pfade.Exe + "\" --tray";
            SelbstUpdate.Autostart(true);
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Run))
                Assert.Contains(k.GetValueNames(), n => (k.GetValue(n) as string) == wert);
            SelbstUpdate.Autostart(false);
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(Run))
                Assert.DoesNotContain(k.GetValueNames(), n => (k.GetValue(n) as string) == wert);
        }
    }
}
