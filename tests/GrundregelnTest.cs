/*
 * Checks basic launcher rules through direct calls: settings survive a save-and-load round trip,
 * player names and update file paths are validated, and version strings compare by number. It also
 * checks that downloads refuse plain http and stay within their limits. Each fact stands alone and
 * uses Gemeinsam for scratch folders and local addresses.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace Lanvevex.Launcher.Tests
{
    public class GrundregelnTest
    {
        [Fact]
        public void EinstellungenBleibenErhalten()
        {
            // Deleting the settings file first makes Laden return defaults: empty name and folder,
            // both auto flags off, auto-update and dark mode on.
            if (File.Exists(Pfade.Einstellungen)) File.Delete(Pfade.Einstellungen);
            Einstellungen s = Einstellungen.Laden();
            Assert.Equal(("", "", false, false, true, true), (s.Name, s.GtaOrdner, s.Autoconnect, s.Autostart, s.AutoUpdate, s.Dunkel));

            new Einstellungen { Name = "Max_Mustermann", GtaOrdner = @"C:\Spiele\GTA", Autoconnect = true, Autostart = true, AutoUpdate = false, Dunkel = false }.Speichern();
            Einstellungen e = Einstellungen.Laden();
            Assert.Equal(("Max_Mustermann", @"C:\Spiele\GTA", true, true, false, false), (e.Name, e.GtaOrdner, e.Autoconnect, e.Autostart, e.AutoUpdate, e.Dunkel));
        }

        [Fact]
        public void Spielername()
        {
            // Accepted names start at three characters and may carry brackets, dot, dollar, at
            // sign, equals sign and parentheses.
            Assert.True(Gta.NameOk("Max_Mustermann") && Gta.NameOk("abc") && Gta.NameOk("[LV]Max.$@=(1)"));
            // Two characters, 21 characters and null all fail.
            Assert.False(Gta.NameOk("ab") || Gta.NameOk(new string('a', 21)) || Gta.NameOk(null));
            // A space, a quote or a newline makes an otherwise valid name fail.
            Assert.False(Gta.NameOk("Max Mustermann") || Gta.NameOk("Name\" -h boese") || Gta.NameOk("Max_Mustermann\n"));
        }

        [Fact]
        public void PfadeBleibenImSpielordner()
        {
            Assert.True(Liste.PfadSicher("cef\\client.dll") && Liste.PfadSicher("cef/locales/de.pak"));
            // Rejected cases are parent steps, drive and UNC roots, the empty string, device names
            // such as NUL or con, a trailing dot or space, and an over-long name.
            foreach (string p in new[] { "..\\x.dll", "C:\\x.dll", "cef\\..\\..\\x", "\\\\server\\x", "", "NUL.dll", "cef\\con",
                "cef\\x.dll.", "cef\\x ", new string('a', 200) + ".dll" })
                Assert.False(Liste.PfadSicher(p), p);

            string gta = Gemeinsam.Ordner();
            // Ziel places a relative path under the given folder and throws InvalidDataException
            // for a path with parent steps.
            Assert.Equal(Path.Combine(gta, "cef", "a.dll"), Liste.Ziel(gta, "cef\\a.dll"));
            Assert.Throws<InvalidDataException>(() => Liste.Ziel(gta, "..\\x.dll"));
        }

        [Fact]
        public void Versionsvergleich()
        {
            // Parts compare as numbers, so 10 beats 9 in the second part, where a plain string
            // compare would get it wrong.
            Assert.True(Liste.NeuerAls("1.0.1", "1.0.0") && Liste.NeuerAls("1.10.0", "1.9.9"));
            // Equal versions and an unparseable string both count as not newer.
            Assert.False(Liste.NeuerAls("1.0.0", "1.0.0") || Liste.NeuerAls("unsinn", "1.0.0"));
        }

        [Fact]
        public void DownloadsHaltenSichAnDieGrenzen()
        {
            // A plain http address throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => Netz.Hole("http://gameserver.example/launcher.json").GetAwaiter().GetResult());

            string ziel = Path.Combine(Gemeinsam.Ordner(), "gross.dll");
            // Fetching launcher.json with a final argument of 10 must throw InvalidDataException.
            Assert.Throws<InvalidDataException>(() => Netz.Lade(Gemeinsam.Adresse(Path.Combine(Gemeinsam.Web, "launcher.json")), ziel,
                new string('0', 64), 0, null, CancellationToken.None, 10).GetAwaiter().GetResult());
            // After the failed download, neither the target nor its .teil partial file may be left
            // behind.
            Assert.False(File.Exists(ziel) || File.Exists(ziel + ".teil"));
        }
    }
}
