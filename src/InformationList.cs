using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using log4net;
using MelbeMex.Transport.CE.Core;

namespace MelbeMex.Transport.CE.Gui
{
	/// <summary>
	/// Paged list of cells below an optional header, with up to ten number buttons. Down and Up
	/// page through it, keeping a stack of earlier top indexes.
	/// </summary>
	public class InformationList : BaseControl, IScrollableControl
	{
		private static ILog _log = LogManager.GetLogger(typeof (InformationList));
		/// <summary>
		/// The log level flags are read once when the type loads, so later changes to the log4net
		/// configuration are not seen here.
		/// </summary>
		private static readonly bool _logIsDebugEnabled = _log.IsDebugEnabled;
		private static readonly bool _logIsErrorEnabled = _log.IsErrorEnabled;
		private static readonly bool _logIsFatalEnabled = _log.IsFatalEnabled;
		private static readonly bool _logIsInfoEnabled = _log.IsInfoEnabled;
		private static readonly bool _logIsWarnEnabled = _log.IsWarnEnabled;
		/// <summary>
		/// The delegate for the CellSelected event
		/// </summary>
		public delegate void CellEvent(InformationList informationList, IInformationCell informationCell);

		/// <summary>
		/// The number of buttons created by default
		/// </summary>
		private const int NUMBER_BUTTONS_COUNT = 10;

		/// <summary>
		/// Called when a cell is selected
		/// </summary>
		public event CellEvent CellSelected;
		/// <summary>
		/// Called when the shown page changes
		/// </summary>
		public event ScrollableEvent Changed;
		/// <summary>
		/// The constructor with extra value to make it render offscreen
		/// </summary>
		public InformationList(int columns, bool useNumbers, bool spaceEvenly, bool renderOffscreen) : this(columns, useNumbers, spaceEvenly)
		{
			// Runs after the three-argument constructor, so the number buttons already exist.
			_renderOffscreen = renderOffscreen;
		}

		#region Private Variables
		/// <summary>
		/// Whether to use numbers
		/// </summary>
		private bool _useNumbers;
		/// <summary>
		/// Whether to put indices instead of checkboxes
		/// </summary>
		private bool _displayIndex;
		/// <summary>
		/// Whether to display tick images
		/// </summary>
		private bool _useCheckbox;
		/// <summary>
		/// Whether more than one cell can be checked at the one time.
		/// </summary>
		private bool _multiSelect;
		/// <summary>
		/// Whether to space the items out evenly
		/// </summary>
		private bool _spaceEvenly;
		/// <summary>
		/// Whether to automatically check or uncheck cells
		/// </summary>
		private bool _autoCheck = true;
		/// <summary>
		/// The number buttons
		/// </summary>
		private PictureButtonColor[] _numberButtons;
		/// <summary>
		/// The tick image
		/// </summary>
		private Bitmap _tickImage;
		/// <summary>
		/// The header
		/// </summary>
		private IInformationCell[] _header = new IInformationCell[0];
		/// <summary>
		/// The list
		/// </summary>
		private IInformationCell[] _list = new IInformationCell[0];
		/// <summary>
		/// Whether to dispose children when the list is set to null
		/// </summary>
		private bool _disposeChildrenWhenClearing;
		/// <summary>
		/// The stack of page indexes - so scrolling down can remember where it was when values start
		/// </summary>
		private Stack _pageTopIndexes = new Stack();
		/// <summary>
		/// The information cells currently being shown
		/// </summary>
		private ArrayList _currentlyShownCells;
		/// <summary>
		/// The top index of the current page
		/// </summary>
		private int _topIndex;
		/// <summary>
		/// The next index which should be displayed if the "down" button is pressed.
		/// </summary>
		private int _nextPageIndex;
		/// <summary>
		/// The number of columns across the screen.
		/// </summary>
		private int _columns;
		#endregion

