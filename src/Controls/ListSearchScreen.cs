/*
 * Lets the user narrow a list of ListSearchResult entries by typing on an on-screen keyboard, then
 * pick one from a menu. SetupSearch needs Configure to have run first, because it fills
 * _searchResults. It sorts the items, adds a default entry (a result with no list item) and shows
 * the full list. Each change to the search text refilters the stored items. The Select menu item
 * raises one of two events, chosen by whether the selected result carries a list item.
 * ListSearchResult's ToString text drives display, sorting and matching alike.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using log4net;

using MelbeMex.Transport.CE.Core;
using MelbeMex.Transport.GenericProtocol.Logistics.Lists;
using MelbeMex.Sys.Location;
using MelbeMex.Sys.Config;

#endregion

namespace MelbeMex.Transport.CE.Gui.Controls
{
	/// <summary>
	/// Screen for searching a list of items using an on-screen keyboard.
	/// </summary>
	public class ListSearchScreen : Screen
	{
		#region Delegates

		/// <summary>
		/// Raised by Select when the chosen result is the default entry, meaning its ListItem is
		/// null.
		/// </summary>
		public delegate void DefaultItemSelected( string searchName );
		public event DefaultItemSelected OnDefaultItemSelected;

		/// <summary>
		/// Raised by Select for any result that carries a list item; it passes that result along.
		/// </summary>
		public delegate void SearchItemSelected( string searchName, ListSearchResult searchResult );
		public event SearchItemSelected OnSearchItemSelected;

		#endregion

		#region Fields

		private ILog _log = LogManager.GetLogger( typeof( ListSearchScreen ) );

		private InformationList _labelList;
		private InformationList _searchListList;
		private TextCell _searchLabel;
		private TextCell _searchItemLabel;
		private ListCell _searchResults;
		private TextBox _searchTextBox;
		private StringTextPanel _textKeyboard;
		private SubMenu _subMenu;
		private PictureButton _upButton;
		private PictureButton _downButton;
		/// <summary>
		/// Position of the last press on the result list, compared in OnMouseUp to tell a tap from
		/// a drag.
		/// </summary>
		private Point _mouseDownPoint;

		/// <summary>
		/// The full sorted set, including the default entry; every filter pass starts from this and
		/// never from the currently shown subset.
		/// </summary>
		List<ListSearchResult> _originalListItems = null;
		private string _searchName = null;
		private string _backScreen = null;
		/// <summary>
		/// Null means no default entry is offered.
		/// </summary>
		private string _defaultItemName;

		#endregion

		#region Constructors

		public ListSearchScreen()
		{
			// Resize can fire before Configure creates the controls, which is why Screen_Resize
			// checks for null.
			this.Resize += new EventHandler( Screen_Resize );
		}

		#endregion

		#region Screen

		public override void Initialise()
		{
			base.Initialise();

			// Starts empty so SearchTextChanged has something to iterate before SetupSearch is
			// called.
			_originalListItems = new List<ListSearchResult>();
		}

		public override void Configure( ScreenController screenController, IConfigSection config )
		{
			base.Configure( screenController, config );

			_labelList = new InformationList( 1, false, false );
			this.Controls.Add( _labelList );
			_labelList.Visible = true;

			// The keyboard panel height is reused as the label row height and as the offset for
			// the scroll buttons.
			int kbHeight = Consts.Ints["PanelTextBoxHeight"];

			// Setup the search label 
			RowLayoutManager row = new RowLayoutManager( Alignment.Left );
			FlowLayoutManager flow = new FlowLayoutManager( Alignment.Left );
			row.Add( flow );

			_searchLabel = new TextCell( "Search:", Consts.Fonts["CellHeader"], Consts.Brushes["CellHeader", "White"], Alignment.Left, new Rectangle( 10, 0, 10, 0 ), 120, kbHeight );
			flow.Add( _searchLabel );

			_searchItemLabel = new TextCell( string.Empty, Consts.Fonts["CellHeader"], new SolidBrush( Color.Black ), Alignment.Left, new Rectangle( 10, 0, 10, 0 ), 550, kbHeight );
			_searchItemLabel.UseFixedSize = true;
			_searchItemLabel.BackgroundBrush = new SolidBrush( Color.White );
			flow.Add( _searchItemLabel );

			_labelList.SetList( new IInformationCell[] { row } );

			// Search list
			_searchListList = new InformationList( 1, false, false );
			_searchListList.MouseDown += new MouseEventHandler( OnMouseDown );
			_searchListList.MouseUp += new MouseEventHandler( OnMouseUp );
			this.Controls.Add( _searchListList );
			_searchListList.Visible = true;

			row = new RowLayoutManager( Alignment.Left );
			flow = new FlowLayoutManager( Alignment.Centre );
			row.Add( flow );

			_searchResults = new ListCell( 4, Alignment.Left, new Rectangle( 2, 2, 2, 2 ), 600, Consts.Ints["MultiLineTextBoxHeight"] );
			flow.Add( _searchResults );

			_searchListList.SetList( new IInformationCell[] { row } );

			// UP and DOWN buttons
			_upButton = new PictureButtonColor( KeyCodesASCII.Up, PictureButtonColor.ButtonColor.Small, "5" );
			_upButton.TextFontStyle = "Webdings";
			_upButton.Click += new EventHandler( UpButton_Click );
			this.Controls.Add( _upButton );

			_downButton = new PictureButtonColor( KeyCodesASCII.Down, PictureButtonColor.ButtonColor.Small, "6" );
			_downButton.TextFontStyle = "Webdings";
			_downButton.Click += new EventHandler( DownButton_Click );
			this.Controls.Add( _downButton );

			int buttonHeight = _upButton.Height;

			// Right-aligns the square buttons to x = 680, so a button 40 high sits at x 640.
			int buttonX = 680 - buttonHeight;
			// Up sits just below the label row, and Down goes directly beneath it with a 2 px gap.
			int buttonY = kbHeight + DEFAULT_Y_START + 2;
			_upButton.Location = new Point( buttonX, buttonY );
			buttonY += buttonHeight + 2;
			_downButton.Location = new Point( buttonX, buttonY );

			// Input

			_searchTextBox = new TextBox();
			_searchTextBox.Multiline = true;

			_searchTextBox.TextChanged += new EventHandler( SearchTextChanged );

			// The keyboard types into _searchTextBox, whose TextChanged event drives the
			// filtering.
			_textKeyboard = new StringTextPanel( _searchTextBox, string.Empty, 540, kbHeight );
			_textKeyboard.UseShift = false;

			this.Controls.Add( _textKeyboard );

			// OnMenuClick matches these items by their names, not by the numbers given here.
			_subMenu = new SubMenu( Name, 6 );
			_subMenu.AddMenuItem( "Back", 1 );
			_subMenu.AddMenuItem( "Select", 2 );
			_subMenu.AddMenuItem( "Clear", 3 );
			_subMenu.OnMenuClick += new SubMenu.SubMenuEvent( OnMenuClick );
			_screenController.AddSubMenu( _subMenu );
		}

		public void SetupSearch( string searchName, List<ListSearchResult> searchItems, string defaultItemName, string backScreen )
		{
			SetupSearch( searchName, searchItems, defaultItemName, backScreen, false );
		}

		/// <summary>
		/// The caller's list is kept and sorted in place, and the default entry is added to it. The
		/// default goes first only when defaultItemFirst is set and the list is non-empty;
		/// otherwise it is appended after sorting. For example, items B and A with default "Other"
		/// become A, B, Other.
		/// </summary>
		public void SetupSearch( string searchName, List<ListSearchResult> searchItems, string defaultItemName, string backScreen, bool defaultItemFirst )
		{
			_searchName = searchName;
			_originalListItems = searchItems;
			_backScreen = backScreen;
			_defaultItemName = defaultItemName;

			_originalListItems.Sort();

			if (_defaultItemName != null)
			{
				if (defaultItemFirst && _originalListItems.Count > 0)
				{
					_originalListItems.Insert(0, new ListSearchResult(_defaultItemName));
				}
				else
				{
					_originalListItems.Add(new ListSearchResult(_defaultItemName));
				}
			}

			// Shows the full list directly, because setting SearchText to an unchanged empty
			// string need not raise TextChanged.
			_searchResults.ObjectArray = _originalListItems.ToArray();
			SearchText = string.Empty;
		}

		protected override void RenderForeground( PaintEventArgs e )
		{
		}

		/// <summary>
		/// Stacks the label row at DEFAULT_Y_START, then the result list 10 px below it, then the
		/// keyboard, which fills the remaining client height.
		/// </summary>
		private void Screen_Resize( object sender, EventArgs e )
		{
			if ( _labelList == null )
			{
				return;
			}

			int kbHeight = Consts.Ints["PanelTextBoxHeight"];
			int listHeight = Consts.Ints["MultiLineTextBoxHeight"];

			Rectangle r = this.ClientRectangle;
			r.Y = DEFAULT_Y_START;
			r.Height = kbHeight;
			_labelList.Bounds = r;

			Rectangle listRect = this.ClientRectangle;
			listRect.X = 10;
			listRect.Y = r.Bottom + 10;
			listRect.Height = listHeight;
			listRect.Width = 600;

			_searchListList.Bounds = listRect;

			Rectangle keyboardRect = this.ClientRectangle;
			keyboardRect.Y = listRect.Bottom + 10;
			// Shrinks the height by the keyboard's top so its bottom edge meets the bottom of the
			// client area.
			keyboardRect.Height -= keyboardRect.Y;

			_textKeyboard.Bounds = keyboardRect;
			_searchTextBox.TextAlign = HorizontalAlignment.Left;
		}

		private void SearchTextChanged( object sender, EventArgs e )
		{
			_searchItemLabel.Text = _searchTextBox.Text;

			List<ListSearchResult> searchItems = new List<ListSearchResult>();
			// Both sides are uppercased, so matching ignores case; an empty search matches every
			// item because IndexOf("") returns 0.
			string searchText = _searchTextBox.Text.ToUpper();
			bool hasDefaultItem = false;
			foreach ( ListSearchResult sitem in _originalListItems )
			{
				if ( sitem.ToString().ToUpper().IndexOf( searchText ) != -1 )
				{
					searchItems.Add( sitem );
					// Records whether the default entry already matched, so it is not added a
					// second time below.
					if ( sitem.ListItem == null )
					{
						hasDefaultItem = true;
					}
				}
			}

			// The default entry always stays offered, placed last, even when the typed text
			// excludes it.
			if ( !hasDefaultItem && _defaultItemName != null )
			{
				searchItems.Add( new ListSearchResult( _defaultItemName ) );
			}
			_searchResults.ObjectArray = searchItems.ToArray();
		}

		private void OnMenuClick( string name )
		{
			try
			{
				if ( name.Equals( "Back" ) )
				{
					_screenController.RevealScreen( _backScreen );
				}
				if ( name.Equals( "Select" ) )
				{
					// With nothing selected, Select does nothing.
					ListSearchResult searchResult = _searchResults.SelectedObject as ListSearchResult;
					if ( searchResult != null )
					{
						if ( searchResult.ListItem == null )
						{
							if ( OnDefaultItemSelected != null )
							{
								OnDefaultItemSelected( _searchName );
							}
						}
						else
						{
							if ( OnSearchItemSelected != null )
							{
								OnSearchItemSelected( _searchName, searchResult );
							}
						}
					}
				}
				if ( name.Equals( "Clear" ) )
				{
					SearchText = string.Empty;
				}
			}
			catch ( Exception ex )
			{
				// An exception from a subscriber or from screen navigation is logged and
				// swallowed, so the menu keeps working.
				_log.Error( string.Format( "Error handling menu command {0}", name ), ex );
			}
		}

		private void DownButton_Click(object sender, EventArgs e)
		{
			// Does nothing without a selection and stops at the last entry.
			if (_searchResults.SelectedIndex != -1)
			{
				if (_searchResults.SelectedIndex < _searchResults.ObjectArray.Length - 1)
				{
					_searchResults.SelectedIndex += 1; 
				}
			}
		}

		private void UpButton_Click(object sender, EventArgs e)
		{
			// Stops at the first entry; no selection (-1) is also ignored.
			if (_searchResults.SelectedIndex > 0)
			{
				_searchResults.SelectedIndex -= 1;
			}
		}
		#endregion

		private void OnMouseDown( object sender, MouseEventArgs e )
		{
			_mouseDownPoint = new Point( e.X, e.Y );
		}

		private void OnMouseUp( object sender, MouseEventArgs e )
		{
			// Movement under 2 px on both axes counts as a tap and is passed to the list as a
			// click; anything larger is ignored.
			if ( Math.Abs( _mouseDownPoint.X - e.X ) < 2 && Math.Abs( _mouseDownPoint.Y - e.Y ) < 2 )
			{
				_searchResults.MouseClick( new InteractiveCellEventArgs( e ) );
			}
		}

		#region Properties

		public string SearchText
		{
			get { return _searchTextBox.Text; }
			set
			{
				_searchTextBox.Text = value;
				// Puts the caret back at the start after text is replaced.
				_searchTextBox.SelectionStart = 0;
			}
		}

		public TextBox SearchTextBox
		{
			get { return _searchTextBox; }
		}

		public string SearchName
		{
			get { return _searchName; }
		}

		#endregion
	}

	/// <summary>
	/// A search entry is either a list item with its list and an optional tag, or a default entry
	/// whose null ListItem marks it and whose tag is its text.
	/// </summary>
	public class ListSearchResult : IComparable<ListSearchResult>
	{

		#region Fields

		private IListItem _listItem;
		private IList _list;
		private string _tag;

		#endregion

		#region ListSearchResult

		public ListSearchResult( IListItem listItem, IList list, string tag )
		{
			_listItem = listItem;
			_list = list;
			_tag = tag;
		}

		public ListSearchResult( string defaultName )
		{
			_listItem = null;
			_list = null;
			_tag = defaultName;
		}

		public IListItem ListItem
		{
			get { return _listItem; }
		}

		public IList List
		{
			get { return _list; }
		}

		#endregion

		#region Object

		/// <summary>
		/// An item named "Depot" with tag "North" gives "Depot (North)"; with an empty or null tag
		/// it gives "Depot"; a default entry gives just its tag.
		/// </summary>
		public override string ToString()
		{
			if ( _listItem == null )
			{
				return _tag;
			}
			if ( _tag != null && _tag.Length > 0 )
			{
				return string.Format( "{0} ({1})", _listItem.Name, _tag );
			}
			return string.Format( "{0}", _listItem.Name );
		}

		#endregion

		#region IComparable Members

		/// <summary>
		/// Orders entries by their displayed text using string.CompareTo, which is a
		/// culture-sensitive comparison.
		/// </summary>
		public int CompareTo( ListSearchResult other )
		{
			return this.ToString().CompareTo( other.ToString() );
		}

		#endregion
	}
}
