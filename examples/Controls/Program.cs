using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using log4net;
using log4net.Config;

using MelbeMex.Sys.Config;
using MelbeMex.Sys.IO;
using MelbeMex.Transport.CE.Gui;
using MelbeMex.Transport.CE.Gui.Controls;
using MelbeMex.Transport.CE.Gui.Scrollbar;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;

using Menu = MelbeMex.Transport.CE.Gui.Menu;
using Screen = MelbeMex.Transport.CE.Gui.Screen;

namespace MelbeMex.Examples.Controls
{
	/// <summary>
	/// Shows one control of the toolkit in a window, chosen by the first argument, with the shell's
	/// theme, and prints the control's answer when the window closes.
	/// </summary>
	public static class Program
	{
		private static readonly string[] _names = { "yesno", "numeric", "quantity", "text", "datetime", "timelength", "signature", "listsearch", "slider", "check", "fader", "signal", "scrollbar", "frame", "imageview", "adapter" };

		private static ExampleForm _form;
		private static Func<string> _answer;

		[STAThread]
		public static int Main(string[] args)
		{
			string name = args.Length > 0 ? args[0] : string.Empty;
			if (Array.IndexOf(_names, name) < 0)
			{
				Console.WriteLine("usage: MelbeMex.Examples.Controls.exe " + string.Join("|", _names));
				return 1;
			}
			// Warnings and errors of the controls go to the console.
			BasicConfigurator.Configure();
			((log4net.Repository.Hierarchy.Hierarchy)LogManager.GetRepository()).Root.Level = log4net.Core.Level.Warn;

			ConfigurationSettings settings = new ConfigurationSettings(SatelliteFile.ResolveFileName("Controls.config"), null, null);
			Consts.Initialise(settings.GetConfigSection("Consts"));

			_form = new ExampleForm();
			_form.Text = "Controls: " + name;
			_form.BackColor = Color.Black;
			_form.ClientSize = new Size(720, 360);
			// Escape closes the window, also where there is no window manager (Xvfb).
			_form.KeyPreview = true;
			_form.KeyDown += delegate(object sender, KeyEventArgs e) { if (e.KeyCode == Keys.Escape) _form.Close(); };
			Show(name);
			_form.FormClosed += delegate { Console.WriteLine(name + ": " + _answer()); };
			Application.Run(_form);
			// Stops the theme's bitmap loader thread, so the program ends.
			Consts.Dispose();
			return 0;
		}

		/// <summary>
		/// The window paints the background of the controls, as the shell's WinCEProcess does
		/// with the theme's Background image; the controls draw only their foreground.
		/// </summary>
		private class ExampleForm : Form, IBackgroundControl
		{
			private Image _background = Consts.Images["Background"];

			public void BackgroundPaint(Graphics g, Rectangle clipRect, Control controlToPaint)
			{
				Point pos = PointToClient(controlToPaint.PointToScreen(Point.Empty));
				Rectangle source = clipRect;
				source.Offset(pos.X, pos.Y);
				g.FillRectangle(Brushes.Black, clipRect);
				g.DrawImage(_background, clipRect.X, clipRect.Y, source, GraphicsUnit.Pixel);
			}
		}

