/*
 * Fetches the update list, checks its RSA signature and serial counter, and caches both on disk.
 * Laden first picks the source (the local override file or the default), then downloads the list
 * and its ".sig". It verifies both and only then writes the cache and raises the stored counter.
 * On any failure a readable reason goes to Fehler, and the cached list is used only if it verifies
 * against the cached signature. Finally the bytes are parsed into Roh and Basis is derived.
 * Whether a signature and a rising serial are enforced depends on the embedded "public.xml"
 * resource.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Lanvevex.Launcher
{
    internal static class ListenLader
    {
        // Öffentlicher Schlüssel der Update-Liste als eingebettete Ressource.
        // Solange er fehlt, wird die Signatur nicht erzwungen.
        public static string PublicKeyXml()
        {
            // The resource is read again on each call, including through SignaturPflicht and
            // SignaturOk.
            var asm = Assembly.GetExecutingAssembly();
            using (Stream s = asm.GetManifestResourceStream("public.xml"))
            {
                if (s == null) return null;
                using (var rd = new StreamReader(s)) return rd.ReadToEnd();
            }
        }

        public static bool SignaturPflicht { get { return PublicKeyXml() != null; } }

        public static bool SignaturOk(byte[] daten, byte[] sig)
        {
            string key = PublicKeyXml();
            if (key == null) return true;                       // noch nicht eingebettet
            // Once a key is embedded, a missing signature fails.
            if (sig == null || sig.Length == 0) return false;
            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(key);
                    // The signature file holds Base64 text, which is trimmed before decoding.
                    // Malformed Base64 throws and ends in the catch as false.
                    byte[] s = Convert.FromBase64String(Encoding.ASCII.GetString(sig).Trim());
                    // SHA-256 over the list bytes exactly as downloaded, before the byte order
                    // mark is stripped.
                    return rsa.VerifyData(daten, CryptoConfig.MapNameToOID("SHA256"), s);
                }
            }
            catch { return false; }
        }

        private static string LokaleQuelle()
        {
            // Für den lokalen Test: liegt launcher.lokal.json neben der Exe, kommt
            // die Liste von der dort eingetragenen Quelle.
            try
            {
                string datei = Path.Combine(Pfade.ExeOrdner, "launcher.lokal.json");
                // Any error reading the override file yields "", which keeps the default source.
                if (File.Exists(datei)) return J.Str(J.Lies(File.ReadAllText(datei, Encoding.UTF8)), "quelle");
            }
            catch { }
            return "";
        }

        // Gegen Zurückspielen einer alten Liste: der letzte angenommene Zähler
        // steht bei den Launcher-Einstellungen und darf nie sinken.
        public static long SerialGemerkt()
        {
            try
            {
                long z;
                // A missing, unreadable or non-numeric counter file counts as 0, so every serial
                // passes.
                return File.Exists(Pfade.Zaehler) && long.TryParse(File.ReadAllText(Pfade.Zaehler).Trim(), out z) ? z : 0;
            }
            catch { return 0; }
        }

        // Gleich ist erlaubt: dieselbe Liste darf erneut geladen werden.
        public static bool SerialOk(long serial) { return serial >= SerialGemerkt(); }

        private static void Ersetze(string datei, byte[] inhalt)
        {
            // The old file is removed only after the new bytes are fully written to the ".neu"
            // file.
            string tmp = datei + ".neu";
            File.WriteAllBytes(tmp, inhalt);
            if (File.Exists(datei)) File.Delete(datei);
            File.Move(tmp, datei);
        }

        // Eine führende UTF-8-Byte-Order-Mark wird entfernt, sonst scheitert
        // die Liste schon am Einlesen.
        private static Dictionary<string, object> Lies(byte[] daten)
        {
            string txt = Encoding.UTF8.GetString(daten);
            if (txt.Length > 0 && txt[0] == '\uFEFF') txt = txt.Substring(1);
            return J.Lies(txt);
        }

        // Die Liste vom Spiel-Server holen. Signatur und Cache kommen mit.
        public static async Task<Liste> Laden()
        {
            Liste l = new Liste();
            string lokal = LokaleQuelle();
            if (lokal.Length > 0) l.Quelle = lokal;

            byte[] daten = null;
            byte[] sig = null;

            try
            {
                // The source may also be a file URI, which Netz.Hole reads directly.
                daten = await Netz.Hole(l.Quelle).ConfigureAwait(false);
                // A missing signature is not fatal here, because SignaturOk decides whether one is
                // required.
                try { sig = await Netz.Hole(l.Quelle + ".sig").ConfigureAwait(false); }
                catch { sig = null; }                           // fehlt oder nicht erreichbar

                if (!SignaturOk(daten, sig))
                    throw new InvalidDataException("Die Signatur der Update-Liste ist ungültig.");

                // If the list cannot be parsed here, the exception leads to the cache fallback.
                long serial = J.Zahl(Lies(daten), "serial", 0);
                // Only enforced when a key is embedded. With a stored 42, a list with 41 is
                // rejected and 42 is accepted.
                if (SignaturPflicht && !SerialOk(serial))
                    throw new InvalidDataException("Die Update-Liste ist älter als die zuletzt geladene.");

                // The cache is written only after the signature and serial checks have passed.
                Directory.CreateDirectory(Pfade.Daten);
                if (sig != null) Ersetze(Pfade.SigCache, sig);
                Ersetze(Pfade.ListeCache, daten);
                // The counter is only ever raised, never lowered.
                if (serial > SerialGemerkt())
                    File.WriteAllText(Pfade.Zaehler, serial.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception e)
            {
                // menschenlesbare Begründung statt .NET-Rohfehler im Header
                l.Fehler = (e is HttpRequestException || e is TaskCanceledException || e is System.Net.WebException)
                    ? "Keine Verbindung zum Update-Server."
                    : e.Message;
                // The log keeps the raw message, while Fehler may hold the friendlier text.
                Log.Zeile("Update-Liste: " + e.Message);
                // Drops the downloaded bytes so an unverified download is never parsed.
                daten = null;
                // Der Cache taugt nur, wenn er zur gemerkten Signatur passt –
                // eine abgetauschte Datei wäre sonst ein Rückspielweg.
                try
                {
                    if (File.Exists(Pfade.ListeCache))
                    {
                        byte[] c = File.ReadAllBytes(Pfade.ListeCache);
                        byte[] cs = File.Exists(Pfade.SigCache) ? File.ReadAllBytes(Pfade.SigCache) : null;
                        // With no key embedded SignaturOk returns true, so any existing cache is
                        // taken.
                        if (SignaturOk(c, cs)) { daten = c; l.AusCache = true; }
                    }
                }
                catch { }
            }

            if (daten != null)
            {
                try
                {
                    l.Roh = Lies(daten);
                    l.Geladen = true;
                    string basis = J.Str(l.Roh, "basis");
                    // Without a "basis" entry, a source ending in "x/launcher.json" gives
                    // "x/dateien/".
                    l.Basis = basis.Length > 0 ? basis : l.Quelle.Substring(0, l.Quelle.LastIndexOf('/') + 1) + "dateien/";
                    // The trailing slash lets relative file paths be appended directly.
                    if (!l.Basis.EndsWith("/")) l.Basis += "/";
                }
                catch (Exception e)
                {
                    // When Lies throws, Roh stays the empty dictionary and Geladen stays false.
                    l.Fehler = "Die Update-Liste ist nicht lesbar.";
                    Log.Zeile("Update-Liste JSON: " + e.Message);
                }
            }
            return l;
        }
    }
}
