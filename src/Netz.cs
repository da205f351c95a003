using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Lanvevex.Launcher
{
    internal static class Netz
    {
        public static readonly HttpClient Http = Neu();

        private static HttpClient Neu()
        {
            // This setting is process-wide and is applied once, when Http is first used.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            ServicePointManager.Expect100Continue = false;
            HttpClient c = new HttpClient();
            c.Timeout = TimeSpan.FromSeconds(20);
            // Groß genug für launcher.json und die .sig.
            c.MaxResponseContentBufferSize = 8L * 1024 * 1024;
            c.DefaultRequestHeaders.UserAgent.ParseAdd("LANVEVEX-Launcher/" + Pfade.Version);
            return c;
        }

        // Lädt eine Datei in den Arbeitsspeicher.
        public static async Task<byte[]> Hole(string url)
        {
            // Lokale Dateien werden direkt gelesen.
            Uri u = new Uri(url);
            // file: URIs skip the https rule entirely. This is how a local source such as
            // launcher.lokal.json's "quelle" is read.
            if (u.IsFile) return File.ReadAllBytes(u.LocalPath);
            // https ist Pflicht – kein Klartext, wo ein Update hergeholt wird. Nur der
            // lokale Test-Server darf über ein echtes http:// angesprochen werden.
            if (u.Scheme != "https" && !(u.Scheme == "http" && u.IsLoopback))
                throw new InvalidOperationException("Nur https ist erlaubt: " + url);
            return await Http.GetByteArrayAsync(u).ConfigureAwait(false);
        }

        public static int StillstandMs = 30000;

        // Lädt nach und prüft dabei die Prüfsumme.
        // teile = 0: eine Datei. teile > 0: so viele Teile (.001, .002, ...),
        // hintereinander zu einer Datei zusammengesetzt.
        public static async Task Lade(string url, string ziel, string sha, long groesse,
            Action<long> fortschritt, CancellationToken abbruch, long hoechstens = 0, int teile = 0)
        {
            string teil = ziel + ".teil";
            Directory.CreateDirectory(Path.GetDirectoryName(ziel));
            // The announced size plus 1024 bytes of slack sets the limit, so 5000 gives 6024. With
            // both groesse and hoechstens at 0 there is no limit.
            long grenze = groesse > 0 ? groesse + 1024 : hoechstens;

            List<Uri> liste = new List<Uri>();
            // With url ".../x.img" and teile 3, the addresses are x.img.001, x.img.002 and
            // x.img.003, fetched in that order.
            if (teile > 0) for (int i = 1; i <= teile; i++) liste.Add(new Uri(url + "." + i.ToString("000")));
            else liste.Add(new Uri(url));

            // Alle Adressen werden vor dem Download geprüft.
            foreach (Uri u in liste)
                if (!u.IsFile && u.Scheme != "https" && !(u.Scheme == "http" && u.IsLoopback))
                    throw new InvalidOperationException("Nur https ist erlaubt: " + url);

            try
            {
                // Data goes to "<ziel>.teil", and ziel is replaced only after the hash matches.
                // FileMode.Create truncates a leftover partial file.
                using (FileStream aus = new FileStream(teil, FileMode.Create, FileAccess.Write, FileShare.None, 65536))
                {
                    byte[] puffer = new byte[65536];
                    // The total runs across all parts, so grenze limits the joined file, not each
                    // part.
                    long summe = 0;
                    foreach (Uri u in liste)
                    {
                        // For file: URIs antwort stays null, and the data is read straight from
                        // disk.
                        using (HttpResponseMessage antwort = u.IsFile ? null : await Http.GetAsync(u, HttpCompletionOption.ResponseHeadersRead, abbruch).ConfigureAwait(false))
                        {
                            if (antwort != null) antwort.EnsureSuccessStatusCode();
                            using (Stream ein = u.IsFile ? new FileStream(u.LocalPath, FileMode.Open, FileAccess.Read, FileShare.Read, 65536)
                                                         : await antwort.Content.ReadAsStreamAsync().ConfigureAwait(false))
                            {
                                while (true)
                                {
                                    int n;
                                    using (CancellationTokenSource k = CancellationTokenSource.CreateLinkedTokenSource(abbruch))
                                    {
                                        // Das Lesen hat keine eigene Zeitgrenze. Darum wartet
                                        // parallel ein Timer: kommt StillstandMs lang nichts an,
                                        // wird der Download abgebrochen.
                                        Task<int> lesen = ein.ReadAsync(puffer, 0, puffer.Length, abbruch);
                                        Task erste = await Task.WhenAny(lesen, Task.Delay(StillstandMs, k.Token)).ConfigureAwait(false);
                                        // Cancelling the linked source stops the delay whichever
                                        // task finished first, so no timer is left running.
                                        k.Cancel();
                                        if (!ReferenceEquals(erste, lesen))
                                        {
                                            // Ein späterer Fehler des hängenden Lesens wird
                                            // abgeholt, damit er nicht unbeobachtet bleibt.
                                            lesen.ContinueWith(t => { var z = t.Exception; }, TaskContinuationOptions.OnlyOnFaulted);
                                            // A user cancel takes precedence, so it surfaces as a
                                            // cancellation rather than the stall message.
                                            abbruch.ThrowIfCancellationRequested();
                                            throw new TimeoutException("Der Download steht still. Bitte später erneut versuchen.");
                                        }
                                        n = await lesen.ConfigureAwait(false);
                                    }
                                    if (n <= 0) break;
                                    summe += n;
                                    // Die zugesicherte Größe begrenzt, wie viel in die
                                    // Datei geschrieben wird – ein Server, der unendlich
                                    // viele Bytes schickt, dreht sonst die Platte voll.
                                    if (grenze > 0 && summe > grenze)
                                        throw new InvalidDataException("Datei ist größer als angekündigt.");
                                    await aus.WriteAsync(puffer, 0, n, abbruch).ConfigureAwait(false);
                                    // The callback receives the size of each chunk, not a running
                                    // total.
                                    if (fortschritt != null) fortschritt(n);
                                }
                            }
                        }
                    }
                }
                // The hash is computed over the joined file, and the comparison ignores case.
                if (!string.Equals(Hash.Sha256Datei(teil), sha, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException("Prüfsumme stimmt nicht: " + Path.GetFileName(ziel));
                if (File.Exists(ziel)) File.Delete(ziel);
                File.Move(teil, ziel);
            }
            catch
            {
                // Any failure, including cancellation or a wrong hash, removes the partial file
                // and rethrows the original exception.
                try { if (File.Exists(teil)) File.Delete(teil); } catch { }
                throw;
            }
        }
    }
}
