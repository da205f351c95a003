using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Lanvevex.Launcher
{
    // Meldet dem Server Start, Lebenszeichen und Funde des AntiCheats.
    internal static class Meldestelle
    {
        // Gibt "" zurück, wenn die Meldung ankam oder es keine Meldestelle gibt, sonst einen
        // kurzen Grund. Wirft nie.
        public static async Task<string> Melden(string api, string name, int status, int unbekannt, string detail)
        {
            if (string.IsNullOrEmpty(api)) return "";
            try
            {
                // Dieselbe Regel wie in Netz.Hole: https, http nur zum lokalen Test-Server.
                Uri u = new Uri(api);
                if (u.Scheme != "https" && !(u.Scheme == "http" && u.IsLoopback)) return "nur https ist erlaubt";
                // Vom Fund geht nur der Dateiname hinaus, nicht der Pfad auf dem Rechner.
                string json = J.Schreib(new Dictionary<string, object>
                {
                    { "name", name }, { "version", Pfade.Version }, { "status", status },
                    { "unbekannt", unbekannt }, { "detail", Path.GetFileName(detail ?? "") }
                });
                using (StringContent inhalt = new StringContent(json, Encoding.UTF8, "application/json"))
                using (HttpResponseMessage antwort = await Netz.Http.PostAsync(u, inhalt).ConfigureAwait(false))
                    return antwort.IsSuccessStatusCode ? "" : "Antwort " + (int)antwort.StatusCode;
            }
            catch (Exception e)
            {
                Log.Zeile("Meldung: " + e.Message);
                return "keine Verbindung";
            }
        }
    }
}
