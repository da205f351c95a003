/*
 * Holds the launcher's file locations, a log that is capped in size, small helpers over the
 * framework's JavaScriptSerializer, and the user settings saved between runs. Pfade builds every
 * data file path from the per-user application-data folder, and both Log and Einstellungen create
 * that folder before they write. Einstellungen.Laden reads einstellungen.json through J.Lies and
 * the typed getters, falling back to the field defaults for missing or wrong-typed keys. Speichern
 * writes the same six keys back. Read and write failures are logged instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Lanvevex.Launcher
{
    // Wo der Launcher lebt und was er merkt.

    static class Pfade
    {
        public const string QuelleStandard = "https://launcher.example/launcher/launcher.json";
        /// <summary>
        /// Per-user folder under ApplicationData; every settings, cache and log path below is
        /// combined from it.
        /// </summary>
        public static readonly string Daten = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LANVEVEX-Launcher");
        public static readonly string Exe = Assembly.GetExecutingAssembly().Location;
        public static readonly string ExeOrdner = Path.GetDirectoryName(Exe);

        /// <summary>
        /// These are computed on each access, so they always follow Daten.
        /// </summary>
        public static string Einstellungen => Path.Combine(Daten, "einstellungen.json");
        public static string ListeCache => Path.Combine(Daten, "launcher.json");
        public static string SigCache => Path.Combine(Daten, "launcher.json.sig");
        public static string HashCache => Path.Combine(Daten, "dateien.cache.json");
        public static string Zaehler => Path.Combine(Daten, "liste.zaehler.txt");
        public static string Protokoll => Path.Combine(Daten, "launcher.log");

        public static string Version
        {
            get
            {
                var v = Assembly.GetExecutingAssembly().GetName().Version;
                return v.Major + "." + v.Minor + "." + v.Build;
            }
        }
    }

    // Kleines Protokoll; nie fatal, nie zu gross.

    static class Log
    {
        static readonly object Sperre = new object();

        public static void Zeile(string text)
        {
            // Every failure is swallowed, including an unwritable folder, so logging can never
            // break the caller.
            try
            {
                // The lock serialises the size check, delete and append across threads, such as
                // the parallel hashing workers in Pruefer.
                lock (Sperre)
                {
                    Directory.CreateDirectory(Pfade.Daten);
                    var i = new FileInfo(Pfade.Protokoll);
                    // Once the file passes about 2 MB it is deleted and restarted with this line,
                    // not trimmed.
                    if (i.Exists && i.Length > 2_000_000) File.Delete(Pfade.Protokoll);
                    File.AppendAllText(Pfade.Protokoll, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine, System.Text.Encoding.UTF8);
                }
            }
            catch { }
        }
    }

    // Helfer fuer das JSON, das .NET ohne Zusatzpaket mitbringt.

    static class J
    {
        public static Dictionary<string, object> Lies(string text)
        {
            var s = new System.Web.Script.Serialization.JavaScriptSerializer();
            // Raises the serializer's length limit to 64 MiB (64 × 1024 × 1024 characters) so
            // large lists can be parsed.
            s.MaxJsonLength = 64 * 1024 * 1024;
            // A top-level array or scalar is not a dictionary and yields an empty one instead;
            // malformed text still throws to the caller.
            return s.DeserializeObject(text) as Dictionary<string, object> ?? new Dictionary<string, object>();
        }

        public static string Schreib(object o)
        {
            return new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = 64 * 1024 * 1024 }.Serialize(o);
        }

        /// <summary>
        /// Each getter returns the default when the dictionary is null, the key is missing or the
        /// value has the wrong type, so callers need no null checks.
        /// </summary>
        public static Dictionary<string, object> Obj(Dictionary<string, object> d, string k) =>
            d != null && d.TryGetValue(k, out var v) && v is Dictionary<string, object> x ? x : new Dictionary<string, object>();
        public static string Str(Dictionary<string, object> d, string k, string std = "") =>
            d != null && d.TryGetValue(k, out var v) && v != null ? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) : std;
        public static long Zahl(Dictionary<string, object> d, string k, long std = 0) =>
            d != null && d.TryGetValue(k, out var v) && v != null && long.TryParse(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture), out var z) ? z : std;
        public static bool Ja(Dictionary<string, object> d, string k, bool std = false) =>
            d != null && d.TryGetValue(k, out var v) && v is bool b ? b : std;

        public static List<object> Liste(Dictionary<string, object> d, string k)
        {
            // Strings are excluded explicitly because a string is itself enumerable and would
            // otherwise become a list of characters.
            if (d == null || !d.TryGetValue(k, out var v) || v == null || v is string) return new List<object>();
            return (v as System.Collections.IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
        }

        public static List<string> Texte(Dictionary<string, object> d, string k) =>
            Liste(d, k).Where(x => x != null).Select(x => x.ToString()).ToList();
    }

    // Was der Launcher sich merkt.
    class Einstellungen
    {
        /// <summary>
        /// The field initialisers are the values Laden keeps when the file or a key is missing;
        /// AutoUpdate and Dunkel start as true.
        /// </summary>
        public string Name = "";
        public string GtaOrdner = "";
        public bool Autoconnect;
        public bool Autostart;
        public bool AutoUpdate = true;
        public bool Dunkel = true;

        public static Einstellungen Laden()
        {
            var e = new Einstellungen();
            try
            {
                if (File.Exists(Pfade.Einstellungen))
                {
                    var d = J.Lies(File.ReadAllText(Pfade.Einstellungen, System.Text.Encoding.UTF8));
                    e.Name = J.Str(d, "name");
                    e.GtaOrdner = J.Str(d, "gta");
                    e.Autoconnect = J.Ja(d, "autoconnect");
                    e.Autostart = J.Ja(d, "autostart");
                    // The explicit true defaults match the field initialisers, so a file without
                    // these keys keeps both options on.
                    e.AutoUpdate = J.Ja(d, "autoupdate", true);
                    e.Dunkel = J.Ja(d, "dunkel", true);
                }
            }
            catch (Exception ex) { Log.Zeile("Einstellungen nicht lesbar: " + ex.Message); }
            // Even after a read or parse failure a usable object is returned, so startup never
            // depends on the file.
            return e;
        }

        public void Speichern()
        {
            try
            {
                Directory.CreateDirectory(Pfade.Daten);
                var d = new Dictionary<string, object>
                {
                    { "name", Name }, { "gta", GtaOrdner }, { "autoconnect", Autoconnect },
                    { "autostart", Autostart }, { "autoupdate", AutoUpdate }, { "dunkel", Dunkel }
                };
                // Overwrites the whole file; the keys match those read in Laden, so a save and
                // load round trip keeps every setting.
                File.WriteAllText(Pfade.Einstellungen, J.Schreib(d), System.Text.Encoding.UTF8);
            }
            catch (Exception e) { Log.Zeile("Einstellungen nicht speicherbar: " + e.Message); }
        }
    }
}
