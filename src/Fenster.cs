/*
 * Runs the launcher's single window. It builds the window from XAML text, ties buttons and check
 * boxes to the saved settings, and shows the state of the update list, the server, the file sync
 * and the AntiCheat scan. At startup Anlauf loads the list and runs a scan side by side, may
 * install an update, and can connect automatically. Verbinden downloads missing files, runs a
 * strict scan, reports to the server, launches the game and attaches a watcher whose findings feed
 * the AntiCheat view. The fields liste, pruef, sync and spiel hold the shared state, and the flags
 * beschaeftigt, pruefLaeuft, laedt and updateLaeuft stop overlapping actions. A theme change
 * rebuilds the window with umbau set, so closing the old window does not end the application.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Path = System.IO.Path;

namespace Lanvevex.Launcher {
	internal class Fenster {
		public Window W;
		/// <summary>
		/// Looks up a named element in the current window and casts it with as. A wrong name or
		/// type gives null instead of an exception. W is replaced on every rebuild, so lookups
		/// always reach the window that is showing.
		/// </summary>
		private T E<T>(string name) where T : class { return W.FindName(name) as T; }
		private Einstellungen ein;
		private Liste liste = new Liste();
		private PruefErgebnis pruef = new PruefErgebnis();
		private SyncStand sync = new SyncStand();
		/// <summary>
		/// Stays null until the first server query returns. ZeigeServer shows null as "Wird
		/// abgefragt".
		/// </summary>
		private ServerStand server;
		/// <summary>
		/// Findings the watcher reports while the game runs. The list is cleared at each launch and
		/// shown together with the scan's own findings.
		/// </summary>
		private readonly List<Fund> laufzeit = new List<Fund>();
		/// <summary>
		/// Set after a successful launch and cleared in SpielEnde. Many guards use it to tell
		/// whether a game session is active.
		/// </summary>
		private Process spiel;
		/// <summary>
		/// wachAbbruch stops the watcher. ladeAbbruch exists only while files download, and while
		/// it exists GoBtn cancels instead of connecting.
		/// </summary>
		private CancellationTokenSource wachAbbruch, ladeAbbruch;
		/// <summary>
		/// schliessen marks a deliberate exit, from the tray menu or an update, so the Closing
		/// handler lets the window close instead of hiding it.
		/// </summary>
		private bool beschaeftigt, pruefLaeuft, laedt, updateLaeuft, schliessen;
		/// <summary>
		/// The name captured at launch. Reports during play use it, so edits in the name box
		/// mid-game do not change what is reported.
		/// </summary>
		private string meldeName = "";
		private List<Meldung> news = new List<Meldung>();
		/// <summary>
		/// Static, so the tray icon survives window rebuilds. Tray returns early once it is set.
		/// </summary>
		private static System.Windows.Forms.NotifyIcon tray;
		/// <summary>
		/// takt refreshes the list every 30 minutes. melder sends a heartbeat every 60 seconds
		/// while a game runs.
		/// </summary>
		private DispatcherTimer takt, melder;
		/// <summary>
		/// Quiet start: the window stays hidden, autoconnect is skipped and an available update is
		/// announced by balloon.
		/// </summary>
		private readonly bool still;
		/// <summary>
		/// True while an old window is being replaced (Umbauen) and during Bildprobe. The Closing
		/// and Closed handlers then neither hide the window nor shut the application down.
		/// </summary>
		private bool umbau;
		/// <summary>
		/// Caches the heading font across rebuilds, including the fallback font.
		/// </summary>
		private static FontFamily kopf;

		/// <summary>
		/// Only builds the window. Anlauf must be called afterwards to show it and start loading.
		/// </summary>
		public Fenster(Einstellungen e, bool still) {
			ein = e;
			this.still = still;
			Bauen();
		}

		// ------------------------------------------------------------ Aufbau

		private void Bauen() {
			// The theme setting picks which palette the XAML gets. B later resolves the brush keys
			// Ink, Muted, Warn, Err, Ok and Line from this window's resources.
			W = (Window)System.Windows.Markup.XamlReader.Parse(Xaml.Fenster(ein.Dunkel ? Xaml.Dunkel : Xaml.Hell));
			W.Resources["Head"] = Schrift();
			// If the icon resource is missing or unreadable, the window keeps its default icon.
			try { W.Icon = BitmapFrame.Create(Res("lanvevex-shield.ico")); } catch { }

			// DragMove throws when the left button is no longer down, and the catch absorbs that.
			E<Border>("Titel").MouseLeftButtonDown += (s, a) => { try { W.DragMove(); } catch { } };
			// Close passes through the Closing handler, so while a game runs this only hides the
			// window.
			E<Button>("Zu").Click += (s, a) => W.Close();
			E<Button>("Mini").Click += (s, a) => W.WindowState = WindowState.Minimized;
			Nav("NStart", "VStart"); Nav("NAc", "VAc"); Nav("NNews", "VNews"); Nav("NEin", "VEin");

			// A second footer line appears when signature checking is switched off.
			E<TextBlock>("Fuss").Text = "Version " + Pfade.Version + (ListenLader.SignaturPflicht ? "" : "\nEntwicklerbau");
			E<TextBlock>("EVersion").Text = Pfade.Version;

			var name = E<TextBox>("NameBox");
			// Without a saved name the box is filled from Gta.RegistryName.
			name.Text = ein.Name.Length > 0 ? ein.Name : Gta.RegistryName();
			// Every keystroke saves the settings and refreshes the start view.
			name.TextChanged += (s, a) => { ein.Name = name.Text.Trim(); ein.Speichern(); StartZustand(); };
			// Setting Text above ran before this handler was attached, so the trimmed value is
			// copied here by hand. ein.Name then matches the box even when the name came from the
			// registry.
			ein.Name = name.Text.Trim();
			// A saved folder that no longer holds the game is replaced by Gta.Finden's result and
			// saved.
			if (!Gta.OrdnerOk(ein.GtaOrdner)) { ein.GtaOrdner = Gta.Finden(); ein.Speichern(); }

			E<Button>("GtaBtn").Click += (s, a) => OrdnerWaehlen();
			// The same button cancels a running download and otherwise starts Verbinden.
			E<Button>("GoBtn").Click += async (s, a) => { if (ladeAbbruch != null) ladeAbbruch.Cancel(); else await Verbinden(); };
			E<Button>("UpdBtn").Click += async (s, a) => await Aktualisieren();
			E<Button>("ScanBtn").Click += async (s, a) => await Pruefen();
			E<Button>("ForumBtn").Click += (s, a) => Oeffne(liste.LinkForum);
			E<Button>("CpBtn").Click += (s, a) => Oeffne(liste.LinkCp);
			E<Button>("NewsBtn").Click += async (s, a) => await NewsLaden();
			// Loads with leise set to true, so errors skip the status line. The outcome appears in
			// the settings hint instead.
			E<Button>("SuchBtn").Click += async (s, a) => {
				Hinweis("Suche nach Updates …");
				await ListeLaden(true);
				Hinweis(liste.UpdateDa ? "Version " + liste.NeueVersion + " ist verfügbar." : liste.Geladen ? "Dein Launcher ist aktuell." : liste.Fehler);
			};
			E<Button>("ReparBtn").Click += async (s, a) => {
				Hinweis("Prüfe die Spieldateien …");
				await SyncPruefen();
				// Without a loaded list or a valid folder no check ran, so the old count says nothing.
				Hinweis(!liste.Geladen ? (liste.Fehler.Length > 0 ? liste.Fehler : "Die Update-Liste ist noch nicht geladen.")
					: !Gta.OrdnerOk(ein.GtaOrdner) ? "Bitte den Ordner mit gta_sa.exe wählen."
					: sync.Fehlend == 0 ? "Alle Spieldateien sind vollständig."
					: sync.Fehlend == 1 ? "1 Datei fehlt oder ist veraltet. Sie wird beim Verbinden geladen."
					: sync.Fehlend + " Dateien fehlen oder sind veraltet. Sie werden beim Verbinden geladen.");
			};
			// The log path is quoted so that spaces in it reach Notepad intact. Any failure to
			// start Notepad is ignored.
			E<Button>("LogBtn").Click += (s, a) => { try { Log.Zeile("Protokoll geöffnet"); Process.Start("notepad.exe", "\"" + Pfade.Protokoll + "\""); } catch { } };

			// AutoBox and EAuto both reflect Autoconnect. Each setter ticks the other box, and
			// Schalter's equality guard stops that echo from saving twice or looping.
			Schalter("AutoBox", () => ein.Autoconnect, v => { ein.Autoconnect = v; E<CheckBox>("EAuto").IsChecked = v; });
			Schalter("EAuto", () => ein.Autoconnect, v => { ein.Autoconnect = v; E<CheckBox>("AutoBox").IsChecked = v; });
			// Besides saving, the setting is applied through SelbstUpdate.Autostart.
			Schalter("EStart", () => ein.Autostart, v => { ein.Autostart = v; SelbstUpdate.Autostart(v); });
			Schalter("EUpd", () => ein.AutoUpdate, v => ein.AutoUpdate = v);
			// The setting is saved before the rebuild because Bauen reads ein.Dunkel to choose the
			// palette.
			Schalter("EDunkel", () => ein.Dunkel, v => { ein.Dunkel = v; ein.Speichern(); Umbauen(); });

			// While a game runs, closing is turned into hiding to the tray. schliessen and umbau
			// let a real close through.
			W.Closing += (s, a) => {
				if (spiel != null && !schliessen && !umbau) {
					a.Cancel = true;
					W.Hide();
					Ballon("LANVEVEX läuft", "Der Launcher bleibt neben der Uhr, solange das Spiel läuft.");
				}
			};
			// The heartbeat survives a rebuild because it belongs to the game session, not to the
			// window. Only a real close removes the tray icon and ends the application.
			W.Closed += (s, a) => {
				if (takt != null) takt.Stop();
				if (melder != null && !umbau) melder.Stop();
				if (!umbau) {
					// Hiding and disposing the icon stops it from lingering in the notification
					// area after exit.
					if (tray != null) { tray.Visible = false; tray.Dispose(); tray = null; }
					Application.Current.Shutdown();
				}
			};

			// Fills the views from the current state. With an empty list this shows the loading
			// and not-yet-scanned states.
			StartZustand();
			ZeigePruefung();
			ZeigeServer(server);
			ZeigeUpdate();
		}

		// Baut die Ansicht neu und behält Seite sowie Fensterposition.
		private void Umbauen() {
			// Keeps the old window so it can be closed after the new one is shown.
			Window alt = W;
			double linksAlt = alt.Left;
			double obenAlt = alt.Top;
			// Finds which of the four navigation buttons is checked, so the same page opens again.
			string seite = new[] { "NStart", "NAc", "NNews", "NEin" }
				.First(n => E<RadioButton>(n).IsChecked == true);
			// Set before Bauen so that closing the old window below neither hides it nor shuts
			// down.
			umbau = true;
			// Takt creates a fresh timer at the end, so the old one must stop or two refreshes
			// would run.
			if (takt != null) takt.Stop();
			// Bauen replaces W. From here on E and B address the new window.
			Bauen();
			W.WindowStartupLocation = WindowStartupLocation.Manual;
			W.Left = linksAlt;
			W.Top = obenAlt;
			E<RadioButton>(seite).IsChecked = true;
			// The new window becomes the application's main window before the old one closes.
			Application.Current.MainWindow = W;
			W.Show();
			alt.Close();
			umbau = false;
			// The new window's news panel starts empty, so the stored list is drawn again.
			ZeigeNews(news);
			Takt();
		}

		private void Nav(string knopf, string ansicht) {
			// Only the Checked event is handled. Each check shows the matching panel and collapses
			// the other three.
			E<RadioButton>(knopf).Checked += (s, a) => {
				foreach (string n in new[] { "VStart", "VAc", "VNews", "VEin" })
					E<StackPanel>(n).Visibility = n == ansicht ? Visibility.Visible : Visibility.Collapsed;
			};
		}

		private void Schalter(string name, Func<bool> lies, Action<bool> setz) {
			// The box is set before the handler is attached, so loading the value triggers no
			// save.
			var c = E<CheckBox>(name);
			c.IsChecked = lies();
			RoutedEventHandler h = (s, a) => {
				var ist = c.IsChecked == true;
				// Returns when the box already agrees with the setting. This is how mirrored boxes
				// stop echoing into each other.
				if (ist == lies()) return;
				setz(ist);
				ein.Speichern();
			};
			c.Checked += h;
			c.Unchecked += h;
		}

		// ------------------------------------------------------------ Stil

		private static Stream Res(string name) {
			// Returns null when no resource has that name, and callers check for that.
			return Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
		}

		// Jockey One steckt als Ressource im Launcher und wird in den Datenordner
		// gelegt, damit WPF eine Schrift im Dateisystem zum Einbetten findet.
		private static FontFamily Schrift() {
			// After the first call the cached family is returned, even when it is the fallback.
			if (kopf != null) return kopf;
			try {
				string ordner = Path.Combine(Pfade.Daten, "schrift");
				Directory.CreateDirectory(ordner);
				string datei = Path.Combine(ordner, "jockey-one.ttf");
				using (Stream rein = Res("jockey-one.ttf")) {
					// The file is rewritten when it is missing or its size differs from the
					// resource. A file of the same size is kept.
					if (rein != null && (!File.Exists(datei) || new FileInfo(datei).Length != rein.Length))
						using (FileStream raus = File.Create(datei)) rein.CopyTo(raus);
				}
				if (File.Exists(datei))
					return kopf = new FontFamily(new Uri(ordner + "\\"), "./#Jockey One, Impact, Arial Narrow");
			} catch (Exception ex) { Log.Zeile("Schrift: " + ex.Message); }
			// Used when the resource was absent, the file could not be written or anything threw.
			return kopf = new FontFamily("Impact, Arial Narrow");
		}

		/// <summary>
		/// FindResource throws when the key is missing, so every key used must exist in the XAML
		/// resources.
		/// </summary>
		private Brush B(string key) { return (Brush)W.FindResource(key); }

		private UIElement Pille(string art, string text) {
			// The cast requires the brush under that key to be a SolidColorBrush.
			Color f = ((SolidColorBrush)B(art)).Color;
			StackPanel reihe = new StackPanel { Orientation = Orientation.Horizontal };
			reihe.Children.Add(new Ellipse { Width = 9, Height = 9, Fill = new SolidColorBrush(f), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) });
			reihe.Children.Add(new TextBlock { Text = text, FontSize = 12, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(f) });
			// The background is the same color at alpha 40 of 255, a faint tint behind the dot and
			// the text.
			return new Border {
				CornerRadius = new CornerRadius(11),
				Padding = new Thickness(12, 4, 12, 4),
				Background = new SolidColorBrush(Color.FromArgb(40, f.R, f.G, f.B)),
				Child = reihe
			};
		}

		private void Pill(string name, string art, string text) { E<ContentControl>(name).Content = Pille(art, text); }

		/// <summary>
		/// The default Muted color fits neutral messages. Callers pass Ok, Warn or Err for the
		/// others.
		/// </summary>
		private void Status(string text, string art = "Muted") {
			var t = E<TextBlock>("StatusText");
			t.Text = text;
			t.Foreground = B(art);
		}

		private void Hinweis(string text) { E<TextBlock>("EinText").Text = text; }

		/// <summary>
		/// A negative share hides the bar. Hidden, unlike Collapsed, keeps its layout space.
		/// </summary>
		private void Balken(double anteil) {
			var rahmen = E<Border>("BarBox");
			rahmen.Visibility = anteil < 0 ? Visibility.Hidden : Visibility.Visible;
			if (anteil >= 0) {
				// The share is clamped to 0..1 and scaled by the frame's width. For example, 0.25
				// in a 400-wide frame gives a 100-wide bar.
				E<Border>("Bar").Width = Math.Max(0, Math.Min(1, anteil)) * rahmen.ActualWidth;
			}
		}

		private void Oeffne(string url) {
			Uri u;
			// Only absolute https URLs are opened. Anything else, an empty string included, is
			// silently ignored.
			if (Uri.TryCreate(url, UriKind.Absolute, out u) && u.Scheme == "https") {
				try { Process.Start(new ProcessStartInfo(u.AbsoluteUri) { UseShellExecute = true }); } catch { }
			}
		}

		private void Ui(Action a) {
			// Runs at once on the UI thread. Otherwise the action is queued without waiting, which
			// is how background progress callbacks reach the controls.
			if (W.Dispatcher.CheckAccess()) a();
			else W.Dispatcher.BeginInvoke(a);
		}

		// ------------------------------------------------------------ Anzeige

		private void StartZustand() {
			// The folder check is done once and used both for the path display and for the button
			// state.
			bool gtaOk = Gta.OrdnerOk(ein.GtaOrdner);
			E<TextBlock>("GtaText").Text = gtaOk ? ein.GtaOrdner : "Bitte den Ordner mit gta_sa.exe wählen";
			E<TextBlock>("GtaText").Foreground = B(gtaOk ? "Ink" : "Warn");

			var titel = E<TextBlock>("StartTitel");
			var text = E<TextBlock>("StartText");
			// The first matching case wins: a running game, then a missing folder, then a bad
			// name, then a blocked scan. Only when none applies is the view ready.
			if (spiel != null) {
				titel.Text = "IM SPIEL";
				text.Text = "Das Spiel läuft. Der AntiCheat prüft die geladenen Module.";
			} else if (!gtaOk) {
				titel.Text = "GTA-ORDNER FEHLT";
				text.Text = "Wähle den Ordner, in dem GTA San Andreas liegt.";
			} else if (!Gta.NameOk(ein.Name)) {
				titel.Text = "FAST BEREIT";
				text.Text = "Trag deinen Spielernamen ein (3 bis 20 Zeichen ohne Leerzeichen, zum Beispiel Vorname_Nachname).";
			} else if (pruef.Gesperrt) {
				titel.Text = "START GESPERRT";
				text.Text = pruef.Sperrgrund + " Details stehen unter AntiCheat.";
			} else {
				titel.Text = "BEREIT ZUM START";
				text.Text = "Mit einem Klick auf den Server und geschützt durch den AntiCheat.";
			}

			// && binds tighter than ||, so an existing ladeAbbruch alone enables the button as a
			// cancel button. Otherwise it needs an idle launcher, no game and a valid folder. For
			// example: no download, not busy, no game, but gtaOk false gives a disabled button.
			E<Button>("GoBtn").IsEnabled = ladeAbbruch != null || (!beschaeftigt && !updateLaeuft && spiel == null) && gtaOk;
			// The label follows the same precedence: game, then cancel, then busy, then connect.
			E<Button>("GoBtn").Content = spiel != null ? "SPIEL LÄUFT" : ladeAbbruch != null ? "ABBRECHEN" : beschaeftigt || updateLaeuft ? "BITTE WARTEN" : "VERBINDEN";

			Pill("TitelPill", spiel != null ? "Ok" : liste.UpdateDa ? "Warn" : "Muted",
				spiel != null ? "Im Spiel" : liste.UpdateDa ? "Update verfügbar" : "Version " + Pfade.Version);
		}

		private void ZeigeServer(ServerStand s) {
			// The display works in stages: list not loaded, no host, not yet queried, online,
			// offline. The early returns ignore s until a list with a host is loaded.
			E<TextBlock>("SrvName").Text = liste.ServerName;
			string host = liste.ServerHost;
			if (!liste.Geladen) {
				Pill("SrvPill", "Warn", liste.Fehler.Length > 0 ? "Nicht erreichbar" : "Wird geladen");
				E<TextBlock>("SrvText").Text = liste.Fehler.Length > 0 ? liste.Fehler : "Die Verbindungsdaten werden geladen.";
				return;
			}
			if (host.Length == 0) {
				Pill("SrvPill", "Warn", "Start folgt bald");
				E<TextBlock>("SrvText").Text = "Die Serveradresse wird zum Serverstart eingetragen.";
				return;
			}
			if (s == null) {
				Pill("SrvPill", "Muted", "Wird abgefragt");
				E<TextBlock>("SrvText").Text = host + ":" + liste.ServerPort;
			} else if (s.Online) {
				Pill("SrvPill", "Ok", "Online · " + s.Spieler + " von " + s.Max + " Spielern");
				E<TextBlock>("SrvText").Text = host + ":" + liste.ServerPort;
			} else {
				Pill("SrvPill", "Err", "Offline");
				E<TextBlock>("SrvText").Text = host + ":" + liste.ServerPort + " antwortet gerade nicht.";
			}
		}

		private void ZeigeUpdate() {
			bool da = liste.UpdateDa;
			// The update box collapses when no update is offered. ERegeln still shows the list's
			// date and whether it came from the cache.
			E<Border>("UpdBox").Visibility = da ? Visibility.Visible : Visibility.Collapsed;
			if (da) {
				Pill("UpdPill", "Warn", "Update verfügbar");
				E<TextBlock>("UpdText").Text = "Version " + liste.NeueVersion + (liste.NeuHinweis.Length > 0 ? ": " + liste.NeuHinweis : " steht bereit.");
			}
			E<TextBlock>("ERegeln").Text = liste.Geladen ? "Stand " + liste.Stand + (liste.AusCache ? " (zwischengespeichert)" : "") : "nicht geladen";
			StartZustand();
		}

		// Füllt den Bogen vom Kopf im Uhrzeigersinn.
		private void RingSetzen(double anteil, string art) {
			// Clamped first, so values outside 0..1 give an empty or full ring.
			anteil = Math.Max(0, Math.Min(1, anteil));
			var bogen = E<System.Windows.Shapes.Path>("Ring");
			bogen.Stroke = B(art);
			const double r = 67, mitte = 75;
			// 359.99 instead of 360, because an arc whose end point equals its start draws
			// nothing. A full ring therefore stops a hair short of closing.
			double winkel = anteil * 359.99;
			// Subtracting 90 degrees moves zero to the top. For example, 0.25 gives 90 degrees,
			// rad 0, and an end point at (142, 75) on the right.
			double rad = (winkel - 90) * Math.PI / 180;
			var geo = new StreamGeometry();
			using (var t = geo.Open()) {
				t.BeginFigure(new Point(mitte, mitte - r), false, false);
				// The large-arc flag is needed once the sweep passes 180 degrees, or WPF would
				// take the short way round.
				t.ArcTo(new Point(mitte + r * Math.Cos(rad), mitte + r * Math.Sin(rad)),
					new Size(r, r), 0, winkel > 180, SweepDirection.Clockwise, true, false);
			}
			geo.Freeze();
			// A share of zero shows no arc at all instead of a dot at the top.
			bogen.Data = anteil <= 0 ? null : geo;
			// The non-breaking space keeps the number and the percent sign on one line.
			E<TextBlock>("RingPct").Text = ((int)Math.Round(anteil * 100)) + "\u00A0%";
		}

		private void ZeigePruefung() {
			PruefErgebnis p = pruef;
			// A Zeit of DateTime.MinValue marks a result that never came from a scan.
			bool geprueft = p.Zeit != DateTime.MinValue;

			// While a scan runs, its progress callback owns the ring, so nothing is redrawn. This
			// also skips StartZustand.
			if (pruefLaeuft) return;
			if (!geprueft) {
				RingSetzen(0, "Ok");
				E<TextBlock>("RingText").Text = "Noch nicht geprüft";
				Pill("AcSum", "Muted", "Wartet");
				foreach (string n in new[] { "P1", "P2", "P3", "P4" }) Pill(n, "Muted", "offen");
				Pill("AcPill", "Muted", "Wartet auf die Prüfung");
				E<TextBlock>("AcText").Text = "Dein GTA-Ordner wird vor dem Start geprüft.";
				return;
			} else {
				RingSetzen(1, p.Gesperrt ? "Err" : p.Unbekannt > 0 ? "Warn" : "Ok");
				E<TextBlock>("RingText").Text = "Prüfung abgeschlossen";
				Pill("AcSum", p.Gesperrt ? "Err" : p.Unbekannt > 0 ? "Warn" : "Ok",
					p.Gesperrt ? "Start gesperrt" : p.Unbekannt > 0 ? p.Unbekannt + (p.Unbekannt == 1 ? " Hinweis" : " Hinweise") : "Alles in Ordnung");
				Pill("P1", !p.ExeDa ? "Err" : p.ExeBekannt ? "Ok" : "Warn", !p.ExeDa ? "fehlt" : p.ExeBekannt ? "OK" : "unbekannt");
				// The unknown-executable finding is left out here because P1 already reports it.
				int unbekannt = p.Funde.Count(f => f.Urteil == Urteil.Unbekannt && f.Grund != "unbekannte gta_sa.exe");
				Pill("P2", unbekannt > 0 ? "Warn" : "Ok", unbekannt > 0 ? unbekannt + " unbekannt" : "OK");
				Pill("P3", p.Verboten > 0 ? "Err" : "Ok", p.Verboten > 0 ? p.Verboten + " gefunden" : "keine");
				int laufverb = laufzeit.Count(f => f.Urteil == Urteil.Verboten);
				// P4 adds the scan's process count to the forbidden findings from the running
				// game.
				Pill("P4", p.Prozesse + laufverb > 0 ? "Err" : "Ok", p.Prozesse + laufverb > 0 ? "erkannt" : "nicht erkannt");
				Pill("AcPill", p.Gesperrt ? "Err" : p.Unbekannt > 0 ? "Warn" : "Ok",
					p.Gesperrt ? "Start gesperrt" : spiel != null ? "Aktiv im Spiel" : "Aktiv und bereit");
				E<TextBlock>("AcText").Text = p.Gesperrt ? p.Sperrgrund
					: p.Unbekannt == 1 ? "1 Hinweis wurde vermerkt. Der Start ist erlaubt."
					: p.Unbekannt > 0 ? p.Unbekannt + " Hinweise wurden vermerkt. Der Start ist erlaubt."
					: "Dein GTA-Ordner ist geprüft (" + p.Module + (p.Module == 1 ? " Modul)." : " Module).");
			}

			// Scan findings come first, then runtime findings. Forbidden ones are red and all
			// others are in warning color.
			List<Fund> alle = p.Funde.Concat(laufzeit).ToList();
			var liste = E<StackPanel>("FundListe");
			liste.Children.Clear();
			E<TextBlock>("FundLbl").Text = alle.Count > 0 ? "FUNDE" : "TRANSPARENZ";
			E<TextBlock>("TransText").Visibility = alle.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
			E<ScrollViewer>("FundScroll").Visibility = alle.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
			foreach (var f in alle) {
				var zeile = new DockPanel { Margin = new Thickness(0, 2, 8, 2) };
				var urteil = new TextBlock {
					Text = f.Grund,
					Foreground = B(f.Urteil == Urteil.Verboten ? "Err" : "Warn"),
					FontSize = 12.5,
					Margin = new Thickness(12, 0, 0, 0)
				};
				DockPanel.SetDock(urteil, Dock.Right);
				zeile.Children.Add(urteil);
				zeile.Children.Add(new TextBlock {
					Text = f.Pfad, Foreground = B("Ink"), FontSize = 12.5, TextTrimming = TextTrimming.CharacterEllipsis,
					ToolTip = f.Sha.Length > 0 ? "SHA-256 " + f.Sha : null
				});
				liste.Children.Add(zeile);
			}
			StartZustand();
		}

		private void ZeigeNews(List<Meldung> l) {
			// Null becomes an empty list. The field keeps the list so that Umbauen can redraw it.
			news = l ?? new List<Meldung>();
			var liste = E<StackPanel>("NewsListe");
			liste.Children.Clear();
			if (news.Count == 0) {
				liste.Children.Add(new TextBlock {
					Text = this.liste.Neuigkeiten.Length == 0 ? "Neuigkeiten folgen zum Start."
						: "Gerade sind keine Neuigkeiten abrufbar.",
					Foreground = B("Muted"), Margin = new Thickness(0, 6, 0, 6)
				});
				return;
			}
			foreach (Meldung m in news) {
				var zeile = new StackPanel { Margin = new Thickness(0, 9, 0, 9), Background = Brushes.Transparent,
					Cursor = m.Link.Length > 0 ? Cursors.Hand : Cursors.Arrow };
				zeile.Children.Add(new TextBlock { Text = m.Titel, FontWeight = FontWeights.Bold, Foreground = B("Ink"), TextTrimming = TextTrimming.CharacterEllipsis });
				zeile.Children.Add(new TextBlock { Text = m.Wo, Foreground = B("Muted"), FontSize = 12.5 });
				string link = m.Link;
				// The link is copied into a local per entry, so each handler opens its own entry.
				if (link.Length > 0) zeile.MouseLeftButtonUp += (a, ev) => Oeffne(link);
				liste.Children.Add(new Border { Height = 1, Background = B("Line") });
				liste.Children.Add(zeile);
			}
		}

		// ------------------------------------------------------------ Start

		public async Task Anlauf() {
			// The tray icon and the refresh timer start before anything is shown. The window
			// appears only outside quiet mode.
			Tray();
			Takt();
			if (!still) W.Show();
			try {
				SelbstUpdate.Aufraeumen();
				// The list load and the folder scan run side by side. The scan is awaited only
				// after a possible update.
				Task laden = ListeLaden(false);
				Task<bool> pruefung = Pruefen();
				await laden;
				// An automatic update needs a loaded list offering one, the setting switched on
				// and no game running.
				if (this.liste.UpdateDa && ein.AutoUpdate && spiel == null && !Gta.Laeuft()) {
					await Aktualisieren();
					// schliessen is set once the update has been handed over and the window
					// closed, so the rest of the start is skipped.
					if (schliessen) return;
				}
				await pruefung;
				if (this.liste.UpdateDa && still) Ballon("LANVEVEX Launcher", "Version " + this.liste.NeueVersion + " ist verfügbar.");
				// Autoconnect also requires a visible window, a valid name and folder, an
				// unblocked scan and a server address.
				if (ein.Autoconnect && !still && Gta.NameOk(ein.Name) && Gta.OrdnerOk(ein.GtaOrdner) && !pruef.Gesperrt && this.liste.ServerHost.Length > 0)
					await Verbinden();
			} catch (Exception ex) {
				Log.Zeile("Anlauf: " + ex);
				Status("Beim Start ist ein Fehler aufgetreten: " + ex.Message, "Err");
			}
		}

		private void Takt() {
			// Replaces the field with a new timer. Umbauen stops the old one before calling this.
			takt = new DispatcherTimer { Interval = TimeSpan.FromMinutes(30) };
			takt.Tick += async (s, a) => {
				bool vorher = liste.UpdateDa;
				// The refresh is quiet. A balloon appears only when an update shows up that the
				// previous state did not have.
				await ListeLaden(true);
				if (liste.UpdateDa && !vorher) Ballon("LANVEVEX Launcher", "Version " + liste.NeueVersion + " ist verfügbar.");
			};
			takt.Start();
		}

		private async Task ListeLaden(bool leise) {
			// A call made while a load runs returns at once, without waiting for that load.
			if (laedt) return;
			laedt = true;
			try {
				Liste neu = await ListenLader.Laden();
				// A failed load replaces only a list that was never loaded, so a good list
				// survives a later network failure.
				if (neu.Geladen || !liste.Geladen) liste = neu;
				ZeigeUpdate();
				// The server view drops back to pending until the new query answers.
				ZeigeServer(null);
				if (!liste.Geladen && !leise) Status(liste.Fehler, "Warn");
				if (liste.Geladen) {
					// Alle drei holen, nacheinander wartet es sich beim ersten Start
					// bis zum Timeout von jedem.
					string host = liste.ServerHost;
					int port = liste.ServerPort;
					// Without a host no network query is made, and the result is null.
					Task<ServerStand> ab = host.Length > 0 ? Abfrage.Server(host, port) : Task.FromResult<ServerStand>(null);
					Task nw = NewsLaden();
					Task sy = SyncPruefen();
					ServerStand s = await ab;
					// The server field is updated only when a query was made.
					if (host.Length > 0) ZeigeServer(server = s);
					await nw;
					await sy;
				}
			} finally { laedt = false; }
		}

		private async Task NewsLaden() {
			// ZeigeNews treats a null result as an empty list.
			ZeigeNews(await Forum.Neuigkeiten(liste.Neuigkeiten, 6));
		}

		private async Task SyncPruefen() {
			// Does nothing without a loaded list or a valid folder, so sync keeps its previous
			// value.
			if (!liste.Geladen || !Gta.OrdnerOk(ein.GtaOrdner)) return;
			string ordner = ein.GtaOrdner;
			// The list and folder are captured before Task.Run, so a list replaced meanwhile does
			// not affect the running check.
			Liste was = liste;
			sync = await Task.Run(() => Dateien.Pruefen(was, ordner));
			// The status line is written only when idle and outside a game. With no files listed
			// and nothing missing, the message is empty.
			if (!beschaeftigt && spiel == null)
				Status(sync.Fehlend == 0
					? (was.Dateien.Count == 1 ? "Die Spieldatei ist aktuell."
						: was.Dateien.Count > 0 ? "Alle " + was.Dateien.Count + " Spieldateien sind aktuell." : "")
					: (sync.Fehlend == 1 ? "1 Datei wird" : sync.Fehlend + " Dateien werden") + " beim Verbinden geladen (" + Mb(sync.Bytes) + ").",
					sync.Fehlend == 0 ? "Muted" : "Warn");
		}

		private static string Mb(long bytes) {
			// Divides by 1048576 bytes per MB. Above 10 MB no decimal is shown, so 222298112 bytes
			// gives "212 MB". Below that one decimal is shown, so 5242880 bytes gives "5.0 MB" in
			// the current culture's format.
			double m = bytes / 1048576.0;
			return m.ToString(bytes > 10L * 1048576 ? "0" : "0.0") + " MB";
		}

		private async Task<bool> Pruefen(bool streng = false) {
			// Returns false only when another scan is already running. A missing folder still
			// counts as a finished scan.
			if (pruefLaeuft) return false;
			if (!Gta.OrdnerOk(ein.GtaOrdner)) {
				// Without the game executable the result is marked blocked and no files are
				// scanned.
				pruef = new PruefErgebnis { Zeit = DateTime.Now, Streng = streng, Gesperrt = true, Sperrgrund = "gta_sa.exe fehlt im gewählten Ordner." };
				ZeigePruefung();
				return true;
			}
			pruefLaeuft = true;
			E<Button>("ScanBtn").IsEnabled = false;
			Pill("AcSum", "Muted", "Prüfung läuft");
			Pill("AcPill", "Muted", "Prüfung läuft");
			DateTime letzte = DateTime.MinValue;
			try {
				string ordner = ein.GtaOrdner;
				pruef = await Pruefer.Ordner(liste, ordner, (anteil, datei) => {
					// Progress passes at most once per 60 ms, except a share of 1, which always
					// gets through so the ring ends full.
					if ((DateTime.Now - letzte).TotalMilliseconds < 60 && anteil < 1) return;
					letzte = DateTime.Now;
					// The callback may come from a worker thread, so UI changes go through Ui.
					Ui(() => { RingSetzen(anteil, "Ok"); E<TextBlock>("RingText").Text = datei; });
				}, CancellationToken.None, streng);
			} catch (Exception ex) {
				// Ist ausdrücklich kein Verbot: lieber den Start erlauben, als
				// jemanden an einem Fehler auszusperren.
				Log.Zeile("Prüfung: " + ex);
				// The replacement result has a present, known executable and one hint, so P1 shows
				// OK and the start stays allowed.
				pruef = new PruefErgebnis { Zeit = DateTime.Now, Streng = streng, ExeDa = true, ExeBekannt = true, Unbekannt = 1 };
				pruef.Funde.Add(new Fund { Pfad = "Prüfung", Sha = "", Urteil = Urteil.Unbekannt, Grund = "Prüfung fehlgeschlagen: " + ex.Message });
			} finally {
				pruefLaeuft = false;
				E<Button>("ScanBtn").IsEnabled = true;
			}
			// Runs after pruefLaeuft is cleared, since ZeigePruefung returns early while that flag
			// is set.
			ZeigePruefung();
			return true;
		}

		private async void OrdnerWaehlen() {
			var d = new System.Windows.Forms.FolderBrowserDialog {
				Description = "Ordner von GTA San Andreas wählen (darin liegt gta_sa.exe)",
				ShowNewFolderButton = false,
				SelectedPath = Gta.OrdnerOk(ein.GtaOrdner) ? ein.GtaOrdner : ""
			};
			using (d) {
				if (d.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
				// An invalid choice leaves the saved folder unchanged.
				if (!Gta.OrdnerOk(d.SelectedPath)) {
					Status("In diesem Ordner liegt keine gta_sa.exe.", "Err");
					return;
				}
				ein.GtaOrdner = d.SelectedPath;
				ein.Speichern();
				StartZustand();
				// A scan of the old folder is awaited first, or Pruefen would return without scanning.
				while (pruefLaeuft) await Task.Delay(100);
				// Both checks run without being awaited, and each updates the view itself when
				// done.
				_ = Pruefen();
				_ = SyncPruefen();
			}
		}

		private async Task Verbinden() {
			// Ignores the click while busy, updating, or already in a game.
			if (beschaeftigt || updateLaeuft || spiel != null) return;
			if (!Gta.NameOk(ein.Name)) {
				Status("Der Spielername braucht 3 bis 20 Zeichen: Buchstaben, Ziffern und die Zeichen _ [ ] ( ) . $ @ =", "Err");
				E<TextBox>("NameBox").Focus();
				return;
			}
			if (Gta.Laeuft()) {
				Status("GTA San Andreas läuft schon. Beende es zuerst.", "Err");
				return;
			}
			// beschaeftigt keeps the button on "BITTE WARTEN" until the finally block clears it.
			beschaeftigt = true;
			StartZustand();
			try {
				// The list is loaded on demand when start-up loading had failed.
				if (!liste.Geladen) {
					Status("Lade die Update-Liste …", "Muted");
					await ListeLaden(false);
				}
				if (!liste.Geladen) {
					// Die Update-Liste ist nicht die Spielverbindung. Scheitert
					// ihr Download, startet das Spiel trotzdem - mit der im
					// Launcher eingebauten Server-Adresse und ohne Dateiabgleich.
					Log.Zeile("Start ohne Update-Liste (" + liste.Fehler + "): feste Serveradresse, kein Dateiabgleich.");
				}
				// Ohne Serveradresse gibt es keinen Start.
				if (liste.ServerHost.Length == 0) {
					Status("Die Serveradresse wird zum Serverstart eingetragen.", "Warn");
					return;
				}

				// Fehlende oder veraltete Dateien holen, bevor geprüft wird
				Status("Prüfe die Spieldateien …", "Muted");
				// A fresh file check decides whether anything must be downloaded.
				await SyncPruefen();
				bool unvollstaendig = false;
				if (liste.Geladen && sync.Fehlend > 0) {
					string ordner = ein.GtaOrdner;
					Liste was = liste;
					SyncStand stand = sync;
					DateTime letzte = DateTime.MinValue;
					// Creating the token source and then calling StartZustand turns GoBtn into
					// "ABBRECHEN".
					ladeAbbruch = new CancellationTokenSource();
					CancellationToken marke = ladeAbbruch.Token;
					StartZustand();
					try {
						await Task.Run(() => Dateien.Laden(was, ordner, stand, (anteil, datei) => {
							// At most one progress update per 80 ms reaches the UI.
							if ((DateTime.Now - letzte).TotalMilliseconds < 80) return;
							letzte = DateTime.Now;
							Ui(() => {
								Balken(anteil);
								Status("Lade " + datei + " (" + (int)(anteil * 100) + "\u00A0%)", "Muted");
							});
						}, marke));
					} catch (OperationCanceledException) {
						// A cancelled download hides the bar and ends the attempt without
						// launching.
						Balken(-1);
						Status("Das Laden wurde abgebrochen.", "Muted");
						return;
					} finally { ladeAbbruch.Dispose(); ladeAbbruch = null; StartZustand(); }
					Balken(-1);
					// After downloading, files are counted again. Files still missing are logged,
					// but they do not stop the launch.
					await SyncPruefen();
					if (sync.Fehlend > 0) {
						unvollstaendig = true;
						Log.Zeile("Nicht alle Dateien ließen sich laden (" + sync.Fehlend + "). Das Spiel startet trotzdem.");
					}
				}

				Status("AntiCheat prüft den GTA-Ordner …", "Muted");
				while (pruefLaeuft) await Task.Delay(100);
				// Strict mode is used for the scan right before launch.
				await Pruefen(true);
				// When a finding carries Regeln.GrundVeraendert, the file cache is cleared via
				// Dateien.CacheLeeren.
				if (pruef.Funde.Any(f => f.Grund == Regeln.GrundVeraendert)) Dateien.CacheLeeren();
				// A blocked result switches to the AntiCheat page, where the findings are listed.
				if (pruef.Gesperrt) {
					Status(pruef.Sperrgrund, "Err");
					E<RadioButton>("NAc").IsChecked = true;
					return;
				}
				// Checked again because the download and the scan may have taken a while.
				if (Gta.Laeuft()) { Status("GTA San Andreas läuft schon. Beende es zuerst.", "Err"); return; }

				// Values are captured before awaiting, so later setting or list changes do not
				// reach this launch.
				string gta = ein.GtaOrdner;
				string nick = ein.Name;
				string host = liste.ServerHost;
				int port = liste.ServerPort;

				Status("Melde den Start beim Server an …", "Muted");
				// The level sent is 1 when any hint exists and 0 otherwise. Level 2 is used later
				// for forbidden modules. An empty return counts as a successful report.
				string gemeldet = await Meldestelle.Melden(liste.Api, nick, pruef.Unbekannt > 0 ? 1 : 0, pruef.Unbekannt, "");
				if (gemeldet.Length > 0)
					Log.Zeile("Server nicht benachrichtigt: " + gemeldet);

				Status("Starte GTA San Andreas …", "Muted");
				// The launch runs on a worker thread, and the returned process marks the session
				// as active.
				spiel = await Task.Run(() => Start.Spiel(gta, nick, host, port));
				meldeName = nick;
				laufzeit.Clear();
				wachAbbruch = new CancellationTokenSource();
				var w = new Waechter(spiel, liste, gta);
				// Watcher events are moved to the UI thread. A forbidden module triggers a balloon
				// and a level-2 report with its path, and that report is not awaited.
				w.Gefunden += f => Ui(() => {
					laufzeit.Add(f);
					ZeigePruefung();
					if (f.Urteil == Urteil.Verboten) {
						Ballon("LANVEVEX AntiCheat", "Verbotenes Modul erkannt: " + Path.GetFileName(f.Pfad));
						Meldestelle.Melden(liste.Api, meldeName, 2, pruef.Unbekannt, f.Pfad);
					}
				});
				// The end of the game runs SpielEnde on the UI thread.
				w.Beendet += () => Ui(SpielEnde);
				w.Lauf(wachAbbruch.Token);

				// Alle 60 Sekunden ein Lebenszeichen
				if (melder != null) melder.Stop();
				melder = new DispatcherTimer { Interval = TimeSpan.FromSeconds(60) };
				melder.Tick += async (s, a) => {
					if (spiel == null) return;
					// The newest forbidden runtime finding, if any, sets level 2 and the path sent
					// with each heartbeat.
					Fund ernst = laufzeit.LastOrDefault(f => f.Urteil == Urteil.Verboten);
					await Meldestelle.Melden(liste.Api, meldeName, ernst != null ? 2 : pruef.Unbekannt > 0 ? 1 : 0, pruef.Unbekannt, ernst != null ? ernst.Pfad : "");
				};
				melder.Start();

				// The final status names the most serious condition: no list, then incomplete
				// files, then the report result.
				if (!liste.Geladen) Status("Das Spiel läuft. Der Update-Server war nicht erreichbar, die Spieldateien wurden nicht abgeglichen.", "Warn");
				else if (unvollstaendig) Status("Das Spiel läuft. Nicht alle Spieldateien ließen sich laden.", "Warn");
				else if (gemeldet.Length == 0) Status("Das Spiel läuft. Viel Spaß!", "Ok");
				else Status("Das Spiel läuft. Der Server wurde nicht benachrichtigt (" + gemeldet + ").", "Warn");
				ZeigePruefung();
				// The window hides to the tray while the game runs.
				W.Hide();
				Ballon("LANVEVEX läuft", "AntiCheat aktiv. Der Launcher wartet neben der Uhr.");
			} catch (Exception ex) {
				Log.Zeile("Verbinden: " + ex);
				Balken(-1);
				// A missing write permission gets a hint about the folder location. Other errors
				// show their message.
				Status(ex is UnauthorizedAccessException
					? "Kein Schreibrecht im GTA-Ordner. Verschiebe GTA in einen Ordner außerhalb von „Programme“, zum Beispiel nach C:\\Spiele."
					: ex.Message, "Err");
			} finally {
				beschaeftigt = false;
				StartZustand();
			}
		}

		private void SpielEnde() {
			// Stops the watcher and the heartbeat, then disposes the process. Clearing spiel makes
			// starting possible again.
			if (wachAbbruch != null) wachAbbruch.Cancel();
			if (melder != null) { melder.Stop(); melder = null; }
			try { if (spiel != null) spiel.Dispose(); } catch { }
			spiel = null;
			Log.Zeile("Spiel beendet");
			Status("Das Spiel wurde beendet.", "Muted");
			ZeigePruefung();
			StartZustand();
			W.Show();
			W.WindowState = WindowState.Normal;
			W.Activate();
			// An update that was put off during play is started now, without being awaited.
			if (liste.UpdateDa && ein.AutoUpdate) _ = Aktualisieren();
		}

		// ------------------------------------------------------------ Selbst-Update

		private async Task Aktualisieren() {
			// Returns without a message when already updating, busy, or when no update is offered.
			if (updateLaeuft || beschaeftigt || !liste.UpdateDa) return;
			if (spiel != null || Gta.Laeuft()) {
				Status("Das Update wird nach dem Spiel eingespielt.", "Warn");
				return;
			}
			updateLaeuft = true;
			E<Button>("UpdBtn").IsEnabled = false;
			StartZustand();
			try {
				Status("Lade Version " + liste.NeueVersion + " …", "Muted");
				Balken(0);
				Liste l = liste;
				// Download progress moves the bar through Ui, since the download runs on a worker
				// thread.
				string neu = await Task.Run(() => SelbstUpdate.Laden(l, a => Ui(() => Balken(a)), CancellationToken.None));
				// Ein Start währenddessen geht vor.
				if (spiel != null || Gta.Laeuft()) {
					Balken(-1);
					Status("Das Update wird nach dem Spiel eingespielt.", "Warn");
					return;
				}
				Balken(1);
				Status("Update wird eingespielt, der Launcher startet neu …", "Ok");
				// The downloaded file is applied with the hash from the list. schliessen then lets
				// Close through instead of hiding.
				SelbstUpdate.Einspielen(neu, l.NeueSha, "");
				schliessen = true;
				W.Close();
			} catch (Exception ex) {
				Log.Zeile("Update: " + ex);
				Balken(-1);
				Status("Das Update ließ sich nicht laden: " + ex.Message, "Err");
			} finally {
				updateLaeuft = false;
				// The button is re-enabled only when the launcher is not about to close.
				if (!schliessen) { E<Button>("UpdBtn").IsEnabled = true; StartZustand(); }
			}
		}

		// ------------------------------------------------------------ Infobereich

		private void Tray() {
			// Created only once per process, and reused across rebuilds.
			if (tray != null) return;
			try {
				tray = new System.Windows.Forms.NotifyIcon { Text = "LANVEVEX Launcher", Visible = true };
				using (Stream s = Res("lanvevex-shield.ico"))
					tray.Icon = s != null ? new System.Drawing.Icon(s) : System.Drawing.SystemIcons.Application;
				var menu = new System.Windows.Forms.ContextMenuStrip();
				menu.Items.Add("Launcher öffnen", null, (s, a) => Zeigen());
				// schliessen is set first so that the Closing handler does not hide the window
				// again while a game runs.
				menu.Items.Add("Beenden", null, (s, a) => { schliessen = true; W.Close(); });
				tray.ContextMenuStrip = menu;
				tray.MouseClick += (s, a) => { if (a.Button == System.Windows.Forms.MouseButtons.Left) Zeigen(); };
				tray.BalloonTipClicked += (s, a) => Zeigen();
			} catch (Exception ex) { Log.Zeile("Infobereich: " + ex.Message); }
		}

		private void Zeigen() {
			W.Show();
			W.WindowState = WindowState.Normal;
			W.Activate();
		}

		private void Ballon(string titel, string text) {
			// The balloon shows for 5000 ms. Without a tray icon, or on any error, nothing is
			// shown.
			try { if (tray != null) tray.ShowBalloonTip(5000, titel, text, System.Windows.Forms.ToolTipIcon.Info); } catch { }
		}

		// ------------------------------------------------------------ Werkzeug

		public void Bildprobe(string ordner) {
			// Fills every view with sample data and saves each page as a PNG in the given folder.
			Directory.CreateDirectory(ordner);
			liste = new Liste { Geladen = true, Roh = J.Lies("{\"stand\":\"12.11.2026\",\"launcher\":{\"version\":\"9.9.9\",\"hinweis\":\"Neue AntiCheat-Regeln\"},\"server\":{\"name\":\"LANVEVEX Roleplay\",\"host\":\"play.gameserver.example\",\"port\":7777}}") };
			W.Show();
			ZeigeUpdate();
			ZeigeServer(new ServerStand { Online = true, Spieler = 42, Max = 200 });
			// The sample scan has 31 modules and two unknown findings, so the AntiCheat view shows
			// "2 Hinweise".
			pruef = new PruefErgebnis { Zeit = DateTime.Now, ExeDa = true, ExeBekannt = true, Module = 31, Unbekannt = 2 };
			pruef.Funde.Add(new Fund { Pfad = "mousefix.asi", Sha = "", Urteil = Urteil.Unbekannt, Grund = "nicht in der Liste" });
			pruef.Funde.Add(new Fund { Pfad = "modloader\\hd_texturen\\grafik.asi", Sha = "", Urteil = Urteil.Unbekannt, Grund = "nicht in der Liste" });
			ZeigePruefung();
			Status("3 Dateien werden beim Verbinden geladen (212 MB).", "Warn");
			ZeigeNews(new List<Meldung> {
				new Meldung { Titel = "Willkommen zurück bei LANVEVEX: Revive the Fun!", Wo = "News & Updates · heute", Link = "" },
				new Meldung { Titel = "Wir suchen dich fürs Team!", Wo = "Teambewerbungen · heute", Link = "" },
				new Meldung { Titel = "Betatester gesucht!", Wo = "News & Updates · gestern", Link = "" }
			});
			foreach (string n in new[] { "NStart", "NAc", "NNews", "NEin" }) {
				E<RadioButton>(n).IsChecked = true;
				// The empty call at ApplicationIdle priority returns only after pending layout and
				// rendering, so the capture shows the switched page.
				W.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
				var seite = (FrameworkElement)W.Content;
				// Renders at twice the window size and 192 DPI. For example, an 800 by 600 window
				// gives a 1600 by 1200 image.
				var bild = new RenderTargetBitmap((int)W.Width * 2, (int)W.Height * 2, 192, 192, PixelFormats.Pbgra32);
				bild.Render(seite);
				var png = new PngBitmapEncoder();
				png.Frames.Add(BitmapFrame.Create(bild));
				// Each file is named after its navigation button, with "_hell" added for the light
				// theme.
				using (FileStream f = File.Create(Path.Combine(ordner, n + (ein.Dunkel ? "" : "_hell") + ".png"))) png.Save(f);
			}
			// With both flags set, Close neither hides the window nor runs the shutdown and tray
			// removal in the Closed handler.
			schliessen = true;
			umbau = true;
			W.Close();
		}
	}
}
