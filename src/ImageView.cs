using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace MelbeMex.Transport.CE.Gui
{
	#region ImageView

	/// <summary>
	/// Summary description for ImageView.
	/// </summary>
	public sealed class ImageView : BaseControl
	{
		/// <summary>
		/// Failures while painting are logged through this logger rather than thrown.
		/// </summary>
		private static log4net.ILog _log = log4net.LogManager.GetLogger(typeof(WinCEProcess));

		private Bitmap _image;
		private ImageAttributes _imageAttributes;

		/// <summary/>
		public ImageView(Bitmap image)
		{
			try
			{
				this.Image = image; 
			}
			catch (Exception ex)
			{
				this.Deinit();
				throw ex;
			}
		}

		/// <summary/>
		protected override void Dispose(bool disposing)
		{
			try
			{
				this.Deinit();
			}
			finally
			{
				base.Dispose (disposing);
			}
		}

		/// <summary/>
		private void Deinit()
		{
		}

		#region Image
		/// <summary/>
		public Bitmap Image
		{
			get { return this._image; }
			set
			{ 
				// Only a different reference resizes and repaints; setting the same bitmap again
				// does nothing.
				if (this._image != value)
				{
					this._image = value;
					// The control takes the bitmap's pixel size, so its width and height always
					// follow the image set last.
					base.Width = this._image.Width;
					base.Height = this._image.Height;
					this.Invalidate();
				}
			}
		}
		#endregion

		#region Rendering helpers 

		#region RenderForeground
		/// <summary/>
		protected override void RenderForeground(PaintEventArgs e)
		{
			try
			{
				if (this._image == null)
					return;

				// Created on the first paint and reused on every later paint.
				if (this._imageAttributes == null)
				{
					this._imageAttributes = new ImageAttributes();
				}

				// Drawn at 1:1 from the top-left corner. Source and destination are both the full
				// bitmap, so nothing is scaled or cropped.
				e.Graphics.DrawImage(this._image, new Rectangle(0, 0, this._image.Width, this._image.Height), 0, 0, this._image.Width, this._image.Height, GraphicsUnit.Pixel, this._imageAttributes);
			}
			catch (Exception ex)
			{
				if (_log.IsErrorEnabled)
					_log.ErrorFormat("RenderForeground() Failed {0}", ex.Message);
			}
		}
		#endregion
		#region OnPaintBackground
		// Do nothing cos the background may have been cached and set onto the graphics surface.
		// The alpha of the background needs to be preserved
		/// <summary/>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
		}
		#endregion	

		#endregion
	}

	#endregion

	/// <summary>
	/// Used for hyperlink cells to determine what the type of hyper link is on the specified piec of text
	/// </summary>
	public class HyperLink
	{
		/// <summary>
		/// Every field starts unset. Only the fields that match the constructor used carry meaning
		/// for the link's type.
		/// </summary>
		private HyperLinkTypes _hyperLinkType;
		private string _phoneNumber;
		private double _latitude;
		private double _longitude;
		private object _tag;

		/// <summary>
		/// The type of hyper link to be used in this structure
		/// </summary>
		public HyperLinkTypes HyperLinkType
		{
			get { return this._hyperLinkType; }
			// Internal set lets the cell turn a half-built position link back into plain text
			// after it has been added to a list.
			internal set { this._hyperLinkType = value; }
		}

		/// <summary>
		/// The phone number associated with this hyperlink
		/// </summary>
		public string PhoneNumber
		{
			get { return this._phoneNumber; }
		}

		/// <summary>
		/// The Gps Latitude associated with this hyperlink
		/// </summary>
		public double Latitude
		{
			get { return this._latitude; }
		}

		/// <summary>
		/// The Gps Longitude associated with this hyperlink
		/// </summary>
		public double Longitude
		{
			get { return this._longitude; }
			// Internal set lets the position scan fill in the second coordinate of a link it
			// already created with 0.0.
			internal set{this._longitude = value;}
		}

		/// <summary>
		/// An object that is tagged onto this hyperlink
		/// </summary>
		public object Tag
		{
			get { return this._tag; }
		}

		/// <summary>
		/// New HyperLink
		/// </summary>
		public HyperLink()
		{
			// None marks a word that is drawn in the normal font and is not clickable.
			this._hyperLinkType = HyperLinkTypes.None;
		}

		/// <summary>
		/// New HyperLink Phone Number type will be created
		/// </summary>
		/// <param name="phoneNumber">Phone number associated with this hyperlink</param>
		public HyperLink(string phoneNumber)
		{
			this._hyperLinkType = HyperLinkTypes.PhoneNumber;
			this._phoneNumber = phoneNumber;
		}

		/// <summary>
		/// New HyperLink Position type will be created
		/// </summary>
		/// <param name="latitude">The gps latitude</param>
		/// <param name="longitude">The gps longitude</param>
		public HyperLink(double latitude, double longitude)
		{
			this._hyperLinkType = HyperLinkTypes.Position;
			this._latitude = latitude;
			this._longitude = longitude;
		}

		/// <summary>
		/// New Hyperlink Everything tyoe will be created
		/// </summary>
		/// <param name="tag"></param>
		public HyperLink(object tag)
		{
			// Every word starts with this type, so in a cell whose type matches neither phone
			// numbers nor positions, every word is a link carrying the tag.
			this._hyperLinkType = HyperLinkTypes.Everything;
			this._tag = tag;
		}

	}

	/// <summary>
	/// Cell that contains text and the ability to recognise text that matches a specific HyperlinkCellType
    /// and assignts a hyperlink structure to that object
	/// </summary>
	public class HyperLinkTextCell : MarginedCell
	{
		/// <summary>
		/// Decides which rescans CheckForHighLights runs, and whether HitTest treats the whole cell
		/// as one link.
		/// </summary>
		private HyperLinkCellType _hyperLinkCellType;
		/// <summary>
		/// Text to show on the screen.
		/// </summary>
		protected string _text;
		/// <summary>
		/// Last text.
		/// </summary>
		protected string _lastText;
		/// <summary>
		/// Text to measure.
		/// </summary>
		protected string _measureText;
		/// <summary>
		/// Font for the cell contents.
		/// </summary>
		protected Font _font;
		/// <summary>
		/// The font for the highlights
		/// </summary>
		protected Font _hyperLinkFont;
		/// <summary>
		/// Brush for the cell text.
		/// </summary>
		protected Brush _brush;
		/// <summary>
		/// Brush for the cell background.
		/// </summary>
		protected Brush _backgroundBrush;

		/// <summary>
		/// Cached measured size.
		/// </summary>
		protected Size _cachedMeasuredSize;

		/// <summary>
		/// the list of words currently on this cell.
		/// </summary>
		private System.Collections.Generic.List<string> _words;

		/// <summary>
		/// Stores the index of the words that need new lines.
		/// </summary>
		private System.Collections.Generic.List<int> _newLineWordNumber;

		/// <summary>
		/// Stores the position of the words after they have been layed out in the OnDraw.
		/// </summary>
		private System.Collections.Generic.List<Rectangle> _positions;

		/// <summary>
		/// The information about the hyperlinks.
		/// </summary>
		private System.Collections.Generic.List<HyperLink> _hyperlinks;

		/// <summary>
		/// Top left corner in order to do the HitTest.
		/// </summary>
		private Point _topLeft;

		/// <summary>
		/// The object that has to be tagged onto the hyperlink.
		/// </summary>
		private object _tag;

		/// <summary>
		/// The minimum width
		/// </summary>
		private int _minWidth;
		#region Constructors
		/// <summary>
		/// Creates a cell with text the uses rich highlighting.
		/// </summary>
		/// <param name="hyperLinkCellType"></param>
		/// <param name="text">Text on the cell.</param>
		/// <param name="font">Font for the text on this cell.</param>
		/// <param name="hyperLinkFont">Font for the hyperlinks.</param>
		/// <param name="brush">Brush for the text on this cell.</param>
		/// <param name="alignment">How to align the text within this cell.</param>
		/// <param name="margin">gap above left below and to the right.</param>
		/// <param name="fixedWidth">Width of cell, -1 to auto fit.</param>
		/// <param name="fixedHeight">Height of cell, -1 to auto fit.</param>
		/// <param name="tag">an object that will be tagged onto the hyperlinks</param>
		public HyperLinkTextCell(HyperLinkCellType hyperLinkCellType, string text,
			Font font, Font hyperLinkFont, Brush brush, Alignment alignment, Rectangle margin, int fixedWidth, int fixedHeight, object tag)
			: base(alignment, margin, fixedWidth, fixedHeight)
		{
			// Fields must be set before CheckForHighLights runs, because the split reads _text,
			// _tag and the cell type.
			_hyperLinkCellType = hyperLinkCellType;
			_text = text;
			_font = font;
			_hyperLinkFont = hyperLinkFont;
			_brush = brush;
			_tag = tag;

			// _words, _hyperlinks and _positions are parallel lists. Index i in each describes the
			// same word, and drawing and hit testing depend on that.
			_words = new System.Collections.Generic.List<string>();
			_newLineWordNumber = new System.Collections.Generic.List<int>();
			_positions = new System.Collections.Generic.List<Rectangle>();
			_hyperlinks = new System.Collections.Generic.List<HyperLink>();

			// Builds the word and link lists once from the initial text. Measuring and drawing
			// only read those lists.
			this.CheckForHighLights();
		}
		/// <summary>
		/// Creates a cell with text the uses rich highlighting.
		/// </summary>
		/// <param name="hyperLinkCellType"></param>
		/// <param name="text">Text on the cell.</param>
		/// <param name="font">Font for the text on this cell.</param>
		/// <param name="highLightFont">Font for the hyperlinks.</param>
		/// <param name="brush">Brush for the text on this cell.</param>
		/// <param name="alignment">How to align the text within this cell.</param>
		public HyperLinkTextCell(HyperLinkCellType hyperLinkCellType, string text,
			Font font, Font highLightFont, Brush brush, Alignment alignment)
			:
			this(hyperLinkCellType, text, font, highLightFont, brush, alignment, Rectangle.Empty, -1, -1, null)
		{ }
		/// <summary>
		/// Creates a cell with text the uses rich highlighting.
		/// </summary>
		/// <param name="hyperLinkCellType"></param>
		/// <param name="text">Text on the cell.</param>
		/// <param name="font">Font for the text on this cell.</param>
		/// <param name="hyperLinkFont">Font for the highlights</param>
		/// <param name="brush">Brush for the text on this cell.</param>
		/// <param name="alignment">How to align the text within this cell.</param>
		/// <param name="fixedWidth">Width of cell, -1 to auto fit.</param>
		/// <param name="fixedHeight">Height of cell, -1 to auto fit.</param>
		/// <param name="margin">gap above left below and to the right.</param>
		public HyperLinkTextCell(HyperLinkCellType hyperLinkCellType, string text,
			Font font, Font hyperLinkFont, Brush brush, Alignment alignment, Rectangle margin, int fixedWidth, int fixedHeight)
			:
			this(hyperLinkCellType, text, font, hyperLinkFont, brush, alignment, margin, fixedWidth, fixedHeight, null)
		{ }
		#endregion
		/// <summary>
		/// Creates a cell with text the uses rich highlighting.
		/// </summary>
		/// <param name="hyperLinkCellType"></param>
		/// <param name="text">Text on the cell.</param>
		/// <param name="font">Font for the text on this cell.</param>
		/// <param name="hyperLinkFont">Font for the hyperlinks.</param>
		/// <param name="brush">Brush for the text on this cell.</param>
		/// <param name="alignment">How to align the text within this cell.</param>
		/// <param name="tag">an object that will be tagged onto the hyperlinks</param>
		public HyperLinkTextCell(HyperLinkCellType hyperLinkCellType, string text,
			Font font, Font hyperLinkFont, Brush brush, Alignment alignment, object tag)
			:
			this(hyperLinkCellType, text, font, hyperLinkFont, brush, alignment, Rectangle.Empty, -1, -1, tag)
		{ }

		/// <summary>
		/// Text to show on this cell.
		/// </summary>
		/// <remarks>
		/// When changed the cell is marked as dirty.
		/// </remarks>
		public string Text
		{
			get
			{
				if (_text == null)
				{
					return null;
				}

				// The text is compared with the copy seen last. A change rebuilds the words and
				// raises the change event, even from inside the getter.
				string text = _text.ToString();

				if (text != _lastText)
				{
					_lastText = text;
					// Clearing the cached size forces getSize to measure again on the next layout.
					_cachedMeasuredSize = Size.Empty;
					
					this.CheckForHighLights();

					raiseChanged();
				}

				return text;
			}
			set
			{
				// The comparison goes through the getter, so it may itself rebuild the words
				// before the new value is stored.
				if (this.Text != value)
				{
					_text = value;
					// Same invalidation as the getter, so a new string is always measured again.
					_cachedMeasuredSize = Size.Empty;

					this.CheckForHighLights();

					raiseChanged();
				}
			}
		}

		/// <summary>
		/// Font used to display the string.
		/// </summary>
		public Font Font
		{
			get
			{
				return _font;
			}
			set
			{
				// Compared by reference. An equal but separate Font still counts as a change and
				// clears the cached size.
				if (!object.ReferenceEquals(_font, value))
				{
					_font = value;
					// A new font changes word widths, so the cached layout size must be dropped.
					_cachedMeasuredSize = Size.Empty;
					raiseChanged();
				}
			}
		}

		/// <summary>
		/// Brush used to display the string.
		/// </summary>
		public Brush Brush
		{
			get
			{
				return _brush;
			}
			set
			{
				// Only the colour changes, so the cached size is kept.
				if (!object.ReferenceEquals(_brush, value))
				{
					_brush = value;
					raiseChanged();
				}
			}
		}

		/// <summary>
		/// Brush used to display the background of the cell.
		/// </summary>
		public Brush BackgroundBrush
		{
			get
			{
				return _backgroundBrush;
			}
			set
			{
				if (!object.ReferenceEquals(_backgroundBrush, value))
				{
					_backgroundBrush = value;
					// Rebuilds the word, link and position lists from _text, so the cached size is
					// dropped too and the next draw lays the words out again.
					_cachedMeasuredSize = Size.Empty;
					this.CheckForHighLights();
					raiseChanged();
				}
			}
		}

		/// <summary>
		/// The minimum width of the cell.
		/// </summary>
		public int MinimumWidth
		{
			get { return _minWidth; }
			set
			{
				// Raises the change event but leaves the cached size. A cached measurement keeps
				// its old width until something else clears it.
				if (_minWidth != value)
				{
					_minWidth = value;
					raiseChanged();
				}
			}
		}

		/// <summary>
		/// Checks if the coords passed in are within one of the boundaries for the hyperlink and return the hyperlink structure associated with it.
		/// </summary>
		/// <param name="x">coordinate along the x-axis</param>
		/// <param name="y">coordinate along the y-axis</param>
		/// <returns>hyperlink structure</returns>
		public HyperLink HitTest(int x, int y)
		{
			try
			{
				// In an Everything cell the whole last drawn area is one target, and the first
				// word's link stands for it.
				if (this._hyperLinkCellType == HyperLinkCellType.Everything)
				{
					Rectangle cellSize = this.LastBounds;
					if (cellSize.Contains(x, y))
						return this._hyperlinks[0];
				}
				else
				{
					// Word positions are relative to the layout origin stored by drawCell, so hit
					// testing only lines up after the cell has been drawn at least once.
					x -= _topLeft.X;
					y -= _topLeft.Y;

					// The loop runs over _words and indexes _positions, so it relies on the two
					// lists holding the same number of entries.
					for (int i = 0; i < _words.Count; i ++)
					{
						if (_positions[i].Contains(x,y))
						{
							return this._hyperlinks[i];
						}
					}
				}
			}
			catch {}

			// Callers get a None-type link, never null, when no word was hit.
			return new HyperLink();
		}
		/// <summary>
		/// Gets the size of the cell by calling measureSize and catching the result.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="size"></param>
		/// <returns></returns>
		protected override Size getSize(Graphics g, Size size)
		{
			// Measures only when nothing is cached. Any setter that clears the cache makes the
			// next layout measure again.
			if (_cachedMeasuredSize.IsEmpty) 
			{
				_cachedMeasuredSize = measureSize(g, size);
			}
			return _cachedMeasuredSize;
		}
		/// <summary>
		/// Called to draw the cell.
		/// </summary>
		/// <param name="g">Graphics to draw on.</param>
		/// <param name="bounds">Rectangle given to draw in.</param>
		/// <param name="layoutRectangle">Rectangle returned from measureSize.</param>
		protected override void drawCell(Graphics g, Rectangle bounds, Rectangle layoutRectangle)
		{
            // Stored for HitTest, which subtracts it to turn screen coordinates into word-relative
            // ones.
            _topLeft = layoutRectangle.Location;

			// Render Background
			if (_backgroundBrush != null) 
			{
				g.FillRectangle(_backgroundBrush, layoutRectangle);
			}

			// Now words
			int x;
			int y;

			for (int i = 0; i < _words.Count; i ++)
			{
				// Positions from measureSize are relative to the cell, so the layout origin is
				// added here.
				x = layoutRectangle.X + _positions[i].X;
				y = layoutRectangle.Y + _positions[i].Y;
				// Link words use the hyperlink font with the same brush. This font must match the
				// one used while measuring, or words overlap.
				if (_hyperlinks[i].HyperLinkType == HyperLinkTypes.None)
					g.DrawString(_words[i], _font, _brush, x, y);
				else
				{
					g.DrawString(_words[i], _hyperLinkFont, _brush, x, y);
				}
			}
        }

        /// <summary>
        /// Client can override this method to measure the size of the cell given a maximum size.
        /// </summary>
        /// <param name="g">Graphics to perform any measuring on.</param>
        /// <param name="maxSize">Maximum size of the bounds for drawing.</param>
        /// <returns>Returns the size for the cell.</returns>
        protected override Size measureSize(Graphics g, Size maxSize)
        {
			// This runs before any width is worked out.
			selectAppearance();
            Size measuredSize = System.Drawing.Size.Empty;

			Size layoutSize = maxSize; 
			int layoutWidth = 0;

            // -1 in either fixed dimension means auto-fit.
            if (_fixedWidth == -1 && _fixedHeight == -1)
            {   
				// Only the right margin is taken off. For example, a maxSize width of 200 with a
				// right margin of 10 gives words 190 to wrap in.
				layoutWidth = maxSize.Width - _margin.Right;
            }
            else if (_fixedHeight == -1)
            {
				// Auto size on height so height and width are set in constructor
				layoutWidth = Math.Min(maxSize.Width, _fixedWidth) - _margin.Right;
			}
			else if (_fixedWidth == -1)
			{
				layoutWidth = maxSize.Width - _margin.Right;
			}
			else
			{
				// With both sizes fixed, the fixed width is used as is, without the margin taken
				// off.
				layoutWidth = _fixedWidth;
			}

			// Go through the string
			_positions.Clear();
			int newX = 0;
			int newY = 0;

			int currentRowHeight = 0;

			int minWidth = 0;
			int minHeight = 0;
			int spaceWidth = (int) Math.Ceiling(g.MeasureString(" ", this._font).Width);

			// -1 means there are no more forced breaks. Break numbers are word indices in _words,
			// ascending.
			int nextNewLine = -1;
			int nextNewLineIndex = 0;
			if (_newLineWordNumber.Count > nextNewLineIndex)
			{
				nextNewLine = _newLineWordNumber[nextNewLineIndex];
				nextNewLineIndex ++;
			}
			// Loop through all words
			for (int i = 0; i < _words.Count; i ++)
			{
				// The font chosen here must match the one drawCell uses for the same word.
				if (_hyperlinks[i].HyperLinkType == HyperLinkTypes.None)
					measuredSize = GraphicsHelper.MeasureString(g, _words[i], this._font, layoutWidth);
				else
					measuredSize = GraphicsHelper.MeasureString(g, _words[i], this._hyperLinkFont, layoutWidth);
				// Needs to make sure that the newLine detection happens otherwise it will never move to the next line.
				if (i != nextNewLine && (newX + measuredSize.Width) < layoutWidth)
				{
					// Positions are appended to the list emptied above, so it holds one entry per
					// word, indexed by word number.
					_positions.Add(new Rectangle(newX, newY, measuredSize.Width, measuredSize.Height));
					newX += measuredSize.Width + spaceWidth;
					if (currentRowHeight < measuredSize.Height)
						currentRowHeight = measuredSize.Height;
				}
				else
				{
					// The next row starts below the tallest word of the row just ended.
					newY += currentRowHeight;
					// A word wider than the whole layout still gets its own row at x = 0; it is
					// never split.
					_positions.Add(new Rectangle(0, newY, measuredSize.Width, measuredSize.Height));
					newX = measuredSize.Width + spaceWidth;
					currentRowHeight = measuredSize.Height;
					// The break pointer advances only when this row was forced. A wrap caused by
					// width keeps waiting for the same break index.
					if (i == nextNewLine)
					{
						if (_newLineWordNumber.Count > nextNewLineIndex)
						{
							nextNewLine = _newLineWordNumber[nextNewLineIndex];
							nextNewLineIndex ++;
						}
						else
							nextNewLine = -1;
					}
				}

				if (minWidth < newX)
					minWidth = newX;
				if (minHeight < (newY + currentRowHeight))
					minHeight = (newY + currentRowHeight);
			}

			// The minimum width only applies when it fits inside the wrap width.
			if (minWidth < _minWidth && _minWidth < layoutWidth)
				minWidth = _minWidth;

			if (_fixedWidth == -1 && _fixedHeight == -1)
			{   
				// Auto-fit in both directions: the content extent plus the right and bottom
				// margins.
				measuredSize = new Size((int) Math.Ceiling((double) minWidth + _margin.Right), (int) Math.Ceiling((double) minHeight + _margin.Bottom));  
			}
			else if (_fixedHeight == -1)
			{
				// Auto size on height so height and width are set in constructor
				measuredSize = new Size(Math.Min(_fixedWidth, maxSize.Width), (int) Math.Ceiling((double) minHeight + _margin.Bottom));
			}
			else if (_fixedWidth == -1)
			{
				// Fixed height, with the width taken from the content but never more than offered.
				// No margin is added here.
				measuredSize = new Size((int) Math.Ceiling(Math.Min((double) minWidth, (double) maxSize.Width)), _fixedHeight);
			}
			else
			{
				// Both fixed, each capped by the available size.
				measuredSize = new Size(Math.Min(_fixedWidth, maxSize.Width), Math.Min(_fixedHeight, maxSize.Height));
			}

            return measuredSize;
        }
		#region Private Methods

		/// <summary>
		/// Splits a string so it fits on the given width.
		/// </summary>
		private void CheckForHighLights()
		{
			// All four lists are emptied first, so empty or null text leaves an empty cell with no
			// words, links or positions.
			_words.Clear();
			_newLineWordNumber.Clear();
			_positions.Clear();
			_hyperlinks.Clear();

			if (_text == null || _text.Equals(string.Empty))
				return;
			// First check for new lines
			string [] lines = _text.Split(new char[]{'\n', '\r'});

			// These handle the new lines
			bool firstRound = true;
			string [] words;

			// Go through all lines
			foreach (string line in lines)
			{
				if (firstRound)
				{
					firstRound = false;
				}
				else
				{
					// Records the index of the first word of every line after the first. This is
					// where measureSize forces a new row.
					_newLineWordNumber.Add(_words.Count);
				}

				// Only single spaces separate words. Double spaces produce empty words, which
				// still take a slot in every list.
				words = line.Split(new char[]{' '});

				// Go through the whole line
				foreach (string word in words)
				{
					_words.Add(word);
					// Every word starts with a tag link. The phone and position passes below
					// replace these with None or specific links.
					_hyperlinks.Add(new HyperLink(_tag));
				}
			}

            // Phone numbers are found before positions, so the position pass can see phone links
            // and leave them alone.
            if ((this._hyperLinkCellType == HyperLinkCellType.PhoneNumber) || (this._hyperLinkCellType == HyperLinkCellType.PhoneNumberAndPosition))
                this.CheckForPhoneNumbers();
            if ((this._hyperLinkCellType == HyperLinkCellType.Position) || (this._hyperLinkCellType == HyperLinkCellType.PhoneNumberAndPosition))
                this.CheckForPositions();
		}
		/// <summary>
		/// Checks for phone numbers/phone numbers with puncuation and gives them a hyperlink structure, it also checks if the phone number has a zero in flront of it
        /// or if it doesnt and it is 9 digits long then it adds a zero onto the phone number for the hyperlink structure
		/// </summary>
		private void CheckForPhoneNumbers()
		{
			// A new word list is built beside the old one, because merging digit groups changes
			// the word count and every break index.
			string [] lines = _words.ToArray();
			System.Collections.Generic.List<string> words = new System.Collections.Generic.List<string>();
			System.Collections.Generic.List<HyperLink> hyperLinks = new System.Collections.Generic.List<HyperLink>();
			System.Collections.Generic.List<int> newLineWordNumber = new System.Collections.Generic.List<int>();
			// These handle the new lines
			int nextNewLine = -1;
			int nextNewLineIndex = 0;
			if (_newLineWordNumber.Count > nextNewLineIndex)
			{
				nextNewLine = _newLineWordNumber[nextNewLineIndex];
				nextNewLineIndex ++;
			}

			string word;
			string currentNumber = string.Empty;
			// True while digit words are being collected into currentNumber.
			bool firstNumber = false;
			for (int i = 0; i < lines.Length; i ++)
			{
                // Check if we need a new line here against the original
				// Here cos we are checking for a new line in the words we are adding not the original...
				if (i == nextNewLine && !firstNumber)
				{
					// Add a new number because it's a new line
					newLineWordNumber.Add(words.Count);

					if (_newLineWordNumber.Count > nextNewLineIndex)
					{
						nextNewLine = _newLineWordNumber[nextNewLineIndex];
						nextNewLineIndex ++;
					}
					else
						nextNewLine = -1;
				}

				word = lines[i];
				// Consecutive whole-number words join into one. For example, "1234" and "5678"
				// become "12345678". Each part must parse as an int on its own.
				if (IsTextANumber((string) word))
				{
					currentNumber = string.Format("{0}{1}", currentNumber,word.Trim());
					firstNumber = true;
				}
				else if (IsTextANumberWithPuncuation((string) word))
				{
					// A trailing ',' or '.' ends the number. The digits before it join the
					// collected number.
					currentNumber = string.Format("{0}{1}", currentNumber, ((string)word).Substring(0, ((string)word).Length - 1).Trim());

					IsNumberAPhoneNumber isPhoneNumber = IsPhoneNumber(currentNumber.ToString());
					if (isPhoneNumber == IsNumberAPhoneNumber.Yes || isPhoneNumber == IsNumberAPhoneNumber.AddZeroToFront)
					{
						// Nine digits gain a leading zero. For example, "123456789" becomes
						// "0123456789".
						if (isPhoneNumber == IsNumberAPhoneNumber.AddZeroToFront)
							currentNumber = string.Format("0{0}", currentNumber);
						// IF it is the correct length to be a phone number eg includes the area code
						hyperLinks.Add(new HyperLink(currentNumber));
						words.Add(currentNumber);

						// The punctuation mark becomes its own word with no link, so only the
						// digits are clickable.
						words.Add(((string) word).Substring(((string) word).Length - 1));
						hyperLinks.Add(new HyperLink());
					}
					else
					{
						hyperLinks.Add(new HyperLink());
						// This makes sure that we get the full phone number if it isnt one
						currentNumber = string.Format("{0}{1}", currentNumber, ((string) word)[((string) word).Length - 1]);
						words.Add(currentNumber);
					}

					// Re-set the variables
					currentNumber = string.Empty;
					// Add a new line if it's a new number
					if (nextNewLine != -1 && i >= nextNewLine)
					{
						if (firstNumber)
						{
							// A break held back at this or an earlier word of the number is
							// recorded after the number's words, so the next line starts after them.
							newLineWordNumber.Add(words.Count);
						
							if (_newLineWordNumber.Count > nextNewLineIndex)
							{
								nextNewLine = _newLineWordNumber[nextNewLineIndex];
								nextNewLineIndex ++;
							}
							else
								nextNewLine = -1;
						}
					}
					firstNumber = false;
				}
				else
				{
					// Just add it as normal since it's not a number
					if (firstNumber)
					{
						// A non-number word closes any open group, and the group is judged by its
						// total length.
						IsNumberAPhoneNumber isPhoneNumber = IsPhoneNumber(currentNumber.ToString());
						if (isPhoneNumber == IsNumberAPhoneNumber.Yes || isPhoneNumber == IsNumberAPhoneNumber.AddZeroToFront)
						{
							if (isPhoneNumber == IsNumberAPhoneNumber.AddZeroToFront)
								currentNumber = string.Format("0{0}", currentNumber);
							hyperLinks.Add(new HyperLink(currentNumber));
						}
						else
						{
							hyperLinks.Add(new HyperLink());
						}
						// The merged number is added ahead of the word that ended it, keeping the
						// original order.
						words.Add(currentNumber);

						currentNumber = string.Empty;
						// Add a new line if it's a new number
						if (nextNewLine != -1 && i >= nextNewLine)
						{
							newLineWordNumber.Add(words.Count);
						
							if (_newLineWordNumber.Count > nextNewLineIndex)
							{
								nextNewLine = _newLineWordNumber[nextNewLineIndex];
								nextNewLineIndex ++;
							}
							else
								nextNewLine = -1;
						}
						firstNumber = false;
					}
					// The non-number word itself always gets a None link here, including words
					// that had a tag link before.
					words.Add(word);
					hyperLinks.Add(new HyperLink());
				}
			}

			// Text that ends inside a number still has that number closed off and added.
			if (firstNumber)
			{
				IsNumberAPhoneNumber isPhoneNumber = IsPhoneNumber(currentNumber.ToString());
				if (isPhoneNumber == IsNumberAPhoneNumber.Yes || isPhoneNumber == IsNumberAPhoneNumber.AddZeroToFront)
				{
					if (isPhoneNumber == IsNumberAPhoneNumber.AddZeroToFront)
						currentNumber = string.Format("0{0}", currentNumber);
					hyperLinks.Add(new HyperLink(currentNumber));
				}
				else
				{
					hyperLinks.Add(new HyperLink());
				}
				words.Add(currentNumber);
			}

			// Re-set this classes variables
			this._words = words;
			this._hyperlinks = hyperLinks;
			this._newLineWordNumber = newLineWordNumber;
		}
		/// <summary>
		/// Checks if any of the words in the text is a number
		/// </summary>
		/// <param name="word">the word on which the test is done to see if it is a number</param>
		/// <returns>true if the word is a number, false if the word is not a number</returns>
		private bool IsTextANumber(string word)
		{
			try
			{
				// int.Parse applies int's range and the current culture, so a digit group too long
				// for an int does not count as a number.
				int.Parse((string) word);
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Checks if any of the words containing puncuation at the end is a number
		/// </summary>
		/// <param name="word">the word on which the test is done to see if it is a number</param>
		/// <returns>true if the word is a number, false if the word is not a number</returns>
		private bool IsTextANumberWithPuncuation(string word)
		{
			try
			{
				// Only one trailing ',' or '.' is allowed. An empty word throws on indexing and
				// counts as no match.
				if (word[word.Length - 1] == ',' || word[word.Length - 1] == '.')
				{
					string number = word.Substring(0, word.Length - 1);
					int.Parse(number);
					return true;
				}
			}
			catch {}
			return false;
		}

		private enum IsNumberAPhoneNumber
		{
			Yes,
			AddZeroToFront,
			No
		}

		/// <summary>
		/// Checks if the number passed in has the length of a phone number
		/// </summary>
		/// <param name="currentNumber">Number to be tested</param>
		/// <returns>Depending of the result returns the correct enumeration</returns>
		private IsNumberAPhoneNumber IsPhoneNumber(string currentNumber)
		{
			// Decided by length alone. 8 or 10 characters link as is, 9 gets a leading zero, and
			// anything else is not a link.
			if (currentNumber.Length == 8 || currentNumber.Length == 10)
			{
				// The full phone number is 10 digits without the country code not included as an option
				// parsing the text to check afterwards doesnt work, garmin seem to round the phone numbers
				// seven digit numbers have a 3 digit prefix (area code)
				return IsNumberAPhoneNumber.Yes;
			}
			else if (currentNumber.Length == 9)
			{
                // Garmins strip the numbers so if we get a 9 digit number we make it 10 by inserting a 0 at the beginning of it
				return IsNumberAPhoneNumber.AddZeroToFront;
			}
			return IsNumberAPhoneNumber.No;
		}
		/// <summary>
		/// Checks for position text(lattitude and longitude), it then gives this words a hyberlink structure that provides the positions
        /// of the lattitude and longitude
		/// </summary>
		private void CheckForPositions()
		{
			// This pass reads _hyperlinks by the same index as _words, so it must run on lists the
			// phone pass left in step.
			string [] lines = _words.ToArray();
			System.Collections.Generic.List<string> words = new System.Collections.Generic.List<string>();
			System.Collections.Generic.List<HyperLink> hyperLinks = new System.Collections.Generic.List<HyperLink>();
			System.Collections.Generic.List<int> newLineWordNumber = new System.Collections.Generic.List<int>();
			// These handle the new lines
			int nextNewLine = -1;
			int nextNewLineIndex = 0;
			if (_newLineWordNumber.Count > nextNewLineIndex)
			{
				nextNewLine = _newLineWordNumber[nextNewLineIndex];
				nextNewLineIndex ++;
			}

			string word = string.Empty;
			HyperLink currentPositionLink = null;
			// Coordinates are expected in pairs: a latitude first, then a longitude.
			bool latitude = true;

			for (int i = 0; i < lines.Length; i ++)
			{
				if (i == nextNewLine)
				{
					newLineWordNumber.Add(words.Count);

					if (_newLineWordNumber.Count > nextNewLineIndex)
					{
						nextNewLine = _newLineWordNumber[nextNewLineIndex];
						nextNewLineIndex ++;
					}
					else
						nextNewLine = -1;
				}

				word = lines[i];
				// Phone links pass through unchanged, and they break any pair that has been
				// started.
				if (_hyperlinks[i].HyperLinkType == HyperLinkTypes.PhoneNumber)
				{
					// The word has already been structured as a phone number
                    words.Add(word);
					hyperLinks.Add(_hyperlinks[i]);
					if (currentPositionLink != null)
					{
						// The half-built link is already in the list, so changing its type turns
						// that word back into plain text.
						currentPositionLink.HyperLinkType = HyperLinkTypes.None;
						currentPositionLink = null;
						latitude = true;
					}
				}
				else if (IsTextACoordinate(word, latitude))
				{
					if (currentPositionLink != null)
					{
						// Stored on the first link too, but the pair's clickable link for the
						// second word is a fresh copy.
						currentPositionLink.Longitude = double.Parse(word);
						words.Add(word);
						hyperLinks.Add(new HyperLink(currentPositionLink.Latitude, currentPositionLink.Longitude));
						currentPositionLink = null;
						latitude = true;
					}
					else
					{
						words.Add(word);
						// Longitude stays 0.0 until a second word completes the pair.
						currentPositionLink = new HyperLink(double.Parse(word), 0.0);
						hyperLinks.Add(currentPositionLink);
						latitude = false;
					}
				}
				else if (IsTextACoordinateWithPuncuation(word, latitude))
				{
					// Trim matters because the text between the number and the punctuation is
					// parsed again.
					string test = word.Substring(0, word.Length - 1).Trim();
					if (currentPositionLink != null)
					{
						currentPositionLink.Longitude = double.Parse(test);
						words.Add(test);
						hyperLinks.Add(new HyperLink(currentPositionLink.Latitude, currentPositionLink.Longitude));
						currentPositionLink = null;
						latitude = true;
					}
					else
					{
						words.Add(test);
						currentPositionLink = new HyperLink(double.Parse(test), 0.0);
						hyperLinks.Add(currentPositionLink);
						latitude = false;
					}
					// The punctuation becomes its own plain word after the coordinate.
					words.Add(word.Substring(word.Length - 1));
					hyperLinks.Add(new HyperLink());
				}
				else
				{
                    words.Add(word);
					hyperLinks.Add(new HyperLink());
				}
			}

			// A latitude left without a longitude at the end of the text is shown as plain text.
			if (currentPositionLink != null)
				currentPositionLink.HyperLinkType = HyperLinkTypes.None;

            // Re-set this classes variables
			this._words = words;
			this._hyperlinks = hyperLinks;
			this._newLineWordNumber = newLineWordNumber;
		}
		/// <summary>
		/// This checks the text to see if it is a valid latitude or longitude text
		/// </summary>
		/// <param name="word">The word that is to be checked</param>
		/// <param name="latitude">True if it is checking if the text is a latitude else false</param>
		/// <returns></returns>
		private bool IsTextACoordinate(string word, bool latitude)
		{
			try
			{
				// double.Parse uses the current culture, so the decimal separator depends on
				// device settings. Any parse failure counts as no match.
				return ValidateCoordinate(double.Parse(word), latitude); 
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// This checks the text with puncuation to see if it is a valid latitude or longitude text
		/// </summary>
		/// <param name="word">The word that is to be checked</param>
		/// <param name="latitude">True if it is checking if the text is a latitude else false</param>
		/// <returns></returns>
		private bool IsTextACoordinateWithPuncuation(string word, bool latitude)
		{
			try
			{
				if (word[word.Length - 1] == ',' || word[word.Length - 1] == '.')
				{
					string number = word.Substring(0, word.Length - 1);
					return ValidateCoordinate(double.Parse(number), latitude);
				}
			}
			catch {}
			return false;
		}
		/// <summary>
		/// Checks if the value of a coordinate could possible be possible
		/// </summary>
		/// <param name="coord">The value sent for checking</param>
		/// <param name="latitude">True if it is checking if the value is a latitude else false</param>
		/// <returns>True if the coordinate is in a specfic range (latitude/longitude) else false</returns>
		private bool ValidateCoordinate(double coord, bool latitude)
		{
			// Both ranges are inclusive: ±90 for latitude and ±180 for longitude.
			if (latitude && coord <= 90.0 && coord >=-90.0)
				return true;
			if (!latitude && coord <= 180.0 && coord >= -180.0)
				return true;

			return false;
		}
        #endregion
	}

	/// <summary>
	/// bResult is true only when text was drawn. x_new and y_new are then the bottom-right of the
	/// drawn text.
	/// </summary>
	public struct ShowTextReturn
	{
		public ShowTextReturn(bool bResult, int x_new, int y_new)
		{
			this.bResult = bResult; 
			this.x_new = x_new;
			this.y_new = y_new;
		}

		public bool bResult;
		public int x_new;
		public int y_new;
	};

	/// <summary/>
	public class GraphicsHelper
	{
		private GraphicsHelper()
		{
		}

		
		/// <summary/>
		public static ShowTextReturn ShowText(Graphics gx, string sText, int x, int y, 
			int fontSize, FontStyle fontStyle, Font font, Brush brush, int x_max)
		{
			ShowTextReturn return_value = new ShowTextReturn(false, 0, 0);
			try
			{ 
				// Empty text, a non-positive size or a missing graphics or font returns a false
				// result without drawing.
				if (gx == null || sText == "" || fontSize <= 0 || font == null)
				{
					return return_value;
				}

				// A start position past the right limit leaves no room, so nothing is drawn.
				if (x_max < x)
				{
					return return_value;
				}

				float dx = 0;
				float dy = 0;
				// A temporary font is built from the template's name with the size and style
				// given, and disposed in the finally block.
				Font font_tmp = new Font(font.Name, fontSize, fontStyle);
				try
				{
					SizeF string_size = gx.MeasureString(sText, font_tmp);
					if (string_size.Width < x_max - x)
					{
						dx = string_size.Width;
					}						
					else
					{
						// Clips to the space left. For example, x = 10, x_max = 40 and a 50-wide
						// string give dx = 30.
						dx = x_max - x;
						string_size = gx.MeasureString(sText, font_tmp);
					}

					dy = string_size.Height;

					// The rectangle's width limits where the text lands.
					gx.DrawString(sText, font_tmp, brush , new RectangleF(x, y, dx, string_size.Height));
				}
				finally
				{
					font_tmp.Dispose();
				}

				return_value.bResult = true;
				// With dx = 30 and x = 10, x_new is 40.
				return_value.x_new = x + Convert.ToInt32(dx);
				return_value.y_new = y + Convert.ToInt32(dy);

				return return_value;
			}
			catch
			{
			}

			return return_value;
		}
		

		/// <summary/>
		public static Size MeasureText(Graphics g, string label, int x, int y, int fontSize, FontStyle fontStyle, Font fontTemplate, int width)
		{
			Size return_value = new Size(0, 0);
			Font font = new Font(fontTemplate.Name, fontSize, fontStyle);
			try
			{
				SizeF string_size = g.MeasureString(label, font);
				// The width is capped at the space to the right of x. The result includes x and y,
				// so it is an end point, not a size.
				if (string_size.Width < width - x)
				{
					return_value.Width = (int) string_size.Width;
				}						
				else
				{
					return_value.Width = width - x;
				}
				return_value.Height = (int) string_size.Height;

				// For example, x = 5, a width limit of 100 and 120 measured give 95, then 100
				// after adding x.
				return_value.Width += x;
				return_value.Height += y;

				return return_value;
			}
			finally
			{
				font.Dispose();
			}
		}


		
		/// <summary/>
		public static Size MeasureString(Graphics g, string[] lines, Font font)
		{
			int w = 0;
			int h = 0;
			// Lines stack vertically. The width is the widest line and the height is the sum of
			// the lines, each rounded up.
			for (int i = 0 ; i < lines.Length ; i++)
			{
				SizeF sz = g.MeasureString(lines[i], font);
				int itemWidth = (int) Math.Ceiling(sz.Width);
				if (itemWidth > w)
					w = itemWidth;
				h += (int) Math.Ceiling(sz.Height);
			}
			return new Size(w, h);
		}



		/// <summary/>
		public static Size MeasureString(Graphics g, string text, Font font, int maxWidth)
		{
			// Explicit line breaks are honoured first. Each line is then wrapped to maxWidth
			// before measuring.
			string[] lines = text.Split(new char[]{'\n', '\r'});
			System.Collections.ArrayList resultingLines = new System.Collections.ArrayList();
			for (int i = 0 ; i < lines.Length ; i++)
			{
				string[] fixedWidth = SplitLinesToWidth(lines[i], g, font, maxWidth);
				foreach (string s in fixedWidth)
					resultingLines.Add(s);
			}
			lines = (string[]) resultingLines.ToArray(typeof(string));
			return MeasureString(g, lines, font);
		}

		/// <summary/>
		public static string[] SplitStringForWidth(Graphics g, string text, Font font, int maxWidth)
		{
			// The array is rebuilt each pass, with line i replaced by its wrapped pieces.
			string[] lines = text.Split(new char[]{'\n', '\r'});

			for (int i = 0 ; i < lines.Length ; i++)
			{
				string[] fixedWidth = SplitLinesToWidth(lines[i], g, font, maxWidth);
				string[] newLines = new string[lines.Length - 1 + fixedWidth.Length];

				int pos = 0;
				for (int j = 0 ; j < i ; j++)
				{
					newLines[pos++] = lines[j];
				}
				for (int j = 0 ; j < fixedWidth.Length; j++)
				{
					newLines[pos++] = fixedWidth[j];
				}
				for (; pos < newLines.Length ; pos ++)
				{
					// Lines after the replaced one shift up by the number of pieces minus one.
					newLines[pos] = lines[pos - fixedWidth.Length + 1];
				}

				// Skips the pieces just inserted, so they are not wrapped again.
				i += fixedWidth.Length - 1;
				lines = newLines;
			}

			return lines;
			
		}

		/// <summary/>
		private static string[] SplitLinesToWidth(string line, Graphics g, Font font, int width)
		{
			System.Collections.ArrayList lines = new System.Collections.ArrayList();
			
			string[] words = line.Split(new char[]{' '});
			// We need to wrap this text to the given width...
			// We could do this much faster using our own font metrics, but we aren't doing this
			// at runtime, and this will work on all fonts...
			for (int i = 0 ; i < words.Length ; i++)
			{
				// Words are added greedily until the measured text is wider than the limit.
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				string lastGood = null;
				int j = i;
				for (; j < words.Length ; j++)
				{
					sb.Append(words[j]);
					// The trailing space is part of what is measured and of the stored line, so
					// each line carries one space at its end.
					sb.Append(' ');
					SizeF sz = g.MeasureString(sb.ToString(), font);
					if (sz.Width <= width)
					{
						lastGood = sb.ToString();
					}
					else
					{
						break;
					}
				}
				// Check if it's the very first word that is wider than the
				// allowed width...
				if (lastGood == null)
				{
					// A single word wider than the limit goes on a line by itself, unwrapped and
					// without the trailing space.
					lastGood = words[i];
				}
				else
				{
					//Skip
					i = j - 1;
				}
				lines.Add(lastGood);
			}
			return (string[]) lines.ToArray(typeof(string));
		}
	}
}
