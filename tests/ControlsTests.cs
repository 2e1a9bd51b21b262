using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using MelbeMex.Sys.Config;
using MelbeMex.Transport.CE.Gui;
using MelbeMex.Transport.CE.Gui.Controls;
using MelbeMex.Transport.CE.Gui.Scrollbar;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;
using Xunit;

namespace MelbeMex.Transport.CE.Tests
{
	/// <summary>
	/// The controls toolkit: each job through the controls as the driver uses them (taps on their
	/// buttons and keys, pen strokes), then the rules of the signature encoding, the list filter,
	/// the questions' limits and answers, and the hyperlink detection. The controls are made on
	/// the shell's window thread; Consts holds the shell's theme.
	/// </summary>
	[Collection("Shell")]
	public class ControlsTests
	{
		private const BindingFlags PRIVATE = BindingFlags.NonPublic | BindingFlags.Instance;

		private readonly ShellFixture _shell;

		public ControlsTests(ShellFixture shell)
		{
			_shell = shell;
		}

		#region Helpers
		private T On<T>(Func<T> call)
		{
			return (T)_shell.Invoke(delegate { return call(); });
		}

		private static T Sized<T>(T control) where T : Control
		{
			control.Bounds = new Rectangle(0, 0, 720, 360);
			return control;
		}

		private static List<PictureButton> Buttons(Control parent, string text)
		{
			List<PictureButton> buttons = new List<PictureButton>();
			foreach (Control child in parent.Controls)
			{
				PictureButton button = child as PictureButton;
				if (button != null && (text == null || text.Equals(button.TextObject)))
				{
					buttons.Add(button);
				}
				buttons.AddRange(Buttons(child, text));
			}
			return buttons;
		}

		/// <summary>
		/// Taps the keys showing these texts, one after the other.
		/// </summary>
		private static void Tap(Control parent, params string[] keys)
		{
			foreach (string key in keys)
			{
				Buttons(parent, key)[0].Press();
			}
		}

		private static void Mouse(Control control, string handler, int x, int y)
		{
			typeof(Control).GetMethod(handler, PRIVATE).Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
		}

		private static Bitmap Drawn(int width, int height, Action<Graphics> draw)
		{
			Bitmap bitmap = new Bitmap(width, height);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				draw(g);
			}
			return bitmap;
		}

		/// <summary>
		/// The control's own drawing, without the shared background and buffer.
		/// </summary>
		private static Bitmap Rendered(Control control)
		{
			return Drawn(control.Width, control.Height, delegate(Graphics g)
			{
				control.GetType().GetMethod("RenderForeground", PRIVATE).Invoke(control, new object[] { new PaintEventArgs(g, control.ClientRectangle) });
			});
		}

		private static byte[] Encode(SignatureBitmap signature, bool resize)
		{
			byte[] encoded = null;
			object encodedKey = null;
			ManualResetEvent done = new ManualResetEvent(false);
			EncodeSignature encoder = new EncodeSignature(signature, "Signature", resize);
			encoder.OnSignatureFinished += delegate(byte[] bytes, object key) { encoded = bytes; encodedKey = key; done.Set(); };
			encoder.StartEncode();
			Assert.True(done.WaitOne(10000));
			Assert.Equal("Signature", encodedKey);
			return encoded;
		}

		/// <summary>
		/// Top, Left, Width, Height, WhiteBits, BlackBits.
		/// </summary>
		private static int[] Header(byte[] encoded)
		{
			return new int[] { BitConverter.ToInt32(encoded, 0), BitConverter.ToInt32(encoded, 4), BitConverter.ToInt32(encoded, 8),
				BitConverter.ToInt32(encoded, 12), BitConverter.ToInt16(encoded, 16), BitConverter.ToInt16(encoded, 18) };
		}

		/// <summary>
		/// One row of pixels made of alternating black and white runs, black first.
		/// </summary>
		private static SignatureBitmap Row(params int[] runs)
		{
			Bitmap bitmap = new Bitmap(runs.Sum(), 1);
			int x = 0;
			for (int i = 0; i < runs.Length; i++)
			{
				for (int j = 0; j < runs[i]; j++)
				{
					bitmap.SetPixel(x++, 0, i % 2 == 0 ? Color.Black : Color.White);
				}
			}
			SignatureBitmap signature = new SignatureBitmap(bitmap);
			signature.ExtremeBottomRight = new Point(bitmap.Width - 1, 0);
			return signature;
		}