		public InformationList(int columns, bool useNumbers, bool spaceEvenly)
		{
			_columns = columns;
			_useNumbers = useNumbers;
			// Even spacing works only with numbers, because the row height divides by the number
			// button count and those buttons exist only when numbers are used.
			_spaceEvenly = spaceEvenly && useNumbers;

			createNumberButtonsIfRequired();
		}

		private void createNumberButtonsIfRequired()
		{
			// Called on every toggle. Existing buttons are reused, never recreated.
			if(_useNumbers == false) return;
			if(_tickImage == null && _useCheckbox)
			{
				_tickImage = Consts.Images["Tick", 128, Color.Black];
			}
			if(_numberButtons == null)
			{
				_numberButtons = new PictureButtonColor[NUMBER_BUTTONS_COUNT];
				for(int index = 0; index < _numberButtons.Length;index++)
				{
					// Labels run 1 to 9 and then 0: index 9 gives (9+1)%10 = 0. Buttons stay
					// hidden until a paint places them.
					PictureButtonColor button = new PictureButtonColor((KeyCodesASCII)(KeyCodesASCII.D0 + ((index+1)%NUMBER_BUTTONS_COUNT)), PictureButtonColor.ButtonColor.Number);
					button.Index = index;
					button.Parent = this;
					button.Visible = false;
					button.Click += new EventHandler(NumberButton_Click);
					_numberButtons[index] = button;
				}
			}
		}

		/// <summary>
		/// Whether to display numbers alongside the list or not
		/// </summary>
		public bool UseNumbers
		{
			get{ return _useNumbers;}
			set
			{
				if(_useNumbers != value)
				{
					_useNumbers = value;
					createNumberButtonsIfRequired();
					SafeInvalidate();
				}
			}
		}

		/// <summary>
		/// Whether to display the index or not.
		/// (Doesn't apply unless <c>UseCheckBoxes</c> is also set to false.
		/// </summary>
		public bool DisplayIndex
		{
			get{ return _displayIndex;}
			set
			{
				if(_displayIndex != value)
				{
					_displayIndex = value;
					createNumberButtonsIfRequired();
					SafeInvalidate();
				}
			}
		}

		/// <summary>
		/// Whether to display check boxes alongside the list or not
		/// </summary>
		public bool UseCheckBoxes
		{
			get{ return _useCheckbox;}
			set
			{
				if(_useCheckbox != value)
				{
					_useCheckbox = value;
					// Tick boxes are drawn on the number buttons, so this also switches numbers on
					// or off.
					_useNumbers = value;
					createNumberButtonsIfRequired();

					SafeInvalidate();
				}
			}
		}
		/// <summary>
		/// Whether more than once item can be selected at the same time or not.
		/// </summary>
		public bool MultiSelect
		{
			get{ return _multiSelect;}
			set
			{
				if(_multiSelect != value)
				{
					_multiSelect = value;
				}
			}
		}
		/// <summary>
		/// Whether it is automatically checked or not
		/// </summary>
		public bool AutoCheck
		{
			get{ return _autoCheck;}
			set{ _autoCheck = value;}
		}
		/// <summary>
		/// The auto-check "number buttons" on click
		/// </summary>
		private void NumberButton_Click(object sender, EventArgs e)
		{
			// The cell is toggled only with tick boxes and AutoCheck on. CellSelected is raised
			// either way.
			if(_useCheckbox && _autoCheck)
			{
				PictureButton button = (PictureButton)sender;
				// UserTag is set during paint to the cell the button stands for.
				IInformationCell cell = (IInformationCell)button.UserTag;
				cell.Checked = !cell.Checked;
				if(cell.Checked)
				{
					button.ImageButton = _tickImage;
				}
				else
				{
					button.ImageButton = null;
				}
				// Single select clears every other checked cell in the whole list, including cells
				// on other pages, and removes the ticks from the other buttons.
				if(_multiSelect == false)
				{
					foreach(IInformationCell otherCell in _list)
					{
						if(!otherCell.Equals(cell) && otherCell.Checked)
						{
							otherCell.Checked = false;
						}
					}
					foreach(PictureButton otherButton in _numberButtons)
					{
						if(otherButton.Index != button.Index)
						{
							otherButton.ImageButton = null;
						}
					}
				}
			}
			if(CellSelected != null)
			{
				CellSelected(this, (IInformationCell)((BaseControl)sender).UserTag);
			}
		}
		/// <summary>
		/// Used to change the header
		/// </summary>
		public void SetHeader(IInformationCell[] list)
		{
			if(_header != null)
			{
				for(int index = 0; index < _header.Length;index++)
				{
					// Unsubscribing with a new delegate works because delegates compare by target
					// and method. A null header is accepted, and the subscription is then skipped.
					_header[index].Changed -= new InformationCellMethod(InformationCell_Changed);
				}
			}
			// A null header is kept as an empty one, so the paint has a header to go through.
			_header = list != null ? list : new IInformationCell[0];
			if(_header != null)
			{
				for(int index = 0; index < _header.Length;index++)
				{
					_header[index].Changed += new InformationCellMethod(InformationCell_Changed);
				}
			}
			SafeInvalidate();
		}