		/// <summary>
		/// Puts the control in the window and sets how its answer is read.
		/// </summary>
		private static void Show(string name)
		{
			switch (name)
			{
				case "yesno":
					YesNoQuestion yesNo = new YesNoQuestion("Is the load secured?", true);
					Add(yesNo);
					_answer = delegate { return Quote(yesNo.Answer); };
					break;
				case "numeric":
					NumericQuestion numeric = new NumericQuestion("Fuel litres (4 digits, 1 decimal)?", true);
					numeric.Digits = 4;
					numeric.DecimalPlaces = 1;
					Add(numeric);
					_answer = delegate { return Quote(numeric.Answer); };
					break;
				case "quantity":
					QuantityQuestion quantity = new QuantityQuestion("Pallets delivered?");
					quantity.Answer = "0";
					Add(quantity);
					_answer = delegate { return Quote(quantity.Answer); };
					break;
				case "text":
					TextQuestion text = new TextQuestion("Comment (10 characters)?", true);
					text.MaxLength = 10;
					Add(text);
					_answer = delegate { return Quote(text.Answer); };
					break;
				case "datetime":
					DateTimeQuestion dateTime = new DateTimeQuestion("Time of arrival?");
					// The control shows local time; its answer is UTC.
					dateTime.Answer = "2024-05-01 06:00:00";
					Add(dateTime);
					_answer = delegate { return Quote(dateTime.Answer) + " (UTC)"; };
					break;
				case "timelength":
					TimeLengthQuestion timeLength = new TimeLengthQuestion("Time spent unloading?");
					timeLength.Answer = "0";
					Add(timeLength);
					_answer = delegate { return Quote(timeLength.Answer) + " minutes"; };
					break;
				case "signature":
					SignaturePanel signature = new SignaturePanel("Sign here", true);
					Add(signature);
					_answer = delegate { return Encode(signature); };
					break;
				case "listsearch":
					ShowListSearch();
					break;
				case "slider":
					SliderControl slider = new SliderControl();
					slider.Value = 50;
					// A click left of the middle lowers the value by 10, right of it raises it.
					Add(CellList(slider)).MouseUp += delegate(object sender, MouseEventArgs e) { slider.Value += e.X < _form.ClientSize.Width / 2 ? -10 : 10; };
					_answer = delegate { return slider.Value.ToString(); };
					break;
				case "check":
					CheckCell check = new CheckCell("Trailer doors locked", Alignment.Left);
					Add(CellList(check)).MouseUp += delegate(object sender, MouseEventArgs e)
					{
						if (check.HitTest(e.X, e.Y))
						{
							check.CellChecked = !check.CellChecked;
						}
					};
					_answer = delegate { return check.CellChecked.ToString(); };
					break;
				case "fader":
					// Sized first: the handle is placed when the value is set, not on a resize.
					FaderControl fader = new FaderControl();
					fader.Bounds = new Rectangle(340, 20, 40, 320);
					fader.Maximum = 10;
					fader.Value = 5;
					fader.TickFrequency = 1;
					fader.ValueChanged += delegate { Console.WriteLine("fader " + fader.Value); };
					_form.Controls.Add(fader);
					_answer = delegate { return fader.Value.ToString(); };
					break;
				case "signal":
					SignalStrengthControl signal = new SignalStrengthControl();
					signal.Maximum = 5;
					signal.BarCount = 5;
					signal.Value = 2;
					signal.Bounds = new Rectangle(310, 130, 100, 100);
					// Each click adds a bar, wrapping to none after the last.
					signal.MouseUp += delegate { signal.Value = (signal.Value + 1) % (signal.Maximum + 1); };
					_form.Controls.Add(signal);
					_answer = delegate { return signal.Value.ToString(); };
					break;
				case "scrollbar":
					CustomScrollbar scrollbar = new CustomScrollbar();
					scrollbar.Maximum = 10;
					// An arrow press moves the thumb by SmallChange pixels.
					scrollbar.SmallChange = 32;
					scrollbar.Bounds = new Rectangle(340, 20, scrollbar.Width, 320);
					// The owner redraws the thumb by setting the value it scrolled to.
					scrollbar.Scroll += delegate { scrollbar.Value = scrollbar.Value; Console.WriteLine("scroll " + scrollbar.Value); };
					_form.Controls.Add(scrollbar);
					_answer = delegate { return scrollbar.Value.ToString(); };
					break;
				case "frame":
					ShowFrameButtons();
					break;
				case "imageview":
					ShowImageView();
					break;
				case "adapter":
					ShowAdapter();
					break;
			}
		}

		private static Control Add(Control control)
		{
			control.Bounds = new Rectangle(Point.Empty, _form.ClientSize);
			_form.Controls.Add(control);
			return control;
		}

		private static InformationList CellList(params IInformationCell[] cells)
		{
			InformationList list = new InformationList(1, false, false);
			list.SetList(cells);
			return list;
		}