		/// <summary>
		/// Reads the packed stream back into runs: a flag bit (0 black, 1 white) and a count of
		/// that colour's width per field, fields of one colour adding up.
		/// </summary>
		private static List<int> Runs(byte[] encoded, int pixels)
		{
			int[] header = Header(encoded);
			List<int> runs = new List<int>();
			int bit = 20 * 8;
			int total = 0;
			bool? last = null;
			while (total < pixels)
			{
				// Zero bits at the end are not written.
				Func<int> read = delegate { int value = bit / 8 < encoded.Length ? (encoded[bit / 8] >> (7 - bit % 8)) & 1 : 0; bit++; return value; };
				bool white = read() == 1;
				int count = 0;
				for (int i = 0; i < (white ? header[4] : header[5]); i++)
				{
					count = count * 2 + read();
				}
				if (last == white)
				{
					runs[runs.Count - 1] += count;
				}
				else
				{
					runs.Add(count);
				}
				last = white;
				total += count;
			}
			return runs;
		}

		private static List<ListSearchResult> Sites()
		{
			List<ListSearchResult> sites = new List<ListSearchResult>();
			foreach (string name in new string[] { "Sydney Depot", "Melbourne Warehouse", "Darwin Depot", "Brisbane Depot" })
			{
				sites.Add(new ListSearchResult(new ListItem(sites.Count + 1, name), null, string.Empty));
			}
			return sites;
		}

		private static string[] Shown(ListSearchScreen search)
		{
			ListCell results = (ListCell)typeof(ListSearchScreen).GetField("_searchResults", PRIVATE).GetValue(search);
			return results.ObjectArray.Select(delegate(object item) { return item.ToString(); }).ToArray();
		}

		private static string Describe(HyperLink link)
		{
			switch (link.HyperLinkType)
			{
				case HyperLinkTypes.PhoneNumber:
					return "phone " + link.PhoneNumber;
				case HyperLinkTypes.Position:
					return "position " + link.Latitude + " " + link.Longitude;
			}
			return link.HyperLinkType.ToString();
		}

		/// <summary>
		/// The links of a phone-and-position cell, as the words they sit on.
		/// </summary>
		private static string[] Links(string text)
		{
			HyperLinkTextCell cell = new HyperLinkTextCell(HyperLinkCellType.PhoneNumberAndPosition, text, SystemFonts.DefaultFont, SystemFonts.DefaultFont, Brushes.White, Alignment.Left);
			List<string> words = (List<string>)typeof(HyperLinkTextCell).GetField("_words", PRIVATE).GetValue(cell);
			List<HyperLink> links = (List<HyperLink>)typeof(HyperLinkTextCell).GetField("_hyperlinks", PRIVATE).GetValue(cell);
			List<string> found = new List<string>();
			for (int i = 0; i < words.Count; i++)
			{
				if (links[i].HyperLinkType != HyperLinkTypes.None)
				{
					found.Add(words[i] + ": " + Describe(links[i]));
				}
			}
			return found.ToArray();
		}

		private class Trailer
		{
			private int _axles;

			public int Axles
			{
				get { return _axles; }
				set { _axles = value; }
			}
		}

		private class Provider : IVariableProvider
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
		#endregion

		#region Jobs
		[Fact]
		public void QuestionsGiveTheAnswersTheDriverTaps()
		{
			string[] answers = On(delegate
			{
				YesNoQuestion yesNo = Sized(new YesNoQuestion("Secured?", true));
				string nothing = yesNo.Answer;
				Buttons(yesNo, null)[0].Press();
				string yes = yesNo.Answer;
				Buttons(yesNo, null)[1].Press();

				NumericQuestion numeric = Sized(new NumericQuestion("Litres?", true));
				Tap(numeric, "1", "2", ".", "5");

				QuantityQuestion quantity = Sized(new QuantityQuestion("Pallets?"));
				Tap(quantity, "+", "+", "-");

				TextQuestion text = Sized(new TextQuestion("Comment?", true));
				Tap(text, "Shift", "H", "I", "Space", "2");

				DateTimeQuestion dateTime = Sized(new DateTimeQuestion("Arrived?"));
				dateTime.Answer = "2024-05-01 06:00:00";
				Tap(dateTime, "+");

				TimeLengthQuestion timeLength = Sized(new TimeLengthQuestion("Unloading?"));
				Tap(timeLength, "+", "+");

				return new string[] { nothing, yes, yesNo.Answer, numeric.Answer, quantity.Answer, text.Answer, dateTime.Answer, timeLength.Answer };
			});

			Assert.Equal(new string[] { "", "Y", "N", "12.5", "1", "Hi 2", "2024-05-02 06:00:00", "60" }, answers);
		}

