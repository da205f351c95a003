using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace Lanvevex.Launcher
{
    // Ein Thema aus dem Forum, wie die Neuigkeiten es zeigen.
    internal class Meldung
    {
        public string Titel = "";
        public string Wo = "";
        public string Link = "";
    }

    // Liest die Neuigkeiten aus dem Atom-Feed des Forums.
    internal static class Forum
    {
        /// <summary>
        /// Entries are looked up in the Atom namespace only, so a feed whose elements lack that
        /// namespace yields an empty list.
        /// </summary>
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";

        public static async Task<List<Meldung>> Neuigkeiten(string url, int hoechstens)
        {
            List<Meldung> liste = new List<Meldung>();
            // An empty address gives an empty list without any network access.
            if (string.IsNullOrEmpty(url)) return liste;
            try
            {
                byte[] daten = await Netz.Hole(url).ConfigureAwait(false);
                // DTDs und externe Verweise werden gar nicht erst gelesen.
                XmlReaderSettings einst = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                XDocument feed;
                using (XmlReader r = XmlReader.Create(new MemoryStream(daten), einst)) feed = XDocument.Load(r);
                // At most this many entries, in feed order; zero or a negative limit gives none.
                foreach (XElement e in feed.Root.Elements(Atom + "entry").Take(hoechstens))
                {
                    XElement t = e.Element(Atom + "title");
                    string titel = t == null ? "" : t.Value;
                    // With type html, the parsed text is still escaped HTML. For example "News
                    // &amp;amp; Updates" parses to "News &amp; Updates" and decodes to "News &
                    // Updates".
                    if ((string)t?.Attribute("type") == "html") titel = WebUtility.HtmlDecode(titel);
                    // "Unterforum • Thema", sonst steht das Unterforum in der Kategorie.
                    string wo;
                    // Only the first '•' splits the title; any later one stays in the topic title.
                    int trenn = titel.IndexOf('•');
                    if (trenn >= 0)
                    {
                        wo = titel.Substring(0, trenn).Trim();
                        titel = titel.Substring(trenn + 1).Trim();
                    }
                    else
                    {
                        XElement k = e.Element(Atom + "category");
                        // The label is preferred over the term; with neither, the place stays
                        // empty.
                        wo = (string)k?.Attribute("label") ?? (string)k?.Attribute("term") ?? "";
                    }
                    DateTimeOffset zeit;
                    // A missing or unreadable date leaves the place without a date suffix.
                    if (DateTimeOffset.TryParse((string)e.Element(Atom + "updated"), CultureInfo.InvariantCulture, DateTimeStyles.None, out zeit))
                    {
                        // The day is taken in local time, so near midnight the shown day depends
                        // on the machine's time zone.
                        DateTime tag = zeit.LocalDateTime.Date;
                        wo += " · " + (tag == DateTime.Today ? "heute" : tag == DateTime.Today.AddDays(-1) ? "gestern"
                            : tag.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture));
                    }
                    // Only the first link element counts; without one the link is empty.
                    liste.Add(new Meldung { Titel = titel, Wo = wo, Link = (string)e.Element(Atom + "link")?.Attribute("href") ?? "" });
                }
            }
            catch (Exception e)
            {
                Log.Zeile("Neuigkeiten: " + e.Message);
                // Any failure, including a feed with a DTD that the reader rejects, empties the
                // list, so partial results are never returned.
                liste.Clear();
            }
            return liste;
        }
    }
}