		private static string Quote(string answer)
		{
			return "\"" + answer + "\"";
		}

		/// <summary>
		/// Encodes the drawn signature (not resized, so the header gives the drawn area) and
		/// describes the result.
		/// </summary>
		private static string Encode(SignaturePanel panel)
		{
			if (!panel.HasSignature)
			{
				return "no signature";
			}
			byte[] encoded = null;
			ManualResetEvent done = new ManualResetEvent(false);
			EncodeSignature encoder = new EncodeSignature(panel.GetSignature(), "Signature", false);
			encoder.OnSignatureFinished += delegate(byte[] signature, object key) { encoded = signature; done.Set(); };
			encoder.StartEncode();
			done.WaitOne();
			if (encoded.Length < 20)
			{
				return "encoding failed";
			}
			return string.Format("{0} bytes, top {1} left {2} width {3} height {4} white bits {5} black bits {6}", encoded.Length,
				BitConverter.ToInt32(encoded, 0), BitConverter.ToInt32(encoded, 4), BitConverter.ToInt32(encoded, 8), BitConverter.ToInt32(encoded, 12),
				BitConverter.ToInt16(encoded, 16), BitConverter.ToInt16(encoded, 18));
		}

		/// <summary>
		/// The list search screen builds its Back/Select/Clear menu through a ScreenController,
		/// which only its Initialise (a whole shell with services) fills with a Menu. The example
		/// gives a bare controller a Menu through reflection instead, the smallest setup the code
		/// allows. As in the shell the menu stands at the top of its side, beside the screens (a
		/// sub-menu takes the menu's bounds inside it). Back reveals an empty screen, which ends
		/// the example; Main reveals the controller's initial screen, set the same way to the
		/// list search.
		/// </summary>
		private static void ShowListSearch()
		{
			ScreenController controller = new ScreenController();
			Menu menu = new Menu(controller);
			typeof(ScreenController).GetField("_menuControl", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, menu);
			typeof(ScreenController).GetField("_initialScreen", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, "ListSearch");
			_form.ClientSize = new Size(840, 480);
			menu.Bounds = new Rectangle(720, 0, 120, 480);
			_form.Controls.Add(menu);

			Screen.OnRevealed += delegate(Screen revealed) { revealed.Visible = true; };
			string selected = "nothing selected";
			ListSearchScreen search = (ListSearchScreen)AddScreen(controller, "ListSearch", new ListSearchScreen());
			AddScreen(controller, "Back", new BackScreen()).VisibleChanged += delegate { selected = "Back"; _form.Close(); };

			List<ListSearchResult> items = new List<ListSearchResult>();
			foreach (string item in new string[] { "Brisbane Depot", "Sydney Depot", "Melbourne Warehouse", "Perth Yard", "Darwin Depot", "Adelaide Warehouse" })
			{
				items.Add(new ListSearchResult(new ListItem(items.Count + 1, item), null, string.Empty));
			}
			search.OnSearchItemSelected += delegate(string searchName, ListSearchResult result) { selected = result.ToString(); _form.Close(); };
			search.OnDefaultItemSelected += delegate(string searchName) { selected = "Other"; _form.Close(); };
			search.SetupSearch("Sites", items, "Other", "Back");
			search.Reveal();
			_answer = delegate { return selected; };
		}

		private static Screen AddScreen(ScreenController controller, string name, Screen screen)
		{
			screen.Configure(controller, new ConfigurationSection(name));
			controller.AddScreen(name, screen, true);
			screen.Bounds = new Rectangle(0, 0, 720, 480);
			screen.Visible = false;
			_form.Controls.Add(screen);
			return screen;
		}

		private class BackScreen : Screen
		{
			protected override void RenderForeground(PaintEventArgs e)
			{
			}
		}

