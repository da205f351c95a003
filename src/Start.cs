using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Lanvevex.Launcher
{
    // Startet ein Programm mit einer DLL, die vor seinem ersten Befehl geladen ist: angehalten
    // erzeugt, LoadLibraryW über einen fremden Faden, erst dann läuft der Hauptfaden los.
    internal static class Start
    {
        /// <summary>
        /// The main thread stays suspended until ResumeThread, so no game code runs before the DLL
        /// is loaded.
        /// </summary>
        private const uint AngehaltenErzeugen = 0x00000004;
        private const uint SpeicherBelegen = 0x1000 | 0x2000;
        /// <summary>
        /// MEM_RELEASE requires size zero, which is why the free call passes UIntPtr.Zero.
        /// </summary>
        private const uint SpeicherFreigeben = 0x8000;
        private const uint LesenSchreiben = 0x04;
        /// <summary>
        /// WAIT_OBJECT_0; a timeout or a failed wait returns something else.
        /// </summary>
        private const uint Signalisiert = 0;

        // Die Kommandozeile, die samp.dll liest; Gta.NameOk hält Leerzeichen und Anführungszeichen
        // aus dem Namen.
        public static Process Spiel(string gta, string name, string host, int port)
        {
            return MitDll(Path.Combine(gta, "gta_sa.exe"), "-c -n " + name + " -h " + host + " -p " + port, gta, Path.Combine(gta, "samp.dll"));
        }

        // Scheitert der Start, sagt eine Ausnahme warum, und nichts bleibt laufen.
        public static Process MitDll(string exe, string argumente, string ordner, string dll)
        {
            // Resolved here, because the game would resolve a relative path against its own
            // directory and DLL search order.
            dll = Path.GetFullPath(dll);
            // This check runs before the process is created, so a missing DLL starts nothing.
            if (!File.Exists(dll)) throw new FileNotFoundException("Die DLL fehlt: " + dll, dll);

            StartInfo si = new StartInfo { Groesse = Marshal.SizeOf(typeof(StartInfo)) };
            ProzessInfo pi;
            // CreateProcessW may write into the command line buffer, so it has to be writable. The
            // quoted exe keeps a path with spaces as one first argument.
            StringBuilder zeile = new StringBuilder("\"" + exe + "\" " + argumente);
            if (!CreateProcessW(exe, zeile, IntPtr.Zero, IntPtr.Zero, false, AngehaltenErzeugen, IntPtr.Zero, ordner, ref si, out pi))
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Start von " + Path.GetFileName(exe) + " fehlgeschlagen");

            // This is set only after ResumeThread, so every earlier exit leaves through the
            // finally block and ends the suspended process.
            bool laeuft = false;
            IntPtr speicher = IntPtr.Zero;
            try
            {
                // LoadLibraryW reads a UTF-16 string up to a null terminator, so the terminator is
                // written too. For example "C:\a.dll" gives 8 chars plus null, which is 18 bytes.
                byte[] pfad = Encoding.Unicode.GetBytes(dll + "\0");
                speicher = VirtualAllocEx(pi.Prozess, IntPtr.Zero, (UIntPtr)pfad.Length, SpeicherBelegen, LesenSchreiben);
                if (speicher == IntPtr.Zero || !WriteProcessMemory(pi.Prozess, speicher, pfad, (UIntPtr)pfad.Length, out _))
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "Der DLL-Pfad ließ sich nicht übergeben");
                // The address comes from this process. It holds in the game because kernel32 sits
                // at the same base in processes of the same architecture.
                IntPtr laden = GetProcAddress(GetModuleHandleW("kernel32.dll"), "LoadLibraryW");
                // The remote thread runs LoadLibraryW with the path's address as its only
                // argument.
                IntPtr faden = CreateRemoteThread(pi.Prozess, IntPtr.Zero, UIntPtr.Zero, laden, speicher, 0, IntPtr.Zero);
                if (faden == IntPtr.Zero) throw new Win32Exception(Marshal.GetLastWin32Error(), "Die DLL ließ sich nicht laden");
                try
                {
                    // LoadLibraryW gibt das Modul zurück, 0 heißt: nicht geladen.
                    uint modul;
                    // The exit code holds the low 32 bits of the module handle. After 15 s without
                    // an answer, the process is terminated in the finally block.
                    if (WaitForSingleObject(faden, 15000) != Signalisiert || !GetExitCodeThread(faden, out modul) || modul == 0)
                        throw new InvalidOperationException("Das Programm konnte " + Path.GetFileName(dll) + " nicht laden.");
                }
                finally { CloseHandle(faden); }
                // This is taken before resuming; if the process is already gone, the exception
                // still leads to TerminateProcess.
                Process p = Process.GetProcessById(pi.Id);
                ResumeThread(pi.Faden);
                laeuft = true;
                return p;
            }
            finally
            {
                // LoadLibraryW has returned by now, so the path copy is no longer read.
                if (speicher != IntPtr.Zero) VirtualFreeEx(pi.Prozess, speicher, UIntPtr.Zero, SpeicherFreigeben);
                if (!laeuft) TerminateProcess(pi.Prozess, 1);
                // The returned Process holds its own handle, so both raw handles are closed in
                // every case.
                CloseHandle(pi.Faden);
                CloseHandle(pi.Prozess);
            }
        }

        /// <summary>
        /// Mirrors STARTUPINFOW; field order and sizes must stay as they are.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct StartInfo
        {
            public int Groesse;
            public string Reserviert, Desktop, Titel;
            public int X, Y, Breite, Hoehe, Spalten, Zeilen, Farbe, Schalter;
            public short Zeigen, Reserviert2;
            public IntPtr Reserviert3, Eingabe, Ausgabe, Fehler;
        }

        /// <summary>
        /// Mirrors PROCESS_INFORMATION.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct ProzessInfo
        {
            public IntPtr Prozess, Faden;
            public int Id, FadenId;
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessW(string anwendung, StringBuilder zeile, IntPtr prozessAttr, IntPtr fadenAttr,
            bool erben, uint flags, IntPtr umgebung, string ordner, ref StartInfo si, out ProzessInfo pi);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr VirtualAllocEx(IntPtr prozess, IntPtr adresse, UIntPtr groesse, uint art, uint schutz);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool VirtualFreeEx(IntPtr prozess, IntPtr adresse, UIntPtr groesse, uint art);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool WriteProcessMemory(IntPtr prozess, IntPtr adresse, byte[] puffer, UIntPtr groesse, out UIntPtr geschrieben);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr GetModuleHandleW(string name);
        /// <summary>
        /// GetProcAddress only takes an ANSI name and has no W variant.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern IntPtr GetProcAddress(IntPtr modul, string name);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateRemoteThread(IntPtr prozess, IntPtr attr, UIntPtr stapel, IntPtr start, IntPtr parameter, uint flags, IntPtr fadenId);
        [DllImport("kernel32.dll")]
        private static extern uint WaitForSingleObject(IntPtr griff, uint ms);
        [DllImport("kernel32.dll")]
        private static extern bool GetExitCodeThread(IntPtr faden, out uint code);
        [DllImport("kernel32.dll")]
        private static extern uint ResumeThread(IntPtr faden);
        [DllImport("kernel32.dll")]
        private static extern bool TerminateProcess(IntPtr prozess, uint code);
        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr griff);
    }
}
