/*
 * Computes lowercase hex SHA-256 digests of byte arrays, streams and files, and matches names
 * against case-insensitive * and ? wildcard patterns for the anti-cheat rules. DateiEintrag holds
 * one file's path, hash, size and part count.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;

namespace Lanvevex.Launcher
{
    static class Hash
    {
        public static string Sha256(byte[] daten)
        {
            using (var sha = new SHA256Cng()) return Hex(sha.ComputeHash(daten));
        }

        public static string Sha256(Stream strom)
        {
            using (var sha = new SHA256Cng()) return Hex(sha.ComputeHash(strom));
        }

        // Liest mit grossem Puffer und der Reihe nach; andere duerfen die Datei dabei offen haben.
        public static string Sha256Datei(string pfad)
        {
            using (var sha = new SHA256Cng())
            using (var f = new FileStream(pfad, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1 << 20, FileOptions.SequentialScan))
                return Hex(sha.ComputeHash(f));
        }

        static string Hex(byte[] b)
        {
            var s = new System.Text.StringBuilder(b.Length * 2);
            // Two lowercase hex digits per byte, so a 32-byte digest becomes 64 characters; the
            // rule dictionaries compare against this form.
            foreach (byte x in b) s.Append(x.ToString("x2"));
            return s.ToString();
        }

        // PowerShell-Muster: * und ?, ohne Beachtung von Gross/Klein

        public static bool Passt(string name, string muster)
        {
            name = name.ToLowerInvariant();
            muster = muster.ToLowerInvariant();
            // stern remembers the last * seen and marke the name position it has absorbed up to;
            // on a mismatch the loop backtracks there and lets the star swallow one more
            // character.
            int n = 0, m = 0, stern = -1, marke = 0;
            while (n < name.Length)
            {
                if (m < muster.Length && (muster[m] == '?' || muster[m] == name[n])) { n++; m++; continue; }
                if (m < muster.Length && muster[m] == '*') { stern = m++; marke = n; continue; }
                if (stern >= 0) { m = stern + 1; n = ++marke; continue; }
                return false;
            }
            while (m < muster.Length && muster[m] == '*') m++;
            // Trailing stars match empty text, so "mod_sa*" also accepts "mod_sa".
            return m == muster.Length;
        }
    }

    class DateiEintrag
    {
        public string Pfad;
        public string Sha;
        public long Groesse;
        public int Teile;
    }
}
