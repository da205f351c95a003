/*
 * Finds the game folder and reads the player name for the launcher. Finden first asks the SA-MP
 * key under the current user for the full path of gta_sa.exe. If that fails, it tries a fixed list
 * of install folders, each checked with OrdnerOk. RegistryName reads the stored player name from
 * the same key and passes it on only if NameOk accepts it. Laeuft reports whether a gta_sa process
 * is running. Every method swallows exceptions and answers false or an empty string instead.
 * SyncStand carries the interim result of a file check.
 */
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace Lanvevex.Launcher
{
    // Spielordner finden: Registry von SA-MP, sonst übliche Installationswege
    internal static class Gta
    {
        public static bool OrdnerOk(string ordner)
        {
            // Null, blank input, or a folder string that makes Path.Combine throw all give false
            // rather than an exception.
            try { return !string.IsNullOrWhiteSpace(ordner) && File.Exists(Path.Combine(ordner, "gta_sa.exe")); }
            catch { return false; }
        }

        public static string Finden()
        {
            try
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey("Software\\SAMP"))
                {
                    string exe = k == null ? null : k.GetValue("gta_sa_exe") as string;
                    // The value holds the exe path, not the folder, so the folder is derived from
                    // it; a value whose file no longer exists falls through to the fixed list.
                    if (!string.IsNullOrEmpty(exe) && File.Exists(exe))
                        return Path.GetDirectoryName(exe);
                }
            }
            catch { }

            string[] wege = {
                @"C:\Program Files (x86)\Rockstar Games\GTA San Andreas",
                @"C:\Program Files\Rockstar Games\GTA San Andreas",
                @"C:\Spiele\Grand Theft Auto San Andreas",
                @"C:\Games\GTA San Andreas",
            };
            foreach (string w in wege)
                if (OrdnerOk(w)) return w;
            // Nothing found is signalled by an empty string, not null.
            return "";
        }

        public static string RegistryName()
        {
            try
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey("Software\\SAMP"))
                {
                    string name = k == null ? null : k.GetValue("PlayerName") as string;
                    return name != null && NameOk(name) ? name : "";
                }
            }
            catch { return ""; }
        }

        // SA-MP-Regeln: 3-20 Zeichen, Buchstaben, Ziffer, _ [ ] ( ) . $ @ =
        // (bewusst ohne Leerzeichen: aus der Kommandozeile untrennbar)
        public static bool NameOk(string name)
        {
            // \A and \z anchor the whole string, and \z, unlike $, does not match before a final
            // newline, so a name ending in a line break is rejected.
            return name != null && Regex.IsMatch(name, "\\A[A-Za-z0-9_\\[\\]\\(\\)\\.\\$@=]{3,20}\\z");
        }

        public static bool Laeuft()
        {
            // GetProcessesByName expects the name without the .exe extension.
            try { return Process.GetProcessesByName("gta_sa").Length > 0; }
            catch { return false; }
        }
    }

    // Zwischenstand der Prüfung
    internal class SyncStand
    {
        /// <summary>
        /// Fehlend is the number of list entries Dateien.Pruefen found missing or altered; the self
        /// test expects it to equal the list's file count on an empty folder and zero after
        /// Dateien.Laden.
        /// </summary>
        public int Fehlend;
        public long Bytes;
        public System.Collections.Generic.List<DateiEintrag> Offen = new System.Collections.Generic.List<DateiEintrag>();
    }
}
