/*
 * Entry point that picks one mode from the command-line arguments: a self-replacement run, a
 * self-test or network probe, an image check that renders both themes, or the normal window. The
 * self-replacement run returns before the mutex is taken. A named mutex stops a second normal
 * session, but the probe and test modes may run alongside one.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Lanvevex.Launcher;

static class Programm
{
    /// <summary>Einstieg.</summary>
    [STAThread]
    static int Main(string[] args)
    {
        // Selbstersetzung: ersetzt die Datei und startet danach neu, sofern nicht --nicht-starten angegeben ist.
        int ersetze = Array.IndexOf(args, "--ersetze");
        // The flag needs two values after it: the path at index+1 and a process id at index+2, so
        // "--ersetze x.exe 1234" gives pid 1234; if parsing fails, pid stays 0.
        if (ersetze >= 0 && ersetze + 2 < args.Length)
        {
            int pid = 0;
            int.TryParse(args[ersetze + 2], out pid);
            var nachher = !args.Contains("--nicht-starten");
            var ergebnis = SelbstUpdate.Ersetze(args[ersetze + 1], pid, nachher);
            // The message appears only when the replacement returned nonzero and a restart was
            // requested.
            if (ergebnis != 0 && nachher)
                MessageBox.Show("Der Launcher ließ sich nicht aktualisieren. Er startet mit der bisherigen Version. "
                    + "Liegt er in einem schreibgeschützten Ordner, verschiebe ihn zum Beispiel auf den Desktop.",
                    "LANVEVEX Launcher");
            return ergebnis;
        }

        bool erstmalig;
        // Bildprobe, Selbsttest und Netzprobe dürfen neben einer laufenden Sitzung starten
        using var mutex = new Mutex(true, "LANVEVEX-Launcher-Einmal", out erstmalig);
        // erstmalig is false when another process already holds the mutex.
        if (!erstmalig && !args.Contains("--bild") && !args.Contains("--selbsttest") && !args.Contains("--netzprobe"))
        {
            MessageBox.Show("Der LANVEVEX Launcher läuft schon (Symbol neben der Uhr).", "LANVEVEX Launcher");
            return 0;
        }

        AppDomain.CurrentDomain.UnhandledException += (s, a) => Log.Zeile("Unbehandelt: " + a.ExceptionObject);

        // The application does not end when its windows close; it keeps running until Shutdown is
        // called.
        var anw = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        // Setting Handled logs the dispatcher exception and keeps the application running instead
        // of ending it.
        anw.DispatcherUnhandledException += (s, a) => { Log.Zeile("Fehler: " + a.Exception); a.Handled = true; };

        var einst = Einstellungen.Laden();
        Log.Zeile("Start Version " + Pfade.Version + (args.Length > 0 ? " " + string.Join(" ", args) : ""));

        int selbsttest = Array.IndexOf(args, "--selbsttest");
        if (selbsttest >= 0 && selbsttest + 1 < args.Length)
            return Selbsttest.Lauf(args[selbsttest + 1]);
        int netzprobe = Array.IndexOf(args, "--netzprobe");
        if (netzprobe >= 0 && netzprobe + 1 < args.Length)
            return Selbsttest.Netzprobe(args[netzprobe + 1]);

        // Bildprüfung: zeichnet die dunkle und die helle Darstellung und beendet sich danach
        int bildprobe = Array.IndexOf(args, "--bild");
        if (bildprobe >= 0 && bildprobe + 1 < args.Length)
        {
            // Dunkel is written on the shared settings object, so the light pass runs last and
            // leaves it false.
            foreach (bool dunkel in new[] { true, false })
            {
                einst.Dunkel = dunkel;
                new Fenster(einst, false).Bildprobe(args[bildprobe + 1]);
            }
            return 0;
        }

        var f = new Fenster(einst, args.Contains("--tray"));
        anw.MainWindow = f.W;
        // Anlauf runs once Run starts the application, after MainWindow has been set.
        anw.Startup += async (s, a) => await f.Anlauf();
        return anw.Run();
    }
}