		[Fact]
		public void SignatureDrawnWithThePenIsEncodedWithItsArea()
		{
			SignaturePanel panel = On(delegate { return Sized(new SignaturePanel("Sign here", true)); });
			SignatureBitmap signature = On(delegate
			{
				Control pad = panel.Controls.OfType<MelbeMex.Transport.Gui.Layout.SignatureControl>().Single();
				Mouse(pad, "OnMouseDown", 50, 40);
				Mouse(pad, "OnMouseMove", 100, 90);
				Mouse(pad, "OnMouseMove", 150, 60);
				Mouse(pad, "OnMouseUp", 150, 60);
				return panel.GetSignature();
			});

			byte[] encoded = Encode(signature, false);
			int[] header = Header(encoded);
			// The pen is 2 pixels wide: the area reaches one pixel before and two after the strokes.
			Assert.Equal(new int[] { 39, 49, 103, 53 }, header.Take(4).ToArray());
			Assert.True(encoded.Length > 20);
			Assert.Equal((header[2] + 1) * (header[3] + 1), Runs(encoded, (header[2] + 1) * (header[3] + 1)).Sum());

			Assert.False(On(delegate { Tap(panel, "Clear"); return panel.HasSignature; }));
		}

		[Fact]
		public void ListSearchFiltersSelectsAndGoesBack()
		{
			ShellFixture.Wait(delegate { return _shell.CurrentScreen != null && _shell.CurrentScreen.Name == "About"; }, 10000);
			string selected = null;
			ListSearchScreen search = On(delegate
			{
				ScreenController controller = (ScreenController)typeof(WinCEProcess).GetField("_screenController", PRIVATE).GetValue(_shell.Process);
				ListSearchScreen screen = new ListSearchScreen();
				screen.Configure(controller, new ConfigurationSection("ListSearch"));
				controller.AddScreen("ListSearch", screen, true);
				_shell.Process.Controls.Add(screen);
				controller.LayoutScreens();
				screen.OnSearchItemSelected += delegate(string name, ListSearchResult result) { selected = name + ": " + result; };
				screen.SetupSearch("Sites", Sites(), "Other", "About");
				controller.RevealScreen("ListSearch");
				return screen;
			});
			Assert.Equal("ListSearch", _shell.CurrentScreen.Name);

			_shell.Press("D");
			_shell.Press("E");
			_shell.Press("P");
			Assert.Equal(new string[] { "Brisbane Depot", "Darwin Depot", "Sydney Depot", "Other" }, On(delegate { return Shown(search); }));

			On(delegate { ((ListCell)typeof(ListSearchScreen).GetField("_searchResults", PRIVATE).GetValue(search)).SelectedIndex = 1; return 0; });
			_shell.Press("Select");
			Assert.Equal("Sites: Darwin Depot", selected);

			_shell.Press("Back");
			Assert.Equal("About", _shell.CurrentScreen.Name);

			// A list cell given no list yet takes the plus key and selects nothing.
			ListCell unfilled = new ListCell(3, Alignment.Left, Rectangle.Empty, 200, -1);
			unfilled.ConsumeKey(Keys.Add);
			Assert.Equal(-1, unfilled.SelectedIndex);
		}