		/// <summary>
		/// Used to change the list
		/// </summary>
		public void SetList(IInformationCell[] list)
		{
			if(_list != null)
			{
				for(int index = 0; index < _list.Length;index++)
				{
					_list[index].Changed -= new InformationCellMethod(InformationCell_Changed);
				}
			}
			// The children are disposed while _list still holds the old cells.
			if(_disposeChildrenWhenClearing)
			{
				DisposeChildren();
			}
			_list = list;
			if(_list != null)
			{
				for(int index = 0; index < _list.Length;index++)
				{
					_list[index].Changed += new InformationCellMethod(InformationCell_Changed);
				}
			}
			SafeInvalidate();
		}
		public IInformationCell[] List
		{
			get{ return _list;}
		}

		/// <summary>
		/// Clears the list
		/// </summary>
		public void Clear()
		{
			if(_disposeChildrenWhenClearing)
			{
				DisposeChildren();
			}
			// An empty array rather than null keeps EnableDown and the paint working.
			SetList(new IInformationCell[0]);
		}
		private void InformationCell_Changed(IInformationCell informationCell)
		{
			// Changes on a hidden list are ignored. Otherwise only the cell's last drawn area is
			// invalidated, not the whole list.
			if(Visible)
			{
				SafeInvoke(new MethodCallInvoker(SafeInvalidateCell), new object[]{informationCell});
			}
		}
		protected void SafeInvalidateCell(object[] arguments)
		{
			IInformationCell cell = (IInformationCell)arguments[0];
			if(cell != null)
			{
				UnsafeInvalidate(cell.LastBounds);
			}
		}

		/// <summary>
		/// Used to change the list, sets the <c>InformationCells</c> for the items in list.
		/// </summary>
		public void SetList(IInformationCellSource[] list)
		{
			// Unlike the other overload, list must not be null here.
			IInformationCell[] array = new IInformationCell[list.Length];
			for(int index = 0; index < list.Length;index++)
			{
				array[index] = list[index].InformationCell;
			}
			SetList(array);
		}

