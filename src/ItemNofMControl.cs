using System.Windows.Forms;

namespace MelbeMex.Transport.CE.Gui
{
	public class ItemNofMControl : BaseControl
	{
		private int _indexStart;
		private int _indexEnd;
		private int _count;
		private string _fontStyle = "ItemNofM";
		private string _brushStyle = "ItemNofM";
		/// <summary>
		/// {0} is the start, {1} the end and {2} the total, e.g. "11 to 17 of 30".
		/// </summary>
		private string _format = "{0} to {1} of {2}";
		public ItemNofMControl()
		{
		}

		public string FontStyle
		{
			get{ return _fontStyle;}
			set
			{
				// The style setters repaint only on a real change.
				if(_fontStyle != value)
				{
					_fontStyle = value;
					SafeInvalidate();
				}
			}
		}
		public string BrushStyle
		{
			get{ return _brushStyle;}
			set
			{
				if(_brushStyle != value)
				{
					_brushStyle = value;
					SafeInvalidate();
				}
			}
		}

		public string Format
		{
			get{ return _format;}
			set
			{
				if(_format != value)
				{
					_format = value;
					SafeInvalidate();
				}
			}
		}

		public int IndexStart
		{
			get{ return _indexStart;}
			set
			{
				if(_indexStart != value)
				{
					_indexStart = value;
					SafeInvalidate();
				}
			}
		}
		public int IndexEnd
		{
			get{ return _indexEnd;}
			set
			{
				if(_indexEnd != value)
				{
					_indexEnd = value;
					SafeInvalidate();
				}
			}
		}
		/// <summary>
		/// The total number, not index end.
		/// </summary>
		public int Count
		{
			get{ return _count;}
			set
			{
				if(_count != value)
				{
					_count = value;
					SafeInvalidate();
				}
			}
		}

		public override string ToString()
		{
			return string.Format(_format, _indexStart, _indexEnd, _count);
		}

		protected override void RenderForeground(PaintEventArgs e)
		{
			// Nothing is drawn for an empty list.
			if(_count > 0)
			{
				// The font and brush are looked up by style name on every paint, so a changed
				// style shows on the next repaint.
				e.Graphics.DrawString(ToString(), Consts.Fonts[_fontStyle], Consts.Brushes[_brushStyle, "White"], 0, 0);
			}
		}
	}
}
