/*
 * Sends reports to a local HttpListener and checks the request method, the path and the JSON body.
 * It also checks the texts Meldestelle.Melden returns for success, an error status, plain http and
 * an empty address. A second fact checks that Start.MitDll refuses a missing DLL.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace Lanvevex.Launcher.Tests
{
    public class MeldestelleTest
    {
        // Nimmt eine Anfrage an und antwortet mit dem Code; gibt Methode, Pfad und Inhalt zurück.
        private static string[] Antworte(HttpListener horch, int code)
        {
            // GetContext blocks until a request arrives, so callers start this on a task before
            // sending.
            HttpListenerContext k = horch.GetContext();
            string inhalt;
            using (StreamReader r = new StreamReader(k.Request.InputStream)) inhalt = r.ReadToEnd();
            k.Response.StatusCode = code;
            k.Response.Close();
            return new[] { k.Request.HttpMethod, k.Request.Url.AbsolutePath, inhalt };
        }

        [Fact]
        public void MeldungErreichtDenServer()
        {
            string basis = "http://127.0.0.1:" + Gemeinsam.FreierPort() + "/";
            using (HttpListener horch = new HttpListener())
            {
                horch.Prefixes.Add(basis);
                horch.Start();
                Task<string[]> anfrage = Task.Run(() => Antworte(horch, 200));
                // On success Melden returns the empty string.
                Assert.Equal("", Meldestelle.Melden(basis + "api.php", "Max_Mustermann", 2, 3, @"C:\Spiele\GTA\cleo\aimbot.cs").Result);
                Assert.Equal("POST", anfrage.Result[0]);
                Assert.Equal("/api.php", anfrage.Result[1]);
                Dictionary<string, object> json = J.Lies(anfrage.Result[2]);
                Assert.Equal("Max_Mustermann", json["name"]);
                Assert.Equal(Pfade.Version, json["version"]);
                Assert.Equal(2, json["status"]);
                Assert.Equal(3, json["unbekannt"]);
                // The detail path is reduced to its file name in the JSON.
                Assert.Equal("aimbot.cs", json["detail"]);

                // An error status comes back as "Antwort" plus the code rather than as an
                // exception.
                Task.Run(() => Antworte(horch, 429));
                Assert.Equal("Antwort 429", Meldestelle.Melden(basis + "api.php", "Max_Mustermann", 0, 0, "").Result);
            }
            // Plain http is refused with this text; the listener is already closed at this point.
            Assert.Equal("nur https ist erlaubt", Meldestelle.Melden("http://gameserver.example/api.php", "Max_Mustermann", 0, 0, "").Result);
            // An empty address returns the empty string, the same as a success.
            Assert.Equal("", Meldestelle.Melden("", "Max_Mustermann", 0, 0, "").Result);
        }

        [Fact]
        public void StartOhneDllStartetNichts()
        {
            string ordner = Gemeinsam.Ordner();
            // Neither the exe nor the DLL exists in the fresh folder, and the call must throw
            // FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => Start.MitDll(Path.Combine(ordner, "gta_sa.exe"), "", ordner, Path.Combine(ordner, "gibt_es_nicht.dll")));
        }
    }
}
