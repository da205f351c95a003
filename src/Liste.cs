/*
 * Wraps the parsed update list and turns its sections into typed values, with fixed fallbacks
 * where the code supplies them. The loader fills Roh, Basis, Geladen, Fehler and AusCache. Every
 * property reads Roh afresh on each access, so it reflects whatever dictionary is currently
 * assigned. PfadSicher and Ziel turn relative file paths from the list into targets that must stay
 * inside the game folder. UpdateDa compares the list's launcher version with the running one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lanvevex.Launcher
{
    // Die vom Server geholte Update-Liste, typisiert.
    internal class Liste
    {
        /// <summary>
        /// Starts as an empty dictionary, so the properties return their defaults before a load.
        /// </summary>
        public Dictionary<string, object> Roh = new Dictionary<string, object>();
        public string Quelle = "https://gameserver.example/launcher/launcher.json";
        public string Basis = "";
        public bool Geladen;
        public string Fehler = "";
        public bool AusCache;

        public string Stand { get { return J.Str(Roh, "stand", "unbekannt"); } }
        public long Serial { get { return J.Zahl(Roh, "serial", 0); } }

        public string NeueVersion { get { return J.Str(J.Obj(Roh, "launcher"), "version"); } }
        public string NeueDatei { get { return J.Str(J.Obj(Roh, "launcher"), "datei"); } }
        public string NeueSha { get { return J.Str(J.Obj(Roh, "launcher"), "sha256").ToLowerInvariant(); } }
        public string NeuHinweis { get { return J.Str(J.Obj(Roh, "launcher"), "hinweis"); } }

        public string ServerName { get { return J.Str(J.Obj(Roh, "server"), "name", "LANVEVEX Roleplay"); } }
        public const string NotHost = "samp.gameserver.example";
        public const int NotPort = 40038;
        /// <summary>
        /// Without a loaded list the fixed NotHost and NotPort apply. Once loaded, the server
        /// section wins, with port 7777 when the entry is missing.
        /// </summary>
        public string ServerHost { get { return Geladen ? J.Str(J.Obj(Roh, "server"), "host") : NotHost; } }
        public int ServerPort { get { return Geladen ? (int)J.Zahl(J.Obj(Roh, "server"), "port", 7777) : NotPort; } }

        public string Neuigkeiten { get { return J.Str(Roh, "neuigkeiten"); } }
        public string Api { get { return J.Str(Roh, "api"); } }
        public string LinkForum { get { return J.Str(J.Obj(Roh, "links"), "forum", "https://forum.gameserver.example/"); } }
        public string LinkCp { get { return J.Str(J.Obj(Roh, "links"), "cp", "https://gameserver.example/cp/"); } }

        public Dictionary<string, object> Ac { get { return J.Obj(Roh, "anticheat"); } }

        public List<DateiEintrag> Dateien
        {
            get
            {
                // A new list is built on every get, and rejected entries are logged again each
                // time, so callers should keep the result.
                List<DateiEintrag> liste = new List<DateiEintrag>();
                foreach (object roh in J.Liste(Roh, "dateien"))
                {
                    Dictionary<string, object> d = roh as Dictionary<string, object>;
                    // Entries that are not objects are skipped without a log line.
                    if (d == null) continue;
                    // Forward slashes become backslashes before the check, so both separator
                    // styles are judged the same way.
                    string pfad = J.Str(d, "pfad").Replace('/', '\\');
                    if (!PfadSicher(pfad))
                    {
                        // Wird protokolliert, nicht verschluckt.
                        Log.Zeile("Unsicherer Pfad in der Liste verworfen: " + pfad);
                        continue;
                    }
                    long teile = J.Zahl(d, "teile", 0);
                    // The range fits the three-digit part suffixes that Netz.Lade builds (.001 to
                    // .999). For example, 3 is accepted and 1000 is dropped.
                    if (teile < 0 || teile > 999)
                    {
                        Log.Zeile("Ungültige Teilezahl in der Liste verworfen: " + pfad);
                        continue;
                    }
                    liste.Add(new DateiEintrag
                    {
                        Pfad = pfad,
                        Sha = J.Str(d, "sha256").ToLowerInvariant(),
                        Groesse = J.Zahl(d, "groesse", 0),
                        Teile = (int)teile,
                    });
                }
                return liste;
            }
        }

        /// <summary>
        /// Windows device names, matched in lower case against the part of each segment before its
        /// first dot.
        /// </summary>
        private static readonly string[] Reserviert = new[]
        {
            "con","prn","aux","nul","com1","com2","com3","com4","com5","com6","com7","com8","com9",
            "lpt1","lpt2","lpt3","lpt4","lpt5","lpt6","lpt7","lpt8","lpt9",
        };

        // Kein ".." – sonst schreibt der Launcher außerhalb des Spielordners.
        public static bool PfadSicher(string p)
        {
            // Empty paths and paths longer than 180 characters are rejected outright.
            if (string.IsNullOrWhiteSpace(p) || p.Length > 180) return false;
            if (p.Contains(":")) return false; // absolute Pfade und ADS
            char[] ungueltig = Path.GetInvalidFileNameChars();
            // Splitting on both separators means a leading or doubled separator yields an empty
            // segment, which is rejected. "\a" and "a\\b" both fail.
            foreach (string teil in p.Split(new[] { '\\', '/' }))
            {
                if (teil.Length == 0 || teil == "." || teil == "..") return false;
                if (teil.IndexOfAny(ungueltig) >= 0) return false;
                // Endet der Name auf Punkt oder Leerzeichen, verwirft Windows das Ende.
                if (teil.EndsWith(".") || teil.EndsWith(" ")) return false;
                // "con.txt" ist für Windows das Gerät CON – schreiben schlägt fehl
                // oder erwischt das Gerät, liest sich aber ganz normal.
                string stamm = teil.Split('.')[0].Trim().ToLowerInvariant();
                // "COM1.log" has the stem "com1" and is rejected, while "com10" passes.
                if (Reserviert.Contains(stamm)) return false;
            }
            return true;
        }

        public static string Ziel(string gta, string rel)
        {
            if (!PfadSicher(rel)) throw new InvalidDataException("Unzulässiger Pfad: " + rel);
            // The trailing separator keeps the prefix check from matching a sibling folder: a base
            // of "C:\Spiel\" does not prefix "C:\Spiel2\x".
            string basis = Path.GetFullPath(gta).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string ziel = Path.GetFullPath(Path.Combine(basis, rel));
            // A second guard after PfadSicher, applied to the fully resolved path.
            if (!ziel.StartsWith(basis, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Unzulässiger Pfad: " + rel);
            return ziel;
        }

        public static bool NeuerAls(string neu, string alt)
        {
            Version a, b;
            // Returns false if either string does not parse. Versions compare numerically, so
            // "1.2.10" is newer than "1.2.9", unlike a string comparison.
            return Version.TryParse(neu, out a) && Version.TryParse(alt, out b) && a > b;
        }

        /// <summary>
        /// Always false while no list is loaded.
        /// </summary>
        public bool UpdateDa { get { return Geladen && NeuerAls(NeueVersion, Pfade.Version); } }
    }
}
