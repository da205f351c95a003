using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Lanvevex.Launcher.Tests
{
    public class AntiCheatTest
    {
        private static PruefErgebnis Scan(Liste l, string gta)
        {
            // Result blocks until the scan is done.
            return Pruefer.Ordner(l, gta, (anteil, datei) => { }, CancellationToken.None, true).Result;
        }

        // Ein Ordner mit den Dateien der Liste und einem Platzhalter für gta_sa.exe.
        private static string Spielordner()
        {
            string gta = Gemeinsam.Ordner();
            File.WriteAllText(Path.Combine(gta, "gta_sa.exe"), "kein echtes Spiel");
            Directory.CreateDirectory(Path.Combine(gta, "cef"));
            // Copied from the served files, so its hash matches the list.
            File.Copy(Path.Combine(Gemeinsam.Web, "dateien", "cef", "client.dll"), Path.Combine(gta, "cef", "client.dll"));
            return gta;
        }

        [Fact]
        public void OrdnerpruefungSperrtVerbotenes()
        {
            Liste l = Gemeinsam.Testliste();
            string gta = Spielordner();
            PruefErgebnis sauber = Scan(l, gta);
            Assert.False(sauber.Gesperrt);
            Assert.Equal(0, sauber.Verboten + sauber.Unbekannt);

            // An unknown module is reported but does not block by default.
            File.WriteAllText(Path.Combine(gta, "fremd.asi"), "unbekannt");
            PruefErgebnis unbekannt = Scan(l, gta);
            Assert.False(unbekannt.Gesperrt);
            Assert.Equal("fremd.asi", Assert.Single(unbekannt.Funde).Pfad);

            Directory.CreateDirectory(Path.Combine(gta, "cleo"));
            // This file in cleo counts as forbidden and blocks on its own.
            File.WriteAllText(Path.Combine(gta, "cleo", "s0beit_aim.cs"), "verboten");
            PruefErgebnis verboten = Scan(l, gta);
            Assert.True(verboten.Gesperrt);
            Assert.Equal(1, verboten.Verboten);

            // A missing gta_sa.exe blocks even when every file is clean.
            File.Delete(Path.Combine(gta, "gta_sa.exe"));
            PruefErgebnis ohneExe = Scan(l, gta);
            Assert.True(ohneExe.Gesperrt);
            Assert.False(ohneExe.ExeDa);
        }

        [Fact]
        public void RegelnDerListe()
        {
            Liste l = Gemeinsam.Testliste();
            Regeln r = Regeln.Aus(l);
            // 64 characters is the length of a hex SHA-256.
            string fremd = new string('a', 64);
            string client = l.Dateien[0].Sha;

            // A forbidden hash wins whatever the file is called.
            r.Verboten[fremd] = "Testcheat";
            Assert.Equal(Urteil.Verboten, r.Bewerte("harmlos.asi", fremd).Urteil);

            // A listed path with another hash is unknown for the reason "changed" in strict mode,
            // and allowed without it. A listed hash is allowed at any path.
            Fund veraendert = r.Bewerte("cef\\client.dll", new string('b', 64));
            Assert.Equal(Urteil.Unbekannt, veraendert.Urteil);
            Assert.Equal(Regeln.GrundVeraendert, veraendert.Grund);
            r.Streng = false;
            Assert.Equal(Urteil.Erlaubt, r.Bewerte("cef\\client.dll", new string('b', 64)).Urteil);
            Assert.Equal(Urteil.Erlaubt, r.Bewerte("irgendwo\\anders.dll", client).Urteil);

            // bass.dll in the game folder passes with any hash, but the same name under cleo does
            // not.
            Assert.Equal(Urteil.Erlaubt, r.Bewerte("bass.dll", new string('c', 64)).Urteil);
            Assert.Equal(Urteil.Unbekannt, r.Bewerte("cleo\\bass.dll", new string('c', 64)).Urteil);

            Regeln melden = Regeln.Aus(Gemeinsam.MitAnticheat("{\"namen\":\"melden\"}"));
            Assert.Equal(Urteil.Unbekannt, melden.Bewerte("samp.dll", new string('c', 64)).Urteil);
        }

        [Fact]
        public void NurEchteModuleSperren()
        {
            Liste l = Gemeinsam.Testliste();
            string gta = Spielordner();
            // Cheat-like words in names of non-module files do not block.
            File.WriteAllText(Path.Combine(gta, "aimbot_video.txt"), "x");
            File.WriteAllText(Path.Combine(gta, "wallhack.png"), "x");
            PruefErgebnis harmlos = Scan(l, gta);
            Assert.False(harmlos.Gesperrt);
            Assert.Equal(0, harmlos.Verboten);

            File.WriteAllText(Path.Combine(gta, "fremd.asi"), "unbekannt");
            // With "unbekannt" set to "sperren", an unknown module blocks.
            Assert.True(Scan(Gemeinsam.MitAnticheat("{\"unbekannt\":\"sperren\"}"), gta).Gesperrt);
        }

        [Fact]
        public void WaechterBeendetVerbotenesProgramm()
        {
            string ordner = Gemeinsam.Ordner();
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            string programm = Path.Combine(ordner, windows ? "wachprobe.exe" : "wachprobe");
            // The copy runs about 60 s under a name matching "wachprobe*", so within the 20 s wait
            // only the watcher can end it.
            File.Copy(windows ? Path.Combine(Environment.SystemDirectory, "ping.exe") : "/bin/sleep", programm);
            Liste l = Gemeinsam.MitAnticheat("{\"verboten_prozesse\":[\"wachprobe*\"],\"laufzeit\":\"beenden\"}");

            using (Process spiel = Process.Start(new ProcessStartInfo(programm, windows ? "-n 60 127.0.0.1" : "60") { UseShellExecute = false }))
            using (ManualResetEventSlim beendet = new ManualResetEventSlim())
            {
                List<Fund> funde = new List<Fund>();
                Waechter w = new Waechter(spiel, l, ordner);
                // The lock is needed because findings may arrive on another thread.
                w.Gefunden += f => { lock (funde) funde.Add(f); };
                w.Beendet += () => beendet.Set();
                w.Lauf(CancellationToken.None);
                Assert.True(spiel.WaitForExit(20000));
                Assert.True(beendet.Wait(20000));
                Assert.Contains(funde, f => f.Urteil == Urteil.Verboten && f.Pfad.StartsWith("wachprobe"));
            }
        }
    }
}
