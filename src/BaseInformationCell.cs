using System;
using System.Drawing;

namespace MelbeMex.Transport.CE.Gui
{
	
	/// <summary>
	/// Cell base: derived classes draw and measure, while this class caches the measured size and
	/// raises Changed when a property changes.
	/// </summary>
	public abstract class BaseInformationCell : IInformationCell
	{
		protected bool _isNumbered = false;
		private bool _checked = false;
		protected Rectangle _lastBounds;
		protected object _userTag;
		protected Color _numberColor = Color.White;
		protected bool _visible = true;
		protected bool _changed = true;
		protected bool _enabled = true;

		public event InformationCellMethod Changed;

		// subclasses must draw the acutal thing
		protected abstract void draw(Graphics g, Rectangle bounds);

		// subclasses must tell us the size
		protected abstract Size measureSize(Graphics g, Size maxSize);

		public BaseInformationCell()
		{
		}
		#region IInformationCell Members

		public void Draw(Graphics g, Rectangle bounds)
		{
			// Drawing resets the changed flag, so a following MeasureSize returns the drawn bounds
			// instead of measuring again.
			_changed = false;
			_lastBounds = bounds;

			// Bounds are still recorded for a disabled cell; only its drawing is skipped.
			if (_enabled)
				draw(g, bounds);
		}

		public virtual Size MeasureSize(Graphics g, Size maxSize)
		{
			// Measures only after a change, so a later call with a different maxSize still returns
			// the cached size.
			if (_changed)
			{
				_lastBounds.Size = measureSize(g, maxSize);
				_changed = false;
			}
			return _lastBounds.Size;
		}

		public virtual bool IsNumbered
		{
			get { return _isNumbered; }
			set
			{
				if (_isNumbered != value)
				{
					_isNumbered = value;
					raiseChanged();
				}
			}
		}

		public bool Checked
		{
			get { return _checked; }
			set
			{
				if (_checked != value)
				{
					_checked = value;
					raiseChanged();
				}
			}
		}

		public virtual Color NumberColor
		{
			get
			{
				return _numberColor;
			}
			set
			{
				if (_numberColor != value)
				{
					_numberColor = value;
					raiseChanged();
				}
			}
		}

		public virtual bool Visible
		{
			get { return _visible; }
			set
			{
				if (_visible != value)
				{
					_visible = value;
					raiseChanged();
				}
			}
		}

		public bool Enabled
		{
			get{
				return _enabled;
			}
			set {
				if( _enabled != value )
				{
					_enabled = value;
					raiseChanged();
				}
			}
		}

		public Rectangle LastBounds
		{
			get { return _lastBounds; }
		}
		#endregion

		protected void raiseChanged()
		{
			_changed = true;

			if (Changed != null)
				Changed(this);
		}

		protected void DrawDataString(string text, Graphics g, Rectangle bounds, Font font, Brush brush)
		{
			g.DrawString(text, font, brush, bounds);
		}

		protected void DrawDataString(string text, Graphics g, Rectangle bounds, Brush brush)
		{
			DrawDataString(text, g, bounds, Consts.Fonts["CellData"], brush);
		}

		protected void DrawDataString(string text, Graphics g, Rectangle bounds)
		{
			DrawDataString(text, g, bounds, Consts.Fonts["CellData"], Consts.Brushes["CellData", "White"]);
		}

		public object UserTag
		{
			get {return _userTag;}
			set {_userTag = value;}
		}

		/// <summary>
		/// Removes every Changed handler so owners do not keep references to a disposed cell.
		/// </summary>
		public virtual void Dispose()
		{
			// just in case we have anybody listening
			if( Changed != null )
			{
				Delegate [] delegates = Changed.GetInvocationList();
				foreach (InformationCellMethod t in delegates)
					this.Changed -= t;
			}
		}
	}
}
