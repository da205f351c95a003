/*
 * Defines a finding and the rule set that rates a file by its relative path and SHA-256.
 * Regeln.Aus builds the rules from the list's anti-cheat section and file entries, using built-in
 * name patterns when a pattern list is missing or empty. Bewerte checks in a fixed order:
 * forbidden hash, forbidden name for loadable files, listed path, allowed hash, then allowed
 * standard name. The first match decides.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lanvevex.Launcher
{
    // Das Urteil ueber eine gefundene Datei und die Pruefregel dazu.

    class Fund
    {
        public string Pfad;
        public string Sha;      // leer, wenn nicht lesbar
        public string Grund;
        public Urteil Urteil;
    }

    // Was erlaubt ist, was verboten, und wie das beurteilt wird.

    class Regeln
    {
        public const string GrundVeraendert = "ver\u00e4ndert (Pr\u00fcfsumme weicht ab)";

        /// <summary>
        /// Set by Pruefer for each scan; decides whether a listed file with a different hash stays
        /// unknown or is tolerated.
        /// </summary>
        public bool Streng = true;
        public bool UnbekanntSperren;
        public bool LaufzeitBeenden;
        public bool NamenMelden;

        /// <summary>
        /// Keys are lowercased in Aus to match the lowercase hex that Hash produces.
        /// </summary>
        public Dictionary<string, string> Exe = new Dictionary<string, string>();            // sha -> name
        public Dictionary<string, string> Verboten = new Dictionary<string, string>();       // sha -> name
        public Dictionary<string, string> ListePfade = new Dictionary<string, string>();     // pfad -> sha
        /// <summary>
        /// Allowed hashes: the list's erlaubt entries in lowercase, plus every listed file's hash
        /// as given.
        /// </summary>
        public HashSet<string> Erlaubt = new HashSet<string>();
        public List<string> ErlaubtNamen = new List<string>();
        public List<string> VerbotenNamen = new List<string>();
        public List<string> VerbotenProzesse = new List<string>();

        /// <summary>
        /// Only these extensions can be forbidden by name; a suspicious-looking .txt is not.
        /// </summary>
        static readonly string[] Ladbar = {".exe", ".dll", ".asi", ".cs", ".cleo", ".lua", ".luac", ".sf", ".flt", ".ini"};

        // Standardregeln, solange die Liste keine eigenen liefert

        static readonly string[] StdErlaubt = {"gta_sa.exe", "samp.dll", "samp.exe", "samp_debug.exe", "rcon.exe", "sampuninstall.exe", "bass.dll", "eax.dll", "ogg.dll", "vorbis.dll", "vorbisfile.dll", "vorbishooked.dll"};
        static readonly string[] StdVerboten = {"*s0beit*", "*sobeit*", "mod_sa*", "*aimbot*", "*wallhack*", "*triggerbot*", "*silentaim*", "*norecoil*"};
        static readonly string[] StdProzesse = {"cheatengine*", "artmoney*", "*s0beit*"};

        static bool IstLadbar(string name)
        {
            var endung = Path.GetExtension(name).ToLowerInvariant();
            return Ladbar.Contains(endung);
        }

        public static Regeln Aus(Liste liste)
        {
            var r = new Regeln();
            var ac = liste.Ac;
            // Each mode is a string option, and any other value keeps the milder default.
            r.UnbekanntSperren = J.Str(ac, "unbekannt", "melden") == "sperren";
            r.LaufzeitBeenden = J.Str(ac, "laufzeit", "melden") == "beenden";
            r.NamenMelden = J.Str(ac, "namen", "erlauben") == "melden";

            foreach (var kv in J.Obj(ac, "gta_exe")) r.Exe[kv.Key.ToLowerInvariant()] = Convert.ToString(kv.Value);
            foreach (var kv in J.Obj(ac, "verboten")) r.Verboten[kv.Key.ToLowerInvariant()] = Convert.ToString(kv.Value);
            foreach (var s in J.Texte(ac, "erlaubt")) r.Erlaubt.Add(s.ToLowerInvariant());
            // Listed paths are stored in lowercase with their expected hash; Bewerte looks them up
            // after turning slashes into backslashes, so only entries written with backslashes
            // match.
            foreach (var d in liste.Dateien) { r.Erlaubt.Add(d.Sha); r.ListePfade[d.Pfad.ToLowerInvariant()] = d.Sha; }

            r.ErlaubtNamen = J.Texte(ac, "erlaubt_namen");
            // An empty or missing list falls back to the built-in defaults, so the name rules can
            // never be switched off entirely.
            if (r.ErlaubtNamen.Count == 0) r.ErlaubtNamen.AddRange(StdErlaubt);
            r.VerbotenNamen = J.Texte(ac, "verboten_namen");
            if (r.VerbotenNamen.Count == 0) r.VerbotenNamen.AddRange(StdVerboten);
            r.VerbotenProzesse = J.Texte(ac, "verboten_prozesse");
            if (r.VerbotenProzesse.Count == 0) r.VerbotenProzesse.AddRange(StdProzesse);
            return r;
        }

        bool NameErlaubt(string rel)
        {
            var pfad = rel.Replace('\\', '/');
            // A plain pattern such as bass.dll only matches in the GTA root; patterns containing a
            // slash are matched against the whole relative path.
            bool imHaupt = pfad.IndexOf('/') < 0;
            return ErlaubtNamen.Any(m => m.IndexOf('/') >= 0 || m.IndexOf('\\') >= 0
                 ? Hash.Passt(pfad, m.Replace('\\', '/'))
                 : imHaupt && Hash.Passt(pfad, m));
        }

        public Fund Bewerte(string rel, string sha)
        {
            var name = Path.GetFileName(rel);
            // A null hash is treated like an unreadable file.
            sha = sha ?? "";
            var f = new Fund { Pfad = rel, Sha = sha, Urteil = Urteil.Unbekannt, Grund = sha.Length == 0 ? "nicht lesbar" : "nicht in der Liste" };

            // A forbidden hash wins over everything else, including a listed path.
            if (sha.Length > 0 && Verboten.TryGetValue(sha, out var v))
            {
                f.Urteil = Urteil.Verboten;
                f.Grund = "verboten: " + v;
                return f;
            }
            // Ein verbotener Name wiegt einmal genug, auch ohne dass die Liste genau diese Datei kennt
            if (IstLadbar(name) && VerbotenNamen.Any(m => Hash.Passt(name, m)))
            {
                f.Urteil = Urteil.Verboten;
                f.Grund = "verbotener Name";
                return f;
            }
            // Without a hash nothing can be confirmed, so an unreadable file stays unknown.
            if (sha.Length == 0) return f;

            // A listed path decides on its own: cleo\x.cs with a different hash is unknown in
            // strict mode, and otherwise allowed with a reason saying it is updated on connecting.
            if (ListePfade.TryGetValue(rel.Replace('/', '\\').ToLowerInvariant(), out var soll))
            {
                if (sha == soll) { f.Urteil = Urteil.Erlaubt; f.Grund = "gepr\u00fcft"; }
                else if (Streng) f.Grund = GrundVeraendert;
                else { f.Urteil = Urteil.Erlaubt; f.Grund = "wird beim Verbinden aktualisiert"; }
                return f;
            }
            // The hash alone is enough here, wherever the file lies.
            if (Erlaubt.Contains(sha)) { f.Urteil = Urteil.Erlaubt; f.Grund = "gepr\u00fcft"; return f; }

            // A standard name without a known hash is allowed, or only reported when the list sets
            // namen to melden.
            if (NameErlaubt(rel))
            {
                if (NamenMelden) f.Grund = "Standarddatei, Pr\u00fcfsumme nicht in der Liste";
                else { f.Urteil = Urteil.Erlaubt; f.Grund = "Standarddatei"; }
            }
            // Anything else stays unknown with the reason set at the start.
            return f;
        }
    }
}