		protected override void RenderForeground(PaintEventArgs e)
		{
			// With a null list nothing is drawn, and the number buttons keep their previous
			// visibility.
			if(_list == null) return;

			_currentlyShownCells = new ArrayList();
			
			bool[] usedNumberButtons = null;
			int availableWidth = Width;
			if(_useNumbers == true)
			{
				usedNumberButtons = new bool[NUMBER_BUTTONS_COUNT];
				// Every row gives up the width of the first number button, so all buttons are
				// expected to share that width.
				availableWidth -= _numberButtons[0].Width;
			}


			//rectangle of the current space available.
			Rectangle draw = new Rectangle(0,0,Width,0);

			//Size of the current entry
			Size currentSize;
			Rectangle drawRect;
			/*
			 * Do the header
			 */
			foreach(IInformationCell cell in _header)
			{
				// Header cells are measured against the width left after the number column but
				// drawn across the full width.
				currentSize = cell.MeasureSize(e.Graphics, new Size(availableWidth, Height - draw.Top));
				draw.Height = currentSize.Height;
				drawRect = draw;

				//only render visible cells.
				if(e.ClipRectangle.IntersectsWith(drawRect))
				{
					cell.Draw(e.Graphics, drawRect);
					_currentlyShownCells.Add(cell);
				}

				//move down for next entry.
				draw.Offset(0, draw.Height);
			}//for each cell in header see what the size of it is


			//The vertical point where each column of the list starts.
			int leftImageBounds = draw.Bottom;
			// The list area is split into equal columns by integer division: width 240 with 2
			// columns gives 120.
			draw.Width = Width /_columns;
			/*
			 * Do the list
			 */
			int usedEntries = 0;
			int regularEntries = _list.Length;
			bool first = false;
			int entryIndex = _topIndex;{
				// A top index past the end goes back to 0. A top index equal to the length draws
				// no entries.
				if(_topIndex > _list.Length)
				{
					_topIndex = 0;
					entryIndex = 0;
				}
				
				for(int repeatIndex = _topIndex;repeatIndex<regularEntries;repeatIndex++)
				{
                    currentSize = _list[repeatIndex].MeasureSize(e.Graphics, new Size(availableWidth, Height - draw.Top));
                    draw.Height = currentSize.Height;

                    if (_spaceEvenly)
                    {
                        // Each row is at least the remaining height over the rows per column: 300
                        // px left with 2 columns gives 300 / (10/2) = 60.
                        draw.Height = Math.Max(draw.Height, (Height - leftImageBounds) / (_numberButtons.Length / _columns));
                    }
					// An overflowing row moves to the top of the next column, but only after one
					// entry has been drawn, so the first entry always draws even if too tall. The
					// page ends once the next column would start past the right edge.
					if(draw.Bottom >= Height)
					{
						if(first)
						{
							draw.Y = leftImageBounds;	
							draw.X += draw.Width;
							if(draw.Left >= Width)
							{
								break;
							}
						}
					}

					drawRect = draw;

					bool usedNumber = false;
					if(_useNumbers)
					{
						PictureButtonColor button = null;						
						// The slot index advances only for numbered cells, so an unnumbered cell
						// shares the next cell's button without using it up.
						button = _numberButtons[usedEntries];
						if(_list[repeatIndex].IsNumbered)
						{
							usedNumber = true;
							button.UserTag = _list[repeatIndex];
							button.AlphaColor =_list[repeatIndex].NumberColor;
							if(_useCheckbox)
							{
								if(_list[repeatIndex].Checked)
								{
									button.ImageButton = _tickImage;
								}
								else
								{
									button.ImageButton = null;
								}
							}
							else if(_displayIndex)
							{
								button.TextObject = (repeatIndex + 1).ToString();
							}
							// The row must also fit the button, so the overflow check is repeated
							// with the taller of the two.
							int numberRectangularHeight = Math.Max(button.Height, drawRect.Height);
							if(draw.Top + numberRectangularHeight >= Height)
							{
								if(first)
								{
									draw.Y = leftImageBounds;
									draw.X += draw.Width;
									if(draw.Left >= Width)
									{
										break;
									}
								}
							}

							drawRect = draw;
							if(button.Height < drawRect.Height)
							{
								// A row taller than the button centres it: a 60 px row with a 40
								// px button places it 10 px down.
								button.Location = new Point(drawRect.Left, drawRect.Top + (drawRect.Height - button.Height)/2);
							}
							else
							{
								button.Location = drawRect.Location;
							}
							draw.Height = Math.Max(draw.Height, button.Height);
							drawRect.Height = draw.Height;
						}
						// Every row's content shifts right by a button width, numbered or not,
						// which keeps the columns aligned.
						drawRect.Width -= button.Width;
						drawRect.X += button.Width;
					}
					if(usedNumber)
					{
						usedNumberButtons[usedEntries++] = true;
						
					}

					if(e.ClipRectangle.IntersectsWith(drawRect))
					{
						_list[repeatIndex].Draw(e.Graphics, drawRect);
						_currentlyShownCells.Add(_list[repeatIndex]);
					}
					first = true;

					//move down for next entry.
					draw.Offset(0, draw.Height);		
					entryIndex++;
					// A page holds at most ten numbered entries.
					if(usedEntries >= NUMBER_BUTTONS_COUNT)
					{
						break;
					}
				}
				// entryIndex is the first index not drawn. It becomes the next page's top and the
				// "to" value: top 0 with 7 drawn gives 7.
				if(entryIndex != _nextPageIndex)
				{
					_nextPageIndex = entryIndex;
				}

				// Changed fires on every paint, so the indicator follows the latest layout.
				raiseChanged();
				/*
				 * Always reset the hidden number buttons
				 */
				if(_numberButtons != null)
				{
					for(int repeatIndex = 0; repeatIndex < _numberButtons.Length;repeatIndex++)
					{
						// Buttons not placed in this paint are hidden.
						_numberButtons[repeatIndex].Visible = usedNumberButtons != null && usedNumberButtons[repeatIndex];
					}
				}
				
			}
			
		}
		public void Up()
		{
			// Rows vary in height, so an earlier page start cannot be worked out backwards; it is
			// popped from the stack instead.
			if(_pageTopIndexes.Count > 0)
			{
				_topIndex = (int)_pageTopIndexes.Pop();
				SafeInvalidate();
				raiseChanged();
			}
		}