		private static void ShowFrameButtons()
		{
			string clicked = "none";
			BorderFrameButton frame = new BorderFrameButton(KeyCodesASCII.None, Color.Yellow, "Note", "Frame", 16);
			frame.Location = new Point(100, 100);
			frame.Click += delegate { clicked = "Frame"; Console.WriteLine("clicked Frame"); };
			_form.Controls.Add(frame);
			BorderDigitalFrameButton digital = new BorderDigitalFrameButton(KeyCodesASCII.None, Color.Lime, Color.Black, 3, "Speed", "123", 16, null);
			digital.Location = new Point(400, 100);
			digital.Click += delegate { clicked = "Digital"; Console.WriteLine("clicked Digital"); };
			_form.Controls.Add(digital);
			_answer = delegate { return "last clicked " + clicked; };
		}

		/// <summary>
		/// An ImageView and an ImageBox over a text whose phone numbers and positions are links;
		/// clicking a link prints it.
		/// </summary>
		private static void ShowImageView()
		{
			Bitmap image = new Bitmap(200, 100);
			using (Graphics g = Graphics.FromImage(image))
			{
				g.Clear(Color.SteelBlue);
				g.DrawString("ImageView", Consts.Fonts["CellHeader"], Brushes.White, 10, 10);
			}
			ImageView view = new ImageView(image);
			view.Location = new Point(10, 10);
			_form.Controls.Add(view);
			ImageBox box = new ImageBox((Bitmap)Consts.Images["Tick"]);
			box.Bounds = new Rectangle(230, 10, 100, 100);
			_form.Controls.Add(box);

			Font font = Consts.Fonts["CellData"];
			HyperLinkTextCell cell = new HyperLinkTextCell(HyperLinkCellType.PhoneNumberAndPosition,
				"Call the depot on 0412 345 678, 98765432 or 412345679, not 12345, or drive to -27.4698 153.0251.",
				font, new Font(font, FontStyle.Underline | FontStyle.Bold), Consts.Brushes["CellData", "White"], Alignment.Left);
			InformationList list = CellList(cell);
			list.Bounds = new Rectangle(10, 130, 700, 220);
			string link = "none";
			list.MouseUp += delegate(object sender, MouseEventArgs e)
			{
				HyperLink hit = cell.HitTest(e.X, e.Y);
				link = "none";
				if (hit.HyperLinkType == HyperLinkTypes.PhoneNumber)
				{
					link = "phone " + hit.PhoneNumber;
				}
				else if (hit.HyperLinkType == HyperLinkTypes.Position)
				{
					link = "position " + hit.Latitude + ", " + hit.Longitude;
				}
				Console.WriteLine("link " + link);
			};
			_form.Controls.Add(list);
			_answer = delegate { return "last link " + link; };
		}

		/// <summary>
		/// A TextInputAdapter bound to the Text of a label held by a provider: the label shows the
		/// provider's value and typed keys are written back through the adapter.
		/// </summary>
		private static void ShowAdapter()
		{
			Label label = new Label();
			label.Text = "ABC123";
			label.Font = Consts.Fonts["InputTextBox"];
			label.ForeColor = Color.White;
			label.Bounds = new Rectangle(10, 60, 700, 50);
			_form.Controls.Add(label);

			VariableProvider provider = new VariableProvider();
			provider["Trailer"] = label;
			TextInputAdapter adapter = new TextInputAdapter();
			adapter.Provider = provider;
			adapter.RefObj = "Trailer";
			adapter.RefObjPropertyName = "Text";
			adapter.OnText += delegate(object sender, string entered) { Console.WriteLine("entered " + entered); };
			_form.KeyDown += delegate(object sender, KeyEventArgs e)
			{
				if (e.KeyCode != Keys.Escape)
				{
					adapter.ConsumeKey(e.KeyCode);
				}
			};
			_answer = delegate { return Quote(adapter.TextValue); };
		}

		private class VariableProvider : IVariableProvider
		{
			private Dictionary<string, object> _variables = new Dictionary<string, object>();

			public object this[string variableName]
			{
				get { return _variables[variableName]; }
				set { _variables[variableName] = value; }
			}

			public bool Has(string variableName)
			{
				return _variables.ContainsKey(variableName);
			}
		}
	}
}
