using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace Lanvevex.Launcher
{
    // Der Launcher aktualisiert sich selbst: die neue Datei laden, prüfen, starten; sie kopiert
    // sich über die alte, sobald diese beendet ist.
    internal static class SelbstUpdate
    {
        private static string Ordner => Path.Combine(Pfade.Daten, "update");
        private const string RunSchluessel = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string RunName = "LANVEVEX Launcher";

        // Lädt den neuen Launcher, den die Liste nennt, und gibt seinen Pfad zurück.
        public static async Task<string> Laden(Liste liste, Action<double> fortschritt, CancellationToken abbruch)
        {
            Uri quelle = new Uri(new Uri(liste.Quelle), liste.NeueDatei);
            string ziel = Path.Combine(Ordner, "starten.exe");
            // Die Liste nennt keine Größe: gemessen wird an der laufenden Datei.
            double gesamt = Math.Max(1, new FileInfo(Pfade.Exe).Length);
            long geladen = 0;
            // Ohne zugesicherte Größe begrenzt hoechstens, wie viel geschrieben wird.
            await Netz.Lade(quelle.AbsoluteUri, ziel, liste.NeueSha, 0, n => { geladen += n; fortschritt(geladen / gesamt); },
                abbruch, 64L * 1024 * 1024).ConfigureAwait(false);
            return ziel;
        }

        // Die Datei bleibt bis zum Start offen, damit sie sich nach der Prüfung nicht mehr ändert.
        public static void Einspielen(string neu, string sha, string zusatz)
        {
            using (FileStream f = new FileStream(neu, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                if (!string.Equals(Hash.Sha256(f), sha, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException("Die Update-Datei ist verändert (Prüfsumme weicht ab).");
                string argumente = "--ersetze \"" + Pfade.Exe + "\" " + Process.GetCurrentProcess().Id + zusatz;
                using (Process.Start(new ProcessStartInfo(neu, argumente) { UseShellExecute = false })) { }
            }
        }

        // Läuft in der neuen Datei: wartet auf den alten Launcher und kopiert sich über ihn.
        public static int Ersetze(string ziel, int pid, bool nachher)
        {
            int ergebnis = 0;
            try
            {
                try
                {
                    if (pid != 0)
                        using (Process alt = Process.GetProcessById(pid)) alt.WaitForExit(30000);
                }
                catch (ArgumentException) { }                   // läuft schon nicht mehr
                // Die alte Datei kann noch kurz in Gebrauch sein; Windows meldet das als
                // Freigabe- oder Zugriffsfehler.
                for (int versuch = 1; ; versuch++)
                {
                    try { File.Copy(Pfade.Exe, ziel, true); break; }
                    catch (Exception e) when (versuch < 20 && (e is IOException || e is UnauthorizedAccessException)) { Thread.Sleep(250); }
                }
                Log.Zeile("Launcher ersetzt: " + ziel);
            }
            catch (Exception e)
            {
                Log.Zeile("Ersetzen fehlgeschlagen: " + e.Message);
                ergebnis = 1;
            }
            // Auch nach einem Fehler startet der Launcher, dann mit der bisherigen Version.
            if (nachher)
                try { using (Process.Start(new ProcessStartInfo(ziel) { UseShellExecute = false })) { } }
                catch (Exception e) { Log.Zeile("Neustart fehlgeschlagen: " + e.Message); }
            return ergebnis;
        }

        // Entfernt, was ein früheres Update hinterließ; was noch läuft, bleibt liegen.
        public static void Aufraeumen()
        {
            if (!Directory.Exists(Ordner)) return;
            foreach (string datei in Directory.GetFiles(Ordner))
                try { File.Delete(datei); } catch { }
            try { Directory.Delete(Ordner); } catch { }
        }

        // Beim Windows-Start leise mit --tray öffnen.
        public static void Autostart(bool an)
        {
            try
            {
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(RunSchluessel))
                {
                    if (an) k.SetValue(RunName, "\"" + Pfade.Exe + "\" --tray");
                    else k.DeleteValue(RunName, false);
                }
            }
            catch (Exception e) { Log.Zeile("Autostart: " + e.Message); }
        }
    }
}