		[Fact]
		public void OtherControlsShowAndChangeTheirValues()
		{
			On(delegate
			{
				// A new limit pulls the slider's value inside it.
				SliderControl slider = new SliderControl();
				slider.Value = 40;
				slider.MaxValue = 30;
				Assert.Equal(30, slider.Value);
				// From 50 to 100 in bars of 10, 100 fills the five bars of the bounds and no more.
				slider.MinValue = 50;
				slider.MaxValue = 100;
				slider.Value = 100;
				Assert.Equal(0, Drawn(200, 15, delegate(Graphics g) { slider.Draw(g, new Rectangle(0, 0, 100, 15)); }).GetPixel(150, 7).A);

				CheckCell check = new CheckCell("Doors locked", Alignment.Left);
				using (Bitmap bitmap = new Bitmap(400, 100))
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					Size size = check.MeasureSize(g, bitmap.Size);
					check.Draw(g, new Rectangle(Point.Empty, size));
				}
				// Only the box is a hit, not the text beside it.
				Assert.True(check.HitTest(5, 5));
				Assert.False(check.HitTest(check.LastBounds.Right - 5, 5));

				// A list without a header shows rows 50 high three to a page of 200. A shorter list
				// set while a later page shows starts again at the top, the rest on the next page.
				InformationList list = new InformationList(1, false, false);
				list.Bounds = new Rectangle(0, 0, 300, 200);
				list.SetHeader(null);
				Func<int, IInformationCell[]> rows = delegate(int count) { return Enumerable.Range(0, count).Select(delegate(int i) { return (IInformationCell)new TextCell("Row " + i, Consts.Fonts["CellData"], Brushes.White, Alignment.Left, Rectangle.Empty, -1, 50); }).ToArray(); };
				using (Bitmap bitmap = new Bitmap(300, 200))
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					Action paint = delegate { typeof(InformationList).GetMethod("RenderForeground", PRIVATE).Invoke(list, new object[] { new PaintEventArgs(g, list.ClientRectangle) }); };
					list.SetList(rows(10));
					paint();
					list.Down();
					paint();
					list.Down();
					paint();
					list.SetList(rows(5));
					paint();
				}
				Assert.Equal(0, list.GetTopIndex());
				Assert.Equal(3, list.GetNextPageIndex());
				Assert.True(list.EnableDown);

				// Dragging the handle up raises the value and reports it on release.
				FaderControl fader = new FaderControl();
				fader.Bounds = new Rectangle(0, 0, 40, 320);
				fader.Maximum = 10;
				fader.Value = 5;
				int reported = -1;
				fader.ValueChanged += delegate { reported = fader.Value; };
				PictureBox handle = fader.Controls.OfType<PictureBox>().Single();
				Mouse(handle, "OnMouseDown", 20, 30);
				Mouse(handle, "OnMouseMove", 20, -100);
				Mouse(handle, "OnMouseUp", 20, -100);
				Assert.True(fader.Value > 5);
				Assert.Equal(fader.Value, reported);
				// From 20 to 100, 100 puts the handle at the top, and dragged to the bottom it gives 20.
				fader.Maximum = 100;
				fader.Minimum = 20;
				fader.Value = 100;
				Assert.Equal(0, handle.Top);
				Mouse(handle, "OnMouseDown", 20, 30);
				Mouse(handle, "OnMouseMove", 20, 1000);
				Mouse(handle, "OnMouseUp", 20, 1000);
				Assert.Equal(20, fader.Value);
				// A tick for each of 0..100 on the 60 pixels of a 120-high fader: painting ends.
				FaderControl dense = new FaderControl();
				dense.TickFrequency = 1;
				Thread painter = new Thread(delegate() { Rendered(dense); });
				painter.IsBackground = true;
				painter.Start();
				Assert.True(painter.Join(10000), "painting the fader does not end");

				SignalStrengthControl signal = new SignalStrengthControl();
				signal.Maximum = 5;
				signal.Value = 4;
				signal.Maximum = 3;
				Assert.Equal(3, signal.Value);

				// The down arrow moves the thumb SmallChange pixels and reports the new value.
				CustomScrollbar scrollbar = new CustomScrollbar();
				scrollbar.Bounds = new Rectangle(0, 0, scrollbar.Width, 320);
				scrollbar.Maximum = 10;
				scrollbar.SmallChange = 48;
				int scrolled = 0;
				scrollbar.Scroll += delegate { scrolled++; };
				Mouse(scrollbar, "OnMouseDown", 5, 315);
				Mouse(scrollbar, "OnMouseUp", 5, 315);
				Assert.Equal(2, scrollbar.Value);
				Assert.Equal(1, scrolled);
				// From 50 to 100, 100 puts the thumb at the bottom; the up arrow moves it 48 of 240 pixels.
				scrollbar.Maximum = 100;
				scrollbar.Minimum = 50;
				scrollbar.Value = 100;
				int redrawn = 0;
				scrollbar.Invalidated += delegate { redrawn++; };
				scrollbar.CreateControl();
				Mouse(scrollbar, "OnMouseDown", 5, 5);
				Mouse(scrollbar, "OnMouseUp", 5, 5);
				Assert.Equal(90, scrollbar.Value);
				// The arrow pressed and released, the thumb pressed and dragged: each redraws the control.
				Mouse(scrollbar, "OnMouseDown", 5, 16 + 192 + 5);
				Mouse(scrollbar, "OnMouseMove", 5, 116);
				Assert.Equal(4, redrawn);

				string clicked = null;
				BorderFrameButton frame = new BorderFrameButton(KeyCodesASCII.None, Color.Yellow, "Note", "Frame", 16);
				frame.Click += delegate { clicked = "Frame"; };
				frame.Press();
				Assert.Equal("Frame", clicked);
				BorderDigitalFrameButton digital = new BorderDigitalFrameButton(KeyCodesASCII.None, Color.Lime, Color.Black, 3, "Speed", "123", 16, null);
				digital.Click += delegate { clicked = "Digital"; };
				digital.Press();
				Assert.Equal("Digital", clicked);

				// A button whose text colours were never set draws its text.
				PictureButton plain = new PictureButton(KeyCodesASCII.None);
				plain.ImagePressed = plain.ImageUnpressed = new Bitmap(100, 60);
				plain.Size = new Size(100, 60);
				plain.TextObject = "OK";
				Bitmap shown = Rendered(plain);
				Assert.Contains(Enumerable.Range(0, 6000), delegate(int i) { return shown.GetPixel(i % 100, i / 100).A > 0; });

				// A new image takes its own corner colour as the transparent one.
				ImageBox box = new ImageBox(Drawn(4, 4, delegate(Graphics g) { g.Clear(Color.Red); }));
				Rendered(box);
				Bitmap marked = Drawn(4, 4, delegate(Graphics g) { g.Clear(Color.White); });
				marked.SetPixel(2, 2, Color.Red);
				box.ImageButton = marked;
				Assert.Equal(Color.Red.ToArgb(), Rendered(box).GetPixel(2, 2).ToArgb());

				// A keypad disabled before it is laid out shows its keys disabled.
				TimePanel time = new TimePanel(new TextBox(), 200, false);
				time.EnableKeyPad = false;
				Sized(time);
				Assert.False(Buttons(time, "1")[0].Enabled);

				// A key typed on a keyboard into the number box leaves its mask as it is.
				MaskedNumberEdit number = new MaskedNumberEdit(4, 0);
				typeof(Control).GetMethod("WndProc", PRIVATE).Invoke(number, new object[] { Message.Create(number.Handle, 0x0102, (IntPtr)'7', IntPtr.Zero) });
				Assert.Equal("____", ((TextBox)number).Text);
				return 0;
			});
		}

		[Fact]
		public void ImageViewTextTurnsNumbersAndPositionsIntoLinks()
		{
			string[] tapped = On(delegate
			{
				HyperLinkTextCell cell = new HyperLinkTextCell(HyperLinkCellType.PhoneNumberAndPosition,
					"Call 0412 345 678 or 98765432, not 12345, or drive to -27.4698 153.0251", Consts.Fonts["CellData"], Consts.Fonts["CellData"], Brushes.White, Alignment.Left);
				using (Bitmap bitmap = new Bitmap(2000, 100))
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					Size size = cell.MeasureSize(g, bitmap.Size);
					cell.Draw(g, new Rectangle(Point.Empty, size));
					// A new background and then a new font lay the words out again.
					cell.BackgroundBrush = Brushes.Navy;
					cell.Draw(g, new Rectangle(Point.Empty, size));
					cell.Font = SystemFonts.DefaultFont;
					cell.Draw(g, new Rectangle(Point.Empty, cell.MeasureSize(g, bitmap.Size)));

					// A number carried onto the next line is joined to it, and the lines still break
					// after it: "Call 0412345678", "now", "Bye".
					HyperLinkTextCell lines = new HyperLinkTextCell(HyperLinkCellType.PhoneNumberAndPosition, "Call 0412 345\n678 now\nBye", Consts.Fonts["CellData"], Consts.Fonts["CellData"], Brushes.White, Alignment.Left);
					lines.Draw(g, new Rectangle(Point.Empty, lines.MeasureSize(g, bitmap.Size)));
					List<Rectangle> rows = (List<Rectangle>)typeof(HyperLinkTextCell).GetField("_positions", PRIVATE).GetValue(lines);
					Assert.Equal(3, rows.Select(delegate(Rectangle row) { return row.Y; }).Distinct().Count());
				}
				// The words stand on one row with a space between each two, one position each.
				List<Rectangle> positions = (List<Rectangle>)typeof(HyperLinkTextCell).GetField("_positions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cell);
				int words = ((List<string>)typeof(HyperLinkTextCell).GetField("_words", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cell)).Count;
				Assert.Equal(words, positions.Count);
				for (int i = 1; i < words; i++)
				{
					Assert.True(positions[i].X > positions[i - 1].Right, "word " + i + " runs into the one before");
				}
				// Taps along the line, keeping each link once.
				List<string> links = new List<string>();
				for (int x = 0; x < 2000; x += 2)
				{
					string link = Describe(cell.HitTest(x, 5));
					if (link != "None" && !links.Contains(link))
					{
						links.Add(link);
					}
				}
				return links.ToArray();
			});

			Assert.Equal(new string[] { "phone 0412345678", "phone 98765432", "position -27.4698 153.0251" }, tapped);
		}

		[Fact]
		public void AdapterShowsTheProvidersValueAndWritesTheEnteredOneBack()
		{
			Trailer trailer = new Trailer();
			trailer.Axles = 3;
			Provider provider = new Provider();
			provider["Trailer"] = trailer;
			TextInputAdapter adapter = new TextInputAdapter();
			adapter.Provider = provider;
			adapter.RefObj = "Trailer";
			adapter.RefObjPropertyName = "Axles";
			string entered = null;
			adapter.OnText += delegate(object sender, string text) { entered = text; };

			Assert.Equal("3", adapter.TextValue);
			adapter.ConsumeKey(Keys.D1);
			adapter.ConsumeKey(Keys.D2);
			adapter.ConsumeKey(Keys.Back);
			Assert.Equal(31, trailer.Axles);
			Assert.Null(entered);
			adapter.ConsumeKey(Keys.Return);
			Assert.Equal("31", entered);

			adapter.RefObjPropertyName = "Missing";
			Assert.Equal(string.Empty, adapter.TextValue);
		}
		#endregion

		#region Rules
		[Fact]
		public void SignatureEncodingChoosesTheSmallestOfFourBitWidths()
		{
			// 5 black and 15 white: black runs average 6 (3 or 4 bits), white 16 (5 or 6 bits);
			// the narrower pair is smallest. Black 0+101, white 1+01111.
			byte[] small = Encode(Row(5, 15), false);
			Assert.Equal(new int[] { 0, 0, 19, 0, 5, 3 }, Header(small));
			Assert.Equal(new byte[] { 0x5B, 0xC0 }, small.Skip(20).ToArray());

			// Two long white runs among short ones: the wider white width (6 bits, runs up to 63)
			// beats 5 bits, which would split each long run in two.
			int[] runs = { 1, 1, 1, 1, 1, 1, 1, 60, 1, 60, 1 };
			byte[] wide = Encode(Row(runs), false);
			Assert.Equal(new int[] { 0, 0, 128, 0, 6, 2 }, Header(wide));
			Assert.Equal(runs, Runs(wide, 129));

			// Resized, the header covers the whole bitmap scaled to the theme's 158 high, or to
			// 490 wide when that is too wide.
			Assert.Equal(new int[] { 0, 0, 316 - 1, 158 - 1 }, Header(Encode(new SignatureBitmap(new Bitmap(400, 200)), true)).Take(4).ToArray());
			Assert.Equal(new int[] { 0, 0, 490 - 1, 98 - 1 }, Header(Encode(new SignatureBitmap(new Bitmap(1000, 200)), true)).Take(4).ToArray());
		}

		[Fact]
		public void ListFilterMatchesAnywhereInAnyCaseAndKeepsTheDefaultLast()
		{
			string[][] shown = On(delegate
			{
				ScreenController controller = (ScreenController)typeof(WinCEProcess).GetField("_screenController", PRIVATE).GetValue(_shell.Process);
				ListSearchScreen search = new ListSearchScreen();
				search.Configure(controller, new ConfigurationSection("ListSearchRules"));
				search.Initialise();
				List<ListSearchResult> sites = Sites();
				sites.Add(new ListSearchResult(new ListItem(9, "Perth Yard"), null, "North"));
				search.SetupSearch("Sites", sites, "Other", "About", true);
				string[] all = Shown(search);
				search.SearchText = "ouse";
				string[] inside = Shown(search);
				search.SearchText = "NORTH";
				string[] tag = Shown(search);
				search.SearchText = "xyz";
				return new string[][] { all, inside, tag, Shown(search) };
			});

			Assert.Equal(new string[] { "Other", "Brisbane Depot", "Darwin Depot", "Melbourne Warehouse", "Perth Yard (North)", "Sydney Depot" }, shown[0]);
			Assert.Equal(new string[] { "Melbourne Warehouse", "Other" }, shown[1]);
			Assert.Equal(new string[] { "Perth Yard (North)", "Other" }, shown[2]);
			Assert.Equal(new string[] { "Other" }, shown[3]);
		}

		[Fact]
		public void QuestionsKeepToTheirLimitsAndAnswerFormats()
		{
			On(delegate
			{
				YesNoQuestion yesNo = new YesNoQuestion("Secured?", false);
				int changes = 0;
				yesNo.OnAnswerChanged += delegate { changes++; };
				yesNo.Answer = "N";
				Assert.Equal("N", yesNo.Answer);
				yesNo.Answer = "yes";
				Assert.Equal("", yesNo.Answer);
				Buttons(yesNo, null)[0].Press();
				Buttons(yesNo, null)[0].Press();
				Assert.Equal("", yesNo.Answer);
				Assert.Equal(2, changes);

				// Four digits before the point and one after; a second point and the fifth digit
				// are refused; the length limit wins over both.
				NumericQuestion numeric = new NumericQuestion("Litres?", false);
				numeric.Digits = 4;
				numeric.DecimalPlaces = 1;
				Tap(numeric, "1", "2", "3", "4", "5", ".", "6", "7", ".");
				Assert.Equal("1234.6", numeric.Answer);
				Tap(numeric, "Delete", "Delete");
				Assert.Equal("1234", numeric.Answer);
				numeric.MaxLength = 5;
				Tap(numeric, ".", "9");
				Assert.Equal("1234.", numeric.Answer);
				numeric.UseDecimalPoint = false;
				Assert.False(Buttons(numeric, ".")[0].Visible);

				QuantityQuestion quantity = new QuantityQuestion("Pallets?");
				quantity.Increment = 5;
				quantity.Answer = "3";
				Tap(quantity, "-");
				Assert.Equal("0", quantity.Answer);
				Tap(quantity, "+", "+");
				Assert.Equal("10", quantity.Answer);
				quantity.Answer = "many";
				Assert.Equal("0", quantity.Answer);

				TextQuestion text = new TextQuestion("Comment?", false);
				text.MaxLength = 3;
				Tap(text, "A", "B", "Shift", "C", "D");
				Assert.Equal("abC", text.Answer);
				Tap(text, "Delete");
				Assert.Equal("ab", text.Answer);

				// The answer is UTC whatever the local zone; a bad answer is local midnight.
				DateTimeQuestion dateTime = new DateTimeQuestion("Arrived?");
				// Unset, the answer of 06:00 shows; its AM/PM key moves it twelve hours and reports it.
				int moved = 0;
				dateTime.OnAnswerChanged += delegate { moved++; };
				Buttons(dateTime, DateTime.Today.ToString("tt"))[0].Press();
				Assert.Equal(DateTime.Today.AddHours(18).ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"), dateTime.Answer);
				Assert.Equal(1, moved);
				dateTime.Answer = "2024-12-31 23:30:00";
				Tap(dateTime, "+");
				Assert.Equal("2025-01-01 23:30:00", dateTime.Answer);
				Buttons(dateTime, "+")[1].Press();
				Buttons(dateTime, "-")[2].Press();
				Assert.Equal("2025-01-02 00:29:00", dateTime.Answer);
				dateTime.Answer = "soon";
				Assert.Equal(DateTime.Today.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"), dateTime.Answer);

				TimeLengthQuestion timeLength = new TimeLengthQuestion("Unloading?");
				timeLength.Answer = "20";
				Tap(timeLength, "-");
				Assert.Equal("0", timeLength.Answer);
				timeLength.Increment = 0;
				Tap(timeLength, "+", "+", "+");
				Assert.Equal("90", timeLength.Answer);
				return 0;
			});
		}

		[Fact]
		public void LayoutsPlaceTheirVisibleCellsByTheirRules()
		{
			On(delegate
			{
				using (Bitmap bitmap = new Bitmap(200, 200))
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					// Flow: cells 60 wide wrap after the second in 100. A row is as tall as its
					// tallest cell, the next row starts below it, and its cells get the height left.
					MarginedCell[] cells = { new MarginedCell(Alignment.Left, Rectangle.Empty, 60, 40), new MarginedCell(Alignment.Left, Rectangle.Empty, 60, 20), new MarginedCell(Alignment.Left, Rectangle.Empty, 60, 70) };
					FlowLayoutManager flow = new FlowLayoutManager(Alignment.TopLeft);
					Array.ForEach(cells, flow.Add);
					flow.Draw(g, new Rectangle(0, 0, 100, 100));
					Assert.Equal(new Rectangle(60, 0, 60, 40), cells[1].LastBounds);
					Assert.Equal(new Rectangle(0, 40, 60, 60), cells[2].LastBounds);
					// Measured, such rows stack the same way: 40 + 70 high.
					FlowLayoutManager controls = new FlowLayoutManager();
					foreach (int height in new int[] { 40, 20, 70 })
					{
						controls.Add(new ControlCell(new Panel { Size = new Size(60, height) }));
					}
					Assert.Equal(new Size(100, 110), controls.MeasureSize(g, new Size(100, 200)));

					// Row, centred: a hidden cell takes no room, so the two others start (100 - 40) / 2
					// down, each centred across.
					MarginedCell[] stacked = { new MarginedCell(Alignment.Left, Rectangle.Empty, 50, 20), new MarginedCell(Alignment.Left, Rectangle.Empty, 50, 40), new MarginedCell(Alignment.Left, Rectangle.Empty, 50, 20) };
					stacked[1].Visible = false;
					RowLayoutManager row = new RowLayoutManager(Alignment.Centre);
					Array.ForEach(stacked, row.Add);
					Size rowSize = row.MeasureSize(g, new Size(100, 100));
					row.Draw(g, new Rectangle(0, 0, 100, 100));
					Assert.Equal(new Rectangle(25, 30, 50, 20), stacked[0].LastBounds);
					Assert.Equal(new Rectangle(25, 50, 50, 20), stacked[2].LastBounds);

					// Measured again after a draw in larger bounds, a layout gives its content's size.
					Assert.Equal(rowSize, row.MeasureSize(g, new Size(100, 100)));
					FlowLayoutManager measured = new FlowLayoutManager(Alignment.TopLeft);
					measured.Add(new MarginedCell(Alignment.Left, Rectangle.Empty, 60, 40));
					Size flowSize = measured.MeasureSize(g, new Size(100, 100));
					measured.Draw(g, new Rectangle(0, 0, 200, 200));
					Assert.Equal(flowSize, measured.MeasureSize(g, new Size(100, 100)));

					// Margins lead by Left and Top and trail by Width and Height: a bare cell
					// measures their sums, a control cell adds them to its control, and a control
					// cell keeps a fixed height beside a fixed width.
					Panel panel = new Panel();
					panel.Size = new Size(40, 30);
					Assert.Equal(new Size(30, 20), new MarginedCell(Alignment.Left, new Rectangle(10, 5, 20, 15), -1, -1).MeasureSize(g, new Size(100, 100)));
					Assert.Equal(new Size(70, 50), new ControlCell(panel, Alignment.Left, new Rectangle(10, 5, 20, 15)).MeasureSize(g, new Size(100, 100)));
					Assert.Equal(new Size(70, 50), new ControlCell(panel, Alignment.Centre, Rectangle.Empty, 70, 50).MeasureSize(g, new Size(100, 100)));
				}

				// A control cell given another control relays out when that one resizes, no longer
				// when the old one does.
				Panel first = new Panel();
				ControlCell swapped = new ControlCell(first);
				swapped.Control = new Panel();
				int changes = 0;
				swapped.Changed += delegate { changes++; };
				first.Width = 50;
				Assert.Equal(0, changes);
				swapped.Control.Width = 50;
				Assert.Equal(1, changes);
				return 0;
			});
		}

		[Fact]
		public void HyperlinksAreEightOrTenDigitsOrCoordinatePairs()
		{
			// Digit groups join; 8 and 10 digits are numbers, 9 get a leading zero; others are text.
			Assert.Equal(new string[] { "0412345678: phone 0412345678", "12345678: phone 12345678", "0412345678: phone 0412345678" },
				Links("0412 345 678 or 12345678 or 412345678 not 1234567 or 12345678901"));
			// A latitude (up to 90) and a longitude (up to 180) in a row make a pair of links; an
			// unpaired or out-of-range value stays text.
			Assert.Equal(new string[] { "-27.5: position -27.5 153.25", "153.25: position -27.5 153.25" }, Links("at -27.5 153.25 then 95.5 10.5"));
			Assert.Empty(Links("lat 45.5"));
		}
		#endregion
	}
}
