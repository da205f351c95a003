using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Lanvevex.Launcher
{
    // Hält den Spielordner mit der Update-Liste im Gleichschritt.
    internal static class Dateien
    {
        // Fenster prüft von mehreren Stellen zugleich; der Cache wird nur unter dieser Sperre
        // gelesen und geschrieben.
        private static readonly object Sperre = new object();

        // Offen ist jeder Eintrag, dessen Datei fehlt oder eine andere Prüfsumme hat.
        public static SyncStand Pruefen(Liste liste, string gta)
        {
            SyncStand stand = new SyncStand();
            Dictionary<string, object> cache = CacheLesen();
            bool neu = false;
            foreach (DateiEintrag d in liste.Dateien)
            {
                string ziel = Liste.Ziel(gta, d.Pfad);
                string sha = "";
                if (File.Exists(ziel))
                {
                    // Große Spieldateien zu hashen dauert: die Prüfsumme gilt weiter, solange
                    // Länge und Schreibzeit gleich sind.
                    FileInfo info = new FileInfo(ziel);
                    Dictionary<string, object> alt = J.Obj(cache, ziel);
                    if (J.Zahl(alt, "laenge", -1) == info.Length && J.Zahl(alt, "zeit", -1) == info.LastWriteTimeUtc.Ticks)
                        sha = J.Str(alt, "sha");
                    else
                    {
                        sha = Hash.Sha256Datei(ziel);
                        cache[ziel] = new Dictionary<string, object> { { "laenge", info.Length }, { "zeit", info.LastWriteTimeUtc.Ticks }, { "sha", sha } };
                        neu = true;
                    }
                }
                if (sha != d.Sha)
                {
                    stand.Fehlend++;
                    stand.Bytes += d.Groesse;
                    stand.Offen.Add(d);
                }
            }
            if (neu) CacheSchreiben(cache);
            return stand;
        }

        // Lädt die offenen Dateien. Abbruch und fehlendes Schreibrecht beenden das Laden, jeder
        // andere Fehler nur die eine Datei: die nächste Prüfung findet sie wieder.
        public static async Task Laden(Liste liste, string gta, SyncStand stand, Action<double, string> fortschritt, CancellationToken abbruch)
        {
            double gesamt = Math.Max(1, stand.Bytes);
            long geladen = 0;
            foreach (DateiEintrag d in stand.Offen)
            {
                abbruch.ThrowIfCancellationRequested();
                string name = Path.GetFileName(d.Pfad);
                string url = liste.Basis + string.Join("/", d.Pfad.Split('\\').Select(Uri.EscapeDataString));
                try
                {
                    await Netz.Lade(url, Liste.Ziel(gta, d.Pfad), d.Sha, d.Groesse,
                        n => { geladen += n; fortschritt(geladen / gesamt, name); }, abbruch, 0, d.Teile).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (abbruch.IsCancellationRequested) { throw; }
                catch (UnauthorizedAccessException) { throw; }
                catch (Exception e) { Log.Zeile("Datei nicht geladen: " + d.Pfad + " (" + e.Message + ")"); }
            }
        }

        // Die nächste Prüfung hasht jede Datei neu.
        public static void CacheLeeren()
        {
            lock (Sperre)
                if (File.Exists(Pfade.HashCache)) File.Delete(Pfade.HashCache);
        }

        private static Dictionary<string, object> CacheLesen()
        {
            lock (Sperre)
            {
                try
                {
                    if (File.Exists(Pfade.HashCache)) return J.Lies(File.ReadAllText(Pfade.HashCache, Encoding.UTF8));
                }
                catch (Exception e) { Log.Zeile("Prüfsummen-Cache nicht lesbar: " + e.Message); }
                return new Dictionary<string, object>();
            }
        }

        private static void CacheSchreiben(Dictionary<string, object> cache)
        {
            lock (Sperre)
            {
                try
                {
                    Directory.CreateDirectory(Pfade.Daten);
                    File.WriteAllText(Pfade.HashCache, J.Schreib(cache), Encoding.UTF8);
                }
                catch (Exception e) { Log.Zeile("Prüfsummen-Cache nicht speicherbar: " + e.Message); }
            }
        }
    }
}