		private void raiseChanged()
		{
			if(Changed != null)
			{
				Changed(this);
			}
		}

		public void Down()
		{
			// Nothing happens when the last paint drew no entries past the top.
			if(_topIndex != _nextPageIndex)
			{
				_pageTopIndexes.Push(_topIndex);
				_topIndex = _nextPageIndex;
				SafeInvalidate();
				raiseChanged();
			}
		}
		public bool EnableUp{get{ return _topIndex > 0;}}
		/// <summary>
		/// Depends on the index found by the last paint.
		/// </summary>
		public bool EnableDown{get{ return _nextPageIndex < _list.Length;}}
		public string UpText{
			get{ 
				return "5";
			}
		}

		public string DownText
		{
			get
			{
				return "6";
			}
		}

		public string TextFontStyle
		{
			get
			{
				return "Webdings";
			}
		}
		/// <summary>
		/// Whether to dispose children when the list is cleared
		/// </summary>
		public bool DisposeChildrenWhenClearing
		{
			get{ return _disposeChildrenWhenClearing;}
			set
			{ 
				_disposeChildrenWhenClearing = value;
			}
		}

		public int GetNextPageIndex()
		{
			return _nextPageIndex;
		}
		public int GetTopIndex()
		{
			return _topIndex;
		}
		public void SetTopIndex(int topIndex)
		{
			if(_topIndex != topIndex)
			{
				// The page stack is left as it is, so Up afterwards returns to pages pushed
				// earlier.
				_topIndex = topIndex;
				SafeInvalidate();
				raiseChanged();
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Exceptions while detaching the list and header are swallowed so disposal completes.
			// With DisposeChildrenWhenClearing on, SetList also disposes the cells.
			base.Dispose(disposing);
			try
			{
				// The cast picks the IInformationCell[] overload; a bare null would be ambiguous
				// between the two SetList overloads.
				SetList((IInformationCell[])null);
			}
			catch{}
			try
			{
				SetHeader(null);
			}
			catch{}
		}
		/// <summary>
		/// Goes through the list and disposes of the children's resources.
		/// </summary>
		public void DisposeChildren()
		{
			if(_list != null && _list.Length > 0)
			{
				foreach(IInformationCell cell in _list)
				{
					IDisposable disposable = cell as IDisposable;
					if(disposable != null)
					{
						// A cell that throws does not stop the rest from being disposed.
						try
						{
							disposable.Dispose();
						}
						catch{}
					}
				}
			}
		}
	}
}
