/*
 * Runs the launcher's checks without a window and writes the outcome as text lines. Soll appends
 * one OK or FEHLER line to the static list zeilen and counts failures in fehler. Lauf runs Tests,
 * records an escaping exception as one more failure, writes selbsttest.txt into the given folder
 * and returns 1 if anything failed. Tests rebuilds a scratch game folder and reads the signed list
 * from the web subfolder. It then works through parsing, signature, download, checker, starter and
 * self-update steps, and later steps depend on files earlier ones loaded or changed. Netzprobe
 * only logs what the live list, server and forum feed return.
 */
using System;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Lanvevex.Launcher
{
    // Interne Prüfung ohne Oberfläche: starten.exe --selbsttest [ordner]
    // Geprüft werden Liste, Signatur, Dateien, Prüfer, Starter und
    // Selbst-Ersetzen.
    internal static class Selbsttest
    {
        /// <summary>
        /// Lines and the failure count are static and are never cleared, so everything written in
        /// one process collects here.
        /// </summary>
        private static readonly List<string> zeilen = new List<string>();
        private static int fehler;

        private static void Soll(bool ok, string was)
        {
            // Both prefixes are eight characters wide, so the descriptions line up in the report.
            zeilen.Add((ok ? "OK      " : "FEHLER  ") + was);
            if (!ok) fehler++;
        }

        public static int Lauf(string ordner)
        {
            try
            {
                Tests(ordner);
            }
            catch (Exception e)
            {
                // The full exception text, stack trace included, goes into the report; checks
                // after the throwing one do not run.
                Soll(false, "Abbruch: " + e);
            }
            zeilen.Add(fehler == 0 ? "ERGEBNIS: alles gut" : "ERGEBNIS: " + fehler + " Fehler");
            File.WriteAllLines(Path.Combine(ordner, "selbsttest.txt"), zeilen, Encoding.UTF8);
            // Exit code 0 only when no Soll call failed, including an abort.
            return fehler != 0 ? 1 : 0;
        }

        // Prüfung der echten Server: starten.exe --netzprobe <datei>
        public static int Netzprobe(string datei)
        {
            // Result blocks on the async load; there is no try here, so a failure surfaces as an
            // AggregateException to the caller instead of a report line.
            Liste liste = ListenLader.Laden().Result;
            zeilen.Add("Liste: geladen=" + liste.Geladen + " cache=" + liste.AusCache + " fehler=" + liste.Fehler + " quelle=" + liste.Quelle);
            // The server is only queried when the list loaded and names a host.
            if (liste.Geladen && liste.ServerHost.Length > 0)
            {
                ServerStand st = Abfrage.Server(liste.ServerHost, liste.ServerPort).Result;
                zeilen.Add("Server " + liste.ServerHost + ":" + liste.ServerPort + ": online=" + st.Online +
                    " spieler=" + st.Spieler + "/" + st.Max + " name=" + st.Name);
            }
            List<Meldung> news = Forum.Neuigkeiten(liste.Neuigkeiten, 6).Result;
            zeilen.Add("Neuigkeiten: " + news.Count);
            foreach (Meldung m in news)
                zeilen.Add("  " + m.Titel + " | " + m.Wo + " | " + m.Link);
            File.WriteAllLines(datei, zeilen, Encoding.UTF8);
            // Always returns 0; the written file is the only outcome.
            return 0;
        }

        private static void Tests(string ordner)
        {
            string gta = Path.Combine(ordner, "gta");
            string web = Path.Combine(ordner, "web");
            // The scratch folder is deleted and recreated on each run, so files from an earlier
            // run cannot hide a missing download.
            if (Directory.Exists(gta)) Directory.Delete(gta, true);
            Directory.CreateDirectory(gta);
            // The placeholder only has to exist so the folder passes checks for gta_sa.exe; it is
            // removed later to test the blocked case.
            File.WriteAllText(Path.Combine(gta, "gta_sa.exe"), "kein echtes Spiel");

            // Muster wie im Waechter: Module, Dateien und der Ordner cleo/
            Soll(Hash.Passt("S0beit_Mod.asi", "*s0beit*") && !Hash.Passt("samp.dll", "*s0beit*")
                 && Hash.Passt("a.dll", "?.dll") && Hash.Passt("x", "*"), "Platzhalter");
            // Covers too short, an inner space, an embedded quote with extra arguments, and 21
            // characters, one over the limit.
            Soll(Gta.NameOk("Max_Mustermann") && !Gta.NameOk("ab") && !Gta.NameOk("Max Mustermann")
                 && !Gta.NameOk("Name\" -h boese") && !Gta.NameOk(new string('a', 21)), "Spielername");
            Soll(Liste.PfadSicher("cef\\client.dll") && !Liste.PfadSicher("..\\x.dll")
                 && !Liste.PfadSicher("C:\\x.dll") && !Liste.PfadSicher("cef\\..\\..\\x")
                 && !Liste.PfadSicher("\\\\server\\x") && !Liste.PfadSicher(""), "Pfade bleiben im GTA-Ordner");
            Soll(!Liste.PfadSicher("NUL.dll") && !Liste.PfadSicher("cef\\con")
                 && !Liste.PfadSicher("a<b.dll") && !Liste.PfadSicher("cef\\x.dll.")
                 && !Liste.PfadSicher(new string('a', 200) + ".dll") && Liste.PfadSicher("cef\\locales\\de.pak"),
                 "Gerätenamen, ungültige Zeichen und überlange Pfade werden abgelehnt");
            bool ausbruch = false;
            // Ziel must throw for a path that climbs out of the folder, and must resolve a valid
            // one to a path inside it.
            try { Liste.Ziel(gta, "..\\x.dll"); } catch { ausbruch = true; }
            Soll(ausbruch && Liste.Ziel(gta, "cef\\a.dll").StartsWith(gta, StringComparison.OrdinalIgnoreCase),
                "Zielpfad bleibt im GTA-Ordner");
            Soll(!Gta.NameOk("Max_Mustermann\n"), "Spielername mit Zeilenumbruch wird abgelehnt");
            // Parts compare as numbers, so 1.10.0 is newer than 1.9.9 although it sorts lower as
            // text; an unparseable version never counts as newer.
            Soll(Liste.NeuerAls("1.0.1", "1.0.0") && Liste.NeuerAls("1.10.0", "1.9.9")
                 && !Liste.NeuerAls("1.0.0", "1.0.0") && !Liste.NeuerAls("unsinn", "1.0.0"), "Versionsvergleich");

            // Forum-Feed: Unterforum und Thema kommen aus dem Titel,
            // sonst aus der Kategorie (#12, #37, #38)
            string feed = "<?xml version='1.0' encoding='UTF-8'?><feed xmlns='http://www.w3.org/2005/Atom'>"
                + "<entry><title type='html'>News &amp;amp; Updates • Willkommen</title>"
                + "<updated>2026-11-10T10:00:00+01:00</updated>"
                + "<link href='https://forum.spielgemeinschaft.example/viewtopic.php?t=1'/></entry>"
                + "<entry><title>Zweites Thema</title><category term='Allgemein' label='Allgemein'/>"
                + "<updated>2026-11-09T10:00:00+01:00</updated></entry></feed>";
            string fp = Path.Combine(ordner, "feed.xml");
            // Written with a byte order mark here and without one below, so both encodings pass
            // through the reader.
            File.WriteAllText(fp, feed, new UTF8Encoding(true));
            // A file URI lets Forum read the feed without any network access.
            List<Meldung> meldungen = Forum.Neuigkeiten(new Uri(fp).AbsoluteUri, 6).Result;
            Soll(meldungen.Count == 2 && meldungen[0].Titel == "Willkommen"
                 && meldungen[0].Wo.StartsWith("News & Updates") && meldungen[1].Wo.StartsWith("Allgemein"),
                "Forum-Feed wird gelesen (" + meldungen.Count + " Themen)");
            // DTDs und externe Verweise werden gar nicht erst gelesen
            File.WriteAllText(fp, "<?xml version='1.0'?><!DOCTYPE feed [<!ENTITY x 'y'>]>" + feed.Substring(feed.IndexOf("<feed")), new UTF8Encoding(false));
            // Zero entries are expected: a document with an internal DTD is dropped whole, not
            // read with the entity ignored.
            Soll(Forum.Neuigkeiten(new Uri(fp).AbsoluteUri, 6).Result.Count == 0, "Feed mit DOCTYPE wird abgelehnt");
            File.Delete(fp);

            // Signierte Liste mit Dateien: die echte Signatur
            Soll(ListenLader.SignaturPflicht, "Bau mit Signaturpflicht");
            Liste liste = ListenLader.Laden().Result;
            // AusCache must be false, so the list was freshly read and verified rather than taken
            // from a cache.
            Soll(liste.Geladen && !liste.AusCache && liste.Fehler.Length == 0, "Liste geladen und Signatur gültig (" + liste.Fehler + ")");
            byte[] json = File.ReadAllBytes(Path.Combine(web, "launcher.json"));
            byte[] sig = File.ReadAllBytes(Path.Combine(web, "launcher.json.sig"));
            Soll(ListenLader.SignaturOk(json, sig), "Signaturprüfung echt");
            byte[] fremd = (byte[])json.Clone();
            // Flipping the lowest bit of the middle byte is enough to break the signature; null
            // and short garbage signatures must also fail without throwing.
            fremd[fremd.Length / 2] ^= 1;
            Soll(!ListenLader.SignaturOk(fremd, sig) && !ListenLader.SignaturOk(json, null)
                 && !ListenLader.SignaturOk(json, Encoding.ASCII.GetBytes("AAAA")), "Veränderte Liste und fehlende Signatur werden abgelehnt");
            // Sixty-four characters is the hex length of a SHA-256 digest.
            Soll(liste.Dateien.Count >= 2 && liste.NeueSha.Length == 64, "Liste nennt Dateien und Launcher-Prüfsumme");

            // Eine alte, signierte Liste stellt die alten Dateien wieder her:
            // der Zähler in der Liste muss endlich und nie kleiner als der
            // auf der Platte gemerkte sein (#33)
            Soll(liste.Serial > 0 && ListenLader.SerialGemerkt() >= liste.Serial
                 && ListenLader.SerialOk(liste.Serial) && !ListenLader.SerialOk(liste.Serial - 1)
                 && !ListenLader.SerialOk(0), "Ältere signierte Liste wird abgelehnt (Zähler " + liste.Serial + ")");

            // Sync: alles fehlt, laden, alles da
            SyncStand stand = Dateien.Pruefen(liste, gta);
            // On the fresh folder every entry of the list must count as missing.
            Soll(stand.Fehlend == liste.Dateien.Count, "Fehlende Dateien erkannt: " + stand.Fehlend);
            // Progress is ignored; Wait blocks until every file in stand.Offen is written.
            Dateien.Laden(liste, gta, stand, (f, t) => { }, CancellationToken.None).Wait();
            Soll(Dateien.Pruefen(liste, gta).Fehlend == 0, "Dateien geladen und Prüfsummen stimmen");

            // Große Datei: die aus der echten Liste
            DateiEintrag gross = liste.Dateien.FirstOrDefault(x => x.Teile > 1);
            // This needs the real list to contain at least one file split into parts; the result
            // must have the listed size and leave no .teil file behind.
            Soll(gross != null && File.Exists(Path.Combine(gta, gross.Pfad))
                 && new FileInfo(Path.Combine(gta, gross.Pfad)).Length == gross.Groesse
                 && !File.Exists(Path.Combine(gta, gross.Pfad) + ".teil"),
                 "Große Datei aus " + (gross == null ? 0 : gross.Teile) + " Teilstücken zusammengesetzt");
            // Verändert: wird erkannt und repariert (#17)
            File.AppendAllText(Path.Combine(gta, liste.Dateien[0].Pfad), "x");
            // One appended byte changes the hash, so exactly that file counts as missing again.
            Soll(Dateien.Pruefen(liste, gta).Fehlend == 1, "Veränderte Datei wird neu angefordert");
            SyncStand nochNicht = Dateien.Pruefen(liste, gta);
            // Laden works from the SyncStand passed in, so a new Pruefen result is taken before
            // the repair.
            Dateien.Laden(liste, gta, nochNicht, (f, t) => { }, CancellationToken.None).Wait();
            Soll(Dateien.Pruefen(liste, gta).Fehlend == 0, "Reparatur");

            // Download prüft die Prüfsumme vor dem Einbau: falsche Datei
            // kommt nicht rein
            bool abgewiesen = false;
            // launcher.json is fetched under a DLL name against a hash it cannot match; the target
            // and its .teil file must both be absent afterwards.
            try { Netz.Lade(new Uri(Path.Combine(web, "launcher.json")).AbsoluteUri, Path.Combine(gta, "falsch.dll"),
                new string('0', 64), 0, null, CancellationToken.None, 0, 0).Wait(); }
            catch { abgewiesen = true; }
            Soll(abgewiesen && !File.Exists(Path.Combine(gta, "falsch.dll"))
                 && !File.Exists(Path.Combine(gta, "falsch.dll.teil")), "Datei mit falscher Prüfsumme wird verworfen");

            // Schutz: unverschlüsselter Abruf, zu große Datei, steckenbleibender Server
            bool einHttp = false;
            try { Netz.Hole("http://example.com/x").Wait(); } catch { einHttp = true; }
            Soll(einHttp, "Unverschlüsseltes http wird abgelehnt");
            bool zuGross = false;
            // Passing 10 where the previous call passed 0 must make Lade throw
            // InvalidDataException for the oversized file, again without a leftover part file.
            try { Netz.Lade(new Uri(Path.Combine(web, "launcher.json")).AbsoluteUri, Path.Combine(gta, "gross.dll"),
                new string('0', 64), 0, null, CancellationToken.None, 10, 0).Wait(); }
            catch (AggregateException e) { zuGross = e.InnerException is InvalidDataException; }
            Soll(zuGross && !File.Exists(Path.Combine(gta, "gross.dll.teil")), "Zu große Datei wird abgelehnt");
            // ein Server, der mitten in der Datei stehen bleibt: der
            // Herunterlader bricht zwischen zwei Stücken ab und räumt auf
            // (#43)
            TcpListener horch = new TcpListener(IPAddress.Loopback, 0);
            horch.Start();
            int port = ((IPEndPoint)horch.LocalEndpoint).Port;
            Task.Run(() =>
            {
                try
                {
                    using (TcpClient c = horch.AcceptTcpClient())
                    {
                        NetworkStream s = c.GetStream();
                        byte[] puffer = new byte[4096];
                        s.Read(puffer, 0, puffer.Length);
                        // The headers promise 100000 bytes but only four follow; the server then
                        // idles for six seconds before closing.
                        byte[] kopf = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\n"
                            + "Content-Length: 100000\r\nConnection: close\r\n\r\nxxxx");
                        s.Write(kopf, 0, kopf.Length);
                        s.Flush();
                        Thread.Sleep(6000);
                    }
                }
                catch { }
            });
            // StillstandMs is a shared static, lowered so a stall is noticed well before the
            // server closes, and restored right after the call.
            Netz.StillstandMs = 1500;
            bool steht = false;
            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                Netz.Lade("http://127.0.0.1:" + port + "/steht.dll", Path.Combine(gta, "steht.dll"),
                    new string('0', 64), 0, null, CancellationToken.None, 0, 0).Wait();
            }
            catch (AggregateException e) { steht = e.InnerException is TimeoutException; }
            Netz.StillstandMs = 30000;
            horch.Stop();
            // Staying under 5500 ms shows the abort came from the stall timeout and not from the
            // server closing the socket after about six seconds.
            Soll(steht && sw.ElapsedMilliseconds < 5500 && !File.Exists(Path.Combine(gta, "steht.dll.teil")),
                "Stehender Download bricht ab (" + sw.ElapsedMilliseconds + " ms)");

            // Server-Meldung: Name, Version, Status, nur der Dateiname im
            // Detail; die Antwort wird verstanden; ohne Adresse oder über
            // http keine Meldung (#47)
            TcpListener mhorch = new TcpListener(IPAddress.Loopback, 0);
            mhorch.Start();
            int mPort = ((IPEndPoint)mhorch.LocalEndpoint).Port;
            List<string> anfragen = new List<string>();
            Task erwartet = Task.Run(() =>
            {
                // genau zwei Verbindungen werden angenommen (Erfolg und
                // Fehlversuch), geantwortet wird nach der gelesenen Anfrage
                for (int n = 0; n < 2; n++)
                    try
                    {
                        using (TcpClient c = mhorch.AcceptTcpClient())
                        {
                            NetworkStream s = c.GetStream();
                            s.ReadTimeout = 5000;
                            StringBuilder sb = new StringBuilder();
                            byte[] puf = new byte[4096];
                            byte[] antwort;
                            for (;;)
                            {
                                int k = s.Read(puf, 0, puf.Length);
                                if (k <= 0) break;
                                sb.Append(Encoding.UTF8.GetString(puf, 0, k));
                                string t = sb.ToString();
                                // Reading continues until the blank line after the headers, then
                                // until the body holds Content-Length bytes.
                                int ende = t.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                                if (ende >= 0)
                                {
                                    string[] kopfzeilen = t.Substring(0, ende).Split('\n');
                                    string cl = kopfzeilen.FirstOrDefault(x => x.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase));
                                    // Offset 15 is the length of "Content-Length:"; for the header
                                    // "Content-Length: 57" the rest trims to 57.
                                    int laenge = cl == null ? 0 : int.Parse(cl.Substring(15).Trim());
                                    // The body is counted in UTF-8 bytes, as Content-Length counts
                                    // bytes, not characters.
                                    if (Encoding.UTF8.GetByteCount(t.Substring(ende + 4)) >= laenge) break;
                                }
                            }
                            // The list is filled on the listener thread and read on the test
                            // thread, hence the lock.
                            lock (anfragen) anfragen.Add(sb.ToString());
                            // The first connection gets 200 with an 11-byte JSON body, the second
                            // 429.
                            antwort = Encoding.ASCII.GetBytes(n == 0
                                ? "HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: 11\r\nConnection: close\r\n\r\n{\"ok\":true}"
                                : "HTTP/1.1 429 Too Many Requests\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                            s.Write(antwort, 0, antwort.Length);
                            s.Flush();
                        }
                    }
                    catch { }
            });
            string ziel = "http://127.0.0.1:" + mPort + "/api.php";
            // A success is expected to return an empty string; the full path is sent in, but only
            // the file name may arrive.
            string ok1 = Meldestelle.Melden(ziel, "Max_Mustermann", 2, 3, @"C:\Spiele\GTA\cleo\aimbot.cs").Result;
            string ok2 = Meldestelle.Melden(ziel, "Max_Mustermann", 0, 0, "").Result;
            // Waits at most eight seconds for both connections before the listener is stopped.
            erwartet.Wait(8000);
            mhorch.Stop();
            string roh = anfragen.Count > 0 ? anfragen[0] : "";
            int trenn = roh.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            // The JSON body starts after the blank line that ends the headers.
            Dictionary<string, object> gesendet = trenn >= 0 ? J.Lies(roh.Substring(trenn + 4)) : new Dictionary<string, object>();
            Soll(ok1.Length == 0 && roh.StartsWith("POST /api.php ")
                 && J.Str(gesendet, "name", "") == "Max_Mustermann"
                 && J.Zahl(gesendet, "status", 0) == 2 && J.Zahl(gesendet, "unbekannt", 0) == 3
                 && J.Str(gesendet, "detail", "") == "aimbot.cs"
                 && J.Str(gesendet, "version", "") == Pfade.Version && gesendet["status"] is int,
                "Meldung an den Server: Name, Version, Status und nur der Dateiname (" + ok1 + ")");
            Soll(ok2 == "Antwort 429", "Abgelehnte Meldung wird erkannt (" + ok2 + ")");
            // Neither of these calls reaches the listener, which only accepted two connections:
            // plain http to another host returns a message, and an empty address sends nothing and
            // returns an empty string.
            Soll(Meldestelle.Melden("http://example.com/api.php", "Max_Mustermann", 0, 0, "").Result
                 == "nur https ist erlaubt" && Meldestelle.Melden("", "Max_Mustermann", 0, 0, "").Result.Length == 0,
                "Meldung nur über https; ohne Meldestelle keine Meldung");

            // Prüfer: sauber, verboten (aus der Liste), unbekannt
            PruefErgebnis sauber = Pruefer.Ordner(liste, gta, (f, t) => { }, CancellationToken.None, true).Result;
            Soll(!sauber.Gesperrt && sauber.Verboten == 0 && sauber.Unbekannt == 0, "Sauberer Ordner: nicht gesperrt (unbekannt " + sauber.Unbekannt + ")");
            // fremd.asi stays in the folder; its hash is used below for the rule checks.
            File.WriteAllText(Path.Combine(gta, "fremd.asi"), "unbekannt");
            PruefErgebnis unbekannt = Pruefer.Ordner(liste, gta, (f, t) => { }, CancellationToken.None, true).Result;
            Soll(!unbekannt.Gesperrt && unbekannt.Unbekannt == 1 && unbekannt.Funde.Any(f => f.Pfad == "fremd.asi"), "Unbekanntes Modul wird vermerkt, Start erlaubt");
            Directory.CreateDirectory(Path.Combine(gta, "cleo"));
            File.WriteAllText(Path.Combine(gta, "cleo", "s0beit_aim.cs"), "verboten");
            PruefErgebnis verbot = Pruefer.Ordner(liste, gta, (f, t) => { }, CancellationToken.None, true).Result;
            Soll(verbot.Gesperrt && verbot.Verboten == 1, "Verbotener Name sperrt den Start");
            File.Delete(Path.Combine(gta, "cleo", "s0beit_aim.cs"));
            // Regeln aus der Liste
            Regeln regeln = Regeln.Aus(liste);
            string hash = Hash.Sha256Datei(Path.Combine(gta, "fremd.asi"));
            // Rules are keyed by SHA-256 hash, so a banned hash matches whatever the file is
            // called.
            regeln.Verboten[hash] = "Testcheat";
            Soll(regeln.Bewerte("harmlos.asi", hash).Urteil == Urteil.Verboten, "Verbotene Prüfsumme greift auch bei anderem Namen");
            Soll(regeln.Bewerte("irgendwas.dll", liste.Dateien[0].Sha).Urteil == Urteil.Erlaubt, "Dateien der Liste gelten als geprüft");
            // Standardnamen: bass.dll ist nur im Hauptordner erlaubt, in
            // cleo/ wird sie vermerkt; Module zählen auf jeder Ebene
            // (#40, #41)
            File.WriteAllText(Path.Combine(gta, "cleo", "bass.dll"), "kein bass");
            File.WriteAllText(Path.Combine(gta, "bass.dll"), "bass");
            Directory.CreateDirectory(Path.Combine(gta, "irgendwo", "tief"));
            File.WriteAllText(Path.Combine(gta, "irgendwo", "tief", "x.asi"), "tief");
            PruefErgebnis ebenen = Pruefer.Ordner(liste, gta, (f, t) => { }, CancellationToken.None, true).Result;
            Soll(ebenen.Funde.Any(f => f.Pfad == @"cleo\bass.dll") && !ebenen.Funde.Any(f => f.Pfad == "bass.dll"),
                "Standardname zählt nur im Hauptordner");
            Soll(ebenen.Funde.Any(f => f.Pfad == @"irgendwo\tief\x.asi"), "Module in beliebigen Unterordnern werden gefunden");
            File.Delete(Path.Combine(gta, "cleo", "bass.dll"));
            File.Delete(Path.Combine(gta, "bass.dll"));
            // Ein Verzeichnis-Verweis, der auf den Ordner selbst zeigt
            // (mklink /J). Der Prüfer ändert nichts im Spielordner: der
            // Verweis bleibt liegen (#45)
            string zyklus = Path.Combine(gta, "irgendwo", "schleife");
            // A junction from a subfolder back to the game folder makes the tree cyclic; mklink is
            // a cmd built-in, so it runs through cmd.exe.
            ProcessStartInfo mklink = new ProcessStartInfo("cmd.exe", "/c mklink /J \"" + zyklus + "\" \"" + gta + "\"")
                { UseShellExecute = false, CreateNoWindow = true };
            using (Process junction = Process.Start(mklink)) junction.WaitForExit(10000);
            try
            {
                Task<PruefErgebnis> pruef = Pruefer.Ordner(liste, gta, (f, t) => { }, CancellationToken.None, true);
                // Wait(20000) bounds the walk, so an endless loop fails this check instead of
                // hanging the run; the junction must still exist afterwards.
                Soll(Directory.Exists(zyklus) && pruef.Wait(20000)
                    && pruef.Result.Funde.Any(f => f.Pfad == @"irgendwo\schleife" && f.Grund.StartsWith("Verknüpfter")),
                    "Verknüpfter Ordner: keine Endlosschleife, wird gemeldet");
            }
            finally
            {
                // Deleting without recursion removes only the junction, not the folder it points
                // to.
                try { if (Directory.Exists(zyklus)) Directory.Delete(zyklus); } catch { }
            }
            // FileShare.None keeps the checker from opening the file, so it can only be judged by
            // its name.
            using (new FileStream(Path.Combine(gta, "cleo", "aimbot_neu.cs"), FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                PruefErgebnis gesperrt = Pruefer.Ordner(liste, gta, (f, t) => { }, CancellationToken.None, true).Result;
                Soll(gesperrt.Gesperrt && gesperrt.Funde.Any(f => f.Pfad == @"cleo\aimbot_neu.cs" && f.Urteil == Urteil.Verboten), "Nicht lesbare Datei mit verbotenem Namen sperrt den Start");
            }
            File.Delete(Path.Combine(gta, "cleo", "aimbot_neu.cs"));
            // Veränderte Datei der Liste (#50): Der Start ist NICHT
            // gesperrt, nur der Fund wird gemeldet.
            File.AppendAllText(Path.Combine(gta, liste.Dateien[0].Pfad), "x");
            PruefErgebnis veraendert = Pruefer.Ordner(liste, gta, (f, t) => { }, CancellationToken.None, true).Result;
            Soll(!veraendert.Gesperrt && veraendert.Verboten == 0 && veraendert.Funde.Any(f => f.Grund == Regeln.GrundVeraendert), "Veränderte Datei der Liste wird vermerkt, der Start bleibt erlaubt");
            // Harmlose Datei mit Cheat-Wort im Namen (kein Modul, nicht in
            // der Liste): der Start bleibt erlaubt, kein Verbot (#51, #52).
            File.WriteAllText(Path.Combine(gta, "aimbot_video.txt"), "x");
            File.WriteAllText(Path.Combine(gta, "wallhack.png"), "x");
            PruefErgebnis harmlos = Pruefer.Ordner(liste, gta, (f, t) => { }, CancellationToken.None, true).Result;
            Soll(!harmlos.Gesperrt && harmlos.Verboten == 0, "Cheat-Wort im Namen einer harmlosen Datei (Text, Bild) sperrt nicht");
            File.Delete(Path.Combine(gta, "aimbot_video.txt"));
            File.Delete(Path.Combine(gta, "wallhack.png"));

            // Ohne Update-Liste gilt der feste Server, und ohne Spielstart
            // gilt die Prüfung als veraltet und wird neu geladen (#60, #24)
            Soll(new Liste().ServerHost == Liste.NotHost && new Liste().ServerPort == Liste.NotPort,
                 "Ohne Update-Liste gilt die feste Serveradresse");
            // The list file is still altered from the step above, yet without a game start nothing
            // counts as banned.
            PruefErgebnis kalt = Pruefer.Ordner(liste, gta, (f, t) => { }, CancellationToken.None, false).Result;
            Soll(kalt.Verboten == 0, "Ohne Spielstart gilt sie als veraltet (wird neu geladen)");
            Dateien.CacheLeeren();
            SyncStand offen = Dateien.Pruefen(liste, gta);
            Dateien.Laden(liste, gta, offen, (f, t) => { }, CancellationToken.None).Wait();
            // After CacheLeeren, Pruefen must find exactly that one altered file, and Laden must
            // restore it.
            Soll(offen.Fehlend == 1 && Dateien.Pruefen(liste, gta).Fehlend == 0, "Sie wird beim nächsten Verbinden neu geladen");
            // Einstellung namen=melden als eigenes Urteil
            Regeln namenRegel = Regeln.Aus(liste);
            // With NamenMelden set, a standard name whose hash is unknown moves from Erlaubt to
            // Unbekannt; a fresh Regeln.Aus shows the default.
            namenRegel.NamenMelden = true;
            Soll(namenRegel.Bewerte("samp.dll", new string('a', 64)).Urteil == Urteil.Unbekannt
                 && Regeln.Aus(liste).Bewerte("samp.dll", new string('a', 64)).Urteil == Urteil.Erlaubt,
                 "Einstellung namen=melden: Standardname ohne Prüfsumme wird vermerkt");
            // Ohne gta_sa.exe gesperrt (#49)
            File.Delete(Path.Combine(gta, "gta_sa.exe"));
            PruefErgebnis ohneExe = Pruefer.Ordner(liste, gta, (f, t) => { }, CancellationToken.None, true).Result;
            // ExeDa reports the missing executable, and its absence alone blocks the start.
            Soll(ohneExe.Gesperrt && !ohneExe.ExeDa, "Ohne gta_sa.exe gesperrt");

            // Starten mit DLL: ping.exe aus Windows lädt dbghelp.dll, der
            // Wächter liest seine Module
            string systemOrdner = Environment.SystemDirectory;
            string dll = Path.Combine(systemOrdner, "dbghelp.dll");
            Process prozess = null;
            try
            {
                // ping with 30 echoes keeps the process alive long enough; dbghelp.dll comes from
                // the system folder.
                prozess = Start.MitDll(Path.Combine(systemOrdner, "ping.exe"), "-n 30 127.0.0.1", systemOrdner, dll);
                Thread.Sleep(1500);
                // Refresh drops cached process data, so Modules is read anew after the DLL had
                // time to load.
                prozess.Refresh();
                List<string> module = prozess.Modules.Cast<ProcessModule>()
                    .Select(m => Path.GetFileName(m.FileName).ToLowerInvariant()).ToList();
                Soll(!prozess.HasExited && module.Contains("dbghelp.dll"), "Start mit geladener DLL (" + module.Count + " Module)");
                Waechter waechter = new Waechter(prozess, liste, gta);
                int funde = 0;
                waechter.Gefunden += f => funde++;
                CancellationTokenSource abbruch = new CancellationTokenSource();
                waechter.Lauf(abbruch.Token);
                // The watcher runs about six and a half seconds before being cancelled; it must
                // see more than three modules and report nothing.
                Thread.Sleep(6500);
                abbruch.Cancel();
                Soll(waechter.Module > 3 && funde == 0, "Wächter liest die Module des laufenden Programms (" + waechter.Module + ")");
            }
            catch (Exception e)
            {
                Soll(false, "Start mit DLL: " + e.Message);
            }
            finally
            {
                // The ping process is killed in every case, so it does not outlive the test.
                try { if (prozess != null && !prozess.HasExited) prozess.Kill(); } catch { }
            }
            bool fehlt = false;
            // MitDll must throw for a missing DLL; if it returns a process instead, Kill ends it
            // and the check fails.
            try { Start.MitDll(Path.Combine(systemOrdner, "ping.exe"), "-n 30 127.0.0.1", systemOrdner, Path.Combine(gta, "gibt_es_nicht.dll")).Kill(); }
            catch { fehlt = true; }
            Thread.Sleep(300);
            Soll(fehlt, "Fehlende DLL: Start wird abgebrochen");

            // Update-Datei laden und prüfen
            string update = SelbstUpdate.Laden(liste, anteil => { }, CancellationToken.None).Result;
            // The downloaded update must match NeueSha from the signed list.
            Soll(File.Exists(update) && Hash.Sha256Datei(update) == liste.NeueSha, "Update-Datei geladen, Prüfsumme stimmt");
            File.Delete(update);

            // Selbst-Ersetzen: kopiert sich in einen Pfad mit Sonderzeichen,
            // prüfsummenecht, ohne Shell (#9, #22). Umlaut im Pfad.
            string sonderOrdner = Path.Combine(ordner, "a&b (1) 100% ü");
            Directory.CreateDirectory(sonderOrdner);
            string kopie = Path.Combine(sonderOrdner, "Kopie.exe");
            if (File.Exists(kopie)) File.Delete(kopie);
            ProcessStartInfo start = new ProcessStartInfo(Pfade.Exe, "--ersetze \"" + kopie + "\" 0 --nicht-starten")
                { UseShellExecute = false };
            using (Process p = Process.Start(start))
                Soll(p.WaitForExit(30000) && p.ExitCode == 0 && File.Exists(kopie) && Hash.Sha256Datei(kopie) == Hash.Sha256Datei(Pfade.Exe),
                    "Selbst-Ersetzen ohne Shell, Pfad mit & ( ) % und Umlaut");
            // Falsche Prüfsumme: wird nicht gestartet
            bool abgelehnt = false;
            // Only InvalidDataException counts as rejection; any other exception escapes and ends
            // Tests.
            try { SelbstUpdate.Einspielen(kopie, new string('0', 64), ""); } catch (InvalidDataException) { abgelehnt = true; }
            Soll(abgelehnt, "Veränderte Update-Datei wird nicht gestartet");
            // Gesperrte Datei (wie im Live-Betrieb): sie wird beim Prüfen
            // geöffnet, das Starten muss trotzdem klappen (#37)
            string gesperrtDatei = Path.Combine(ordner, "helfer.exe");
            // A copy of the launcher serves as the update; Einspielen opens the file to check its
            // hash and must still be able to start it.
            File.Copy(Pfade.Exe, gesperrtDatei, true);
            bool klappt = true;
            try { SelbstUpdate.Einspielen(gesperrtDatei, Hash.Sha256Datei(gesperrtDatei), " --nicht-starten"); }
            catch (Exception e) { klappt = false; zeilen.Add(e.ToString()); }
            Soll(klappt, "Update-Datei wird gesperrt geprüft und gestartet");
        }
    }
}
