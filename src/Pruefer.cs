/*
 * Scans a GTA folder for loadable module files, hashes them in parallel and rates each against
 * Regeln, then checks running processes, producing a PruefErgebnis that decides whether starting
 * is blocked. Kandidaten walks the folder tree iteratively and records unreadable, linked or
 * too-deep folders as unknown findings instead of failing. Ordner merges those hints with per-file
 * verdicts and counts, sorts the findings and sets the block reason. Waechter repeats a lighter
 * check every five seconds on the running game's loaded modules, reports each new path once and
 * can kill the game on a forbidden one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Lanvevex.Launcher
{
    // Die Ergebnisse einer Pruefung.

    class PruefErgebnis
    {
        public bool ExeDa;
        public bool ExeBekannt;
        /// <summary>
        /// Module counts hashed files, Unbekannt and Verboten count findings of that verdict,
        /// Prozesse counts forbidden running programs.
        /// </summary>
        public int Module, Unbekannt, Verboten, Prozesse;
        public bool Gesperrt;
        public bool Streng;
        /// <summary>
        /// Stays at MinValue until Ordner stores the time its scan finished.
        /// </summary>
        public DateTime Zeit = DateTime.MinValue;
        public string ExeName = "";
        public List<Fund> Funde = new List<Fund>();
        public string Sperrgrund = "";
    }

    static class Pruefer
    {
        /// <summary>
        /// Extensions treated as loadable here; this set differs from Regeln.Ladbar, which also has
        /// .ini but not .cm or .fxt.
        /// </summary>
        static readonly string[] Endungen = {".asi", ".dll", ".exe", ".cs", ".cleo", ".sf", ".lua", ".luac", ".flt", ".cm", ".fxt"};

        /// <summary>
        /// Maximum subfolder depth; folders below it are reported instead of entered.
        /// </summary>
        const int Tiefe = 16;

        static List<string> Kandidaten(string gta, List<Fund> hinweise)
        {
            var ergebnis = new List<string>();
            // Root length plus one separator, so Substring yields paths relative to gta: root
            // C:\Games\GTA gives 13, and C:\Games\GTA\cleo becomes cleo.
            int basisLaenge = gta.TrimEnd('\\').Length + 1;
            // An explicit stack with a depth per folder replaces recursion, so the walk is
            // depth-first.
            var stapel = new Stack<KeyValuePair<string, int>>();
            stapel.Push(new KeyValuePair<string, int>(gta, 0));
            while (stapel.Count > 0)
            {
                var eintrag = stapel.Pop();
                var ordner = eintrag.Key;
                // The root itself has no relative name and is reported as empty.
                string relOrdner = ordner.Length > basisLaenge ? ordner.Substring(basisLaenge) : "";
                // If a folder's files cannot be listed, one hint is recorded and its subfolders
                // are skipped as well.
                try
                {
                    foreach (var datei in Directory.EnumerateFiles(ordner))
                        if (IstModul(datei)) ergebnis.Add(datei);
                }
                catch { hinweise.Add(new Fund { Pfad = relOrdner, Sha = "", Urteil = Urteil.Unbekannt, Grund = "Ordner nicht lesbar" }); continue; }

                try
                {
                    foreach (var un in Directory.EnumerateDirectories(ordner))
                    {
                        string relUn = un.Substring(basisLaenge);
                        bool verknuepft;
                        // Reparse points such as junctions and symbolic links are not followed,
                        // which also prevents loops through linked folders.
                        try { verknuepft = (File.GetAttributes(un) & FileAttributes.ReparsePoint) != 0; }
                        catch { hinweise.Add(new Fund { Pfad = relUn, Sha = "", Urteil = Urteil.Unbekannt, Grund = "Ordner nicht lesbar" }); continue; }
                        if (verknuepft) { hinweise.Add(new Fund { Pfad = relUn, Sha = "", Urteil = Urteil.Unbekannt, Grund = "Verkn\u00fcpfter Ordner, wird nicht gepr\u00fcft" }); continue; }
                        // Depth counts from 0 at the root, so a folder at depth 16 still has its
                        // files scanned, but its subfolders are only reported.
                        if (eintrag.Value >= Tiefe) { hinweise.Add(new Fund { Pfad = relUn, Sha = "", Urteil = Urteil.Unbekannt, Grund = "Ordner zu tief verschachtelt" }); continue; }
                        stapel.Push(new KeyValuePair<string, int>(un, eintrag.Value + 1));
                    }
                }
                catch { hinweise.Add(new Fund { Pfad = relOrdner, Sha = "", Urteil = Urteil.Unbekannt, Grund = "Ordner nicht lesbar" }); }
            }
            return ergebnis;
        }

        static bool IstModul(string pfad)
        {
            var endung = Path.GetExtension(pfad).ToLowerInvariant();
            return Endungen.Contains(endung);
        }

        // Prüft alle Dateien, die GTA laden kann.

        public static Task<PruefErgebnis> Ordner(Liste liste, string gta, Action<double, string> fortschritt, CancellationToken abbruch, bool streng = true)
        {
            // The whole scan runs on a pool thread; a token cancelled before it starts cancels the
            // task.
            return Task.Run(() =>
            {
                var e = new PruefErgebnis { Streng = streng };
                // The strictness flag is copied into the rules because Bewerte uses it to decide
                // how a listed file with a changed hash is rated.
                var regeln = Regeln.Aus(liste);
                regeln.Streng = streng;
                string exe = Path.Combine(gta, "gta_sa.exe");
                e.ExeDa = File.Exists(exe);

                var hinweise = new List<Fund>();
                // Without gta_sa.exe nothing is scanned, and the result is blocked for that reason
                // further down.
                var dateien = e.ExeDa ? Kandidaten(gta, hinweise) : new List<string>();
                // Each folder hint counts as one unknown finding.
                foreach (var h in hinweise) { e.Funde.Add(h); e.Unbekannt++; }
                // Total bytes for the progress fraction; Max with 1 avoids dividing by zero when
                // no file is found or all sizes fail.
                long gesamt = Math.Max(1, dateien.Sum(d => { try { return new FileInfo(d).Length; } catch { return 0L; } }));
                long fertig = 0;

                // Indexed by file so the parallel workers write without locking; a null slot marks
                // a file that could not be hashed.
                var summen = new string[dateien.Count];
                // At most four files are hashed at once; cancellation makes Parallel.For throw
                // OperationCanceledException out of the task.
                Parallel.For(0, dateien.Count, new ParallelOptions { MaxDegreeOfParallelism = 4, CancellationToken = abbruch }, i =>
                {
                    try
                    {
                        summen[i] = Hash.Sha256Datei(dateien[i]);
                        long l = new FileInfo(dateien[i]).Length;
                        // Interlocked.Add returns the new running total, so the fraction stays
                        // consistent across threads: 30 MB done of 120 MB reports 0.25. The
                        // callback runs on worker threads.
                        fortschritt(Interlocked.Add(ref fertig, l) / (double)gesamt, Path.GetFileName(dateien[i]));
                    }
                    catch (Exception ex) { Log.Zeile("AntiCheat: nicht lesbar " + dateien[i] + " (" + ex.GetType().Name + ")"); }
                });

                for (int i = 0; i < dateien.Count; i++)
                {
                    string rel = dateien[i].Substring(gta.TrimEnd('\\').Length + 1);
                    string sha = summen[i];
                    // An unhashable file is still rated by name with an empty hash, so a forbidden
                    // name blocks even when the file is unreadable.
                    if (sha == null)
                    {
                        var f = regeln.Bewerte(rel, "");
                        if (f.Urteil == Urteil.Verboten) e.Verboten++; else e.Unbekannt++;
                        e.Funde.Add(f);
                        continue;
                    }
                    e.Module++;
                    // The root gta_sa.exe is checked against the known executable hashes instead
                    // of through Bewerte; an empty table accepts any exe.
                    if (String.Equals(rel, "gta_sa.exe", StringComparison.OrdinalIgnoreCase))
                    {
                        e.ExeBekannt = regeln.Exe.Count == 0 || regeln.Exe.TryGetValue(sha, out _);
                        e.ExeName = regeln.Exe.TryGetValue(sha, out var n) ? n : "";
                        if (!e.ExeBekannt) e.Funde.Add(new Fund { Pfad = rel, Sha = sha, Urteil = Urteil.Unbekannt, Grund = "unbekannte gta_sa.exe" });
                        if (!e.ExeBekannt) e.Unbekannt++;
                        continue;
                    }
                    var f2 = regeln.Bewerte(rel, sha);
                    // Allowed files add no finding and only raise the module count.
                    if (f2.Urteil == Urteil.Verboten) { e.Verboten++; e.Funde.Add(f2); }
                    else if (f2.Urteil == Urteil.Unbekannt) { e.Unbekannt++; e.Funde.Add(f2); }
                }

                foreach (var name in VerbotenLaufend(regeln))
                {
                    e.Prozesse++;
                    e.Funde.Add(new Fund { Pfad = name, Sha = "", Urteil = Urteil.Verboten, Grund = "l\u00e4uft gerade" });
                }

                // Findings are sorted by verdict value in descending order, then by path.
                e.Funde = e.Funde.OrderByDescending(x => x.Urteil).ThenBy(x => x.Pfad).ToList();
                // Block reasons are checked in priority order; unknown modules block only when the
                // list sets unbekannt to sperren.
                if (!e.ExeDa) { e.Gesperrt = true; e.Sperrgrund = "gta_sa.exe fehlt im gew\u00e4hlten Ordner."; }
                else if (e.Verboten > 0 || e.Prozesse > 0) { e.Gesperrt = true; e.Sperrgrund = "Verbotene Dateien oder Programme gefunden."; }
                else if (regeln.UnbekanntSperren && e.Unbekannt > 0) { e.Gesperrt = true; e.Sperrgrund = "Unbekannte Module gefunden. Erlaubt sind nur gepr\u00fcfte Dateien."; }
                e.Zeit = DateTime.Now;
                // A final progress of 1 tells the caller the scan is complete.
                fortschritt(1, "");
                Log.Zeile("AntiCheat" + (streng ? " (vor dem Start)" : "") + ": " + e.Module + " Module, " + e.Unbekannt + " unbekannt, " + e.Verboten + " verboten, " + e.Prozesse + " Programme" + (e.Gesperrt ? ", GESPERRT" : ""));
                foreach (var f in e.Funde) Log.Zeile("  " + f.Urteil + " " + f.Pfad + " " + f.Sha + " (" + f.Grund + ")");
                return e;
            }, abbruch);
        }

        public static List<string> VerbotenLaufend(Regeln regeln)
        {
            var gefunden = new List<string>();
            try
            {
                // Each process is disposed after its name is read; processes that exit or deny
                // access meanwhile are skipped.
                foreach (var p in Process.GetProcesses())
                    try
                    {
                        string name = p.ProcessName;
                        // Process names carry no extension, so patterns such as cheatengine* match
                        // the bare name, and .exe is appended only for display.
                        if (regeln.VerbotenProzesse.Any(m => Hash.Passt(name, m))) gefunden.Add(name + ".exe");
                    }
                    catch { }
                    finally { p.Dispose(); }
            }
            catch { }
            // Several instances of the same program are reported once.
            return gefunden.Distinct().ToList();
        }
    }

    // Die Laufzeitwache: prueft alle fuenf Sekunden die geladenen Module des Spiels und die laufenden Programme.

    class Waechter
    {
        readonly Process spiel;
        readonly Regeln regeln;
        readonly string gta;
        readonly string[] system;
        /// <summary>
        /// Every module path already handled, plus "prozess:" keys for reported programs, so each
        /// is reported at most once per game run.
        /// </summary>
        readonly HashSet<string> gesehen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public event Action<Fund> Gefunden;
        public event Action Beendet;
        /// <summary>
        /// Counts distinct entries seen so far, which includes system modules and the prozess:
        /// keys.
        /// </summary>
        public int Module => gesehen.Count;

        public Waechter(Process spiel, Liste liste, string gta)
        {
            this.spiel = spiel;
            // The trailing backslash keeps the prefix test from matching sibling folders whose
            // names merely start the same way.
            this.gta = gta.TrimEnd('\\') + "\\";
            regeln = Regeln.Aus(liste);
            // Module aus den Windows-Systemordnern werden nicht geprueft.
            var win = Environment.GetFolderPath(Environment.SpecialFolder.Windows).TrimEnd('\\') + "\\";
            system = new[] { win + "System32\\", win + "SysWOW64\\", win + "WinSxS\\", win + "AppPatch\\" };
        }

        public async Task Lauf(CancellationToken abbruch)
        {
            try
            {
                while (!abbruch.IsCancellationRequested)
                {
                    // Waits first, so the first round runs five seconds after start; cancellation
                    // leaves the loop through OperationCanceledException.
                    await Task.Delay(5000, abbruch).ConfigureAwait(false);
                    // Refresh drops cached process information so this round sees the current
                    // state.
                    spiel.Refresh();
                    if (spiel.HasExited) break;
                    Runde();
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception e) { Log.Zeile("W\u00e4chter: " + e.Message); }
            // Raised on every exit path: game exit, cancellation or an error.
            Beendet?.Invoke();
        }

        void Runde()
        {
            List<string> pfade;
            // Reading the module list can fail, for example when the game exits between checks;
            // the round is then skipped.
            try { pfade = spiel.Modules.Cast<ProcessModule>().Select(m => m.FileName).ToList(); }
            catch { return; }
            foreach (var pfad in pfade)
            {
                // The path is marked before any other check, so system and allowed modules are
                // never hashed again either.
                if (!gesehen.Add(pfad)) continue;
                if (system.Any(s => pfad.StartsWith(s, StringComparison.OrdinalIgnoreCase))) continue;
                string sha;
                // An unreadable module gets an empty hash, which Bewerte reports as unreadable
                // unless its name is forbidden.
                try { sha = Hash.Sha256Datei(pfad); } catch { sha = ""; }
                bool hausintern = pfad.StartsWith(gta, StringComparison.OrdinalIgnoreCase);
                // Modules inside the GTA folder are rated by relative path so listed paths can
                // match; others keep their full path.
                var f = regeln.Bewerte(hausintern ? pfad.Substring(gta.Length) : pfad, sha);
                if (f.Urteil == Urteil.Erlaubt) continue;
                // Unknown modules outside the GTA folder get a clearer reason.
                if (f.Urteil == Urteil.Unbekannt && !hausintern) f.Grund = "Modul von au\u00dferhalb des GTA-Ordners";
                Melde(f);
            }

            foreach (var name in Pruefer.VerbotenLaufend(regeln))
                if (gesehen.Add("prozess:" + name))
                    Melde(new Fund { Pfad = name, Sha = "", Urteil = Urteil.Verboten, Grund = "l\u00e4uft gerade" });
        }

        void Melde(Fund f)
        {
            Log.Zeile("Laufzeit " + f.Urteil + ": " + f.Pfad + " " + f.Sha + " (" + f.Grund + ")");
            Gefunden?.Invoke(f);
            // The game is killed only for forbidden findings and only when the list sets laufzeit
            // to beenden; kill failures are ignored.
            if (f.Urteil == Urteil.Verboten && regeln.LaufzeitBeenden)
            {
                try { spiel.Kill(); Log.Zeile("Spiel beendet: verbotenes Modul."); }
                catch { }
            }
        }
    }
}
