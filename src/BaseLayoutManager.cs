using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;

using MelbeMex.Transport.CE.Core;

namespace MelbeMex.Transport.CE.Gui
{
	
	/// <summary>
	/// Container cell: forwards child Changed events as its own and passes mouse events on to its
	/// children.
	/// </summary>
	public abstract class BaseLayoutManager : IInformationCell, IInteractiveCell, IEnumerable
	{
		private bool _isNumbered = false;
		private bool _isChecked = false;
		protected readonly List<IInformationCell> _cells = new List<IInformationCell>();
		protected bool _visible = true;
		protected bool _changed = true;
		protected bool _enabled = true;
		private object _userTag;	//	Tag


		public event InformationCellMethod Changed;
		
		public BaseLayoutManager()
		{
		}

		public virtual void Add(IInformationCell cell)
		{
			if (cell != null)
			{
				_cells.Add(cell);
				cell.Changed += new InformationCellMethod(cell_Changed);

				// we have to re-signal the changed event - its just the way it works!
				if (!_changed)
					raiseChanged(this);
			}
		}

		public int Count
		{
			get
			{
				return _cells.Count;
			}
		}

		public void Remove(IInformationCell cell)
		{
			if (cell != null)
			{
				// Removing a fresh delegate works because delegates bound to the same method and
				// target compare equal.
				cell.Changed -= new InformationCellMethod(cell_Changed);
				this._cells.Remove(cell);

				// Only marks the layout changed; no Changed event is raised on removal.
				_changed = true;

			}
		}

		void cell_Changed(IInformationCell informationCell)
		{
			raiseChanged(this);
		}

		public void Clear()
		{
			Clear(false, true);
		}
		public void Clear(bool disposeChildren)
		{
			Clear(disposeChildren, true);
		}

		private void Clear(bool disposeChildren, bool raiseChange)
		{
			if (_cells.Count > 0)
			{
				foreach (IInformationCell cell in this._cells)
				{
					if (cell != null)
						cell.Changed -= new InformationCellMethod(this.cell_Changed);

					if (disposeChildren)
					{
						IDisposable disposeable = cell as IDisposable;
						if (disposeable != null)
						{
							try
							{
								disposeable.Dispose();
							}
							catch {}
						}
					}
				}

				this._cells.Clear();

				if (raiseChange)
					raiseChanged(this);
			}
		}


		public virtual bool IsNumbered
		{
			get { return _isNumbered; }
			set
			{
				_isNumbered = value;
			}
		}

		public virtual Color NumberColor
		{
			get
			{
				return Color.White;
			}
		}

		public bool Visible
		{
			get { return _visible; }
			set
			{
				_visible = value;
			}
		}

		public bool Enabled
		{
			get
			{
				return _enabled;
			}
			set
			{
				if (_enabled != value)
				{
					_enabled = value;
					raiseChanged(this);
				}
			}
		}

		public bool Checked
		{
			get { return _isChecked; }
			set { _isChecked = value;  }
		}

		public abstract void Draw(Graphics g, Rectangle bounds);

		public abstract Size MeasureSize(Graphics g, Size maxSize);
		
		public abstract Rectangle LastBounds{		  get;	  }

		protected void raiseChanged(IInformationCell informationCell)
		{
			_changed = true;

			// The sender passed on is the layout, not the child that changed.
			if (Changed != null)
				Changed(informationCell);
		}

		public void Dispose()
		{
			// Disposes the children without raising Changed, since the layout itself is being torn
			// down.
			Clear(true, false);
		}

		public void MouseDown(InteractiveCellEventArgs e)
		{
			InteractiveCellHelper.Iterate(_cells, new InteractiveCellHelper.InteractiveMouseAction(InteractiveCellHelper.MouseDown),
				e,new Point(e.MouseEventArgs.X, e.MouseEventArgs.Y));
		}

		public void MouseUp(InteractiveCellEventArgs e)
		{
			InteractiveCellHelper.Iterate(_cells, new InteractiveCellHelper.InteractiveMouseAction(InteractiveCellHelper.MouseUp),
				e,new Point(e.MouseEventArgs.X, e.MouseEventArgs.Y));
		}

		public void MouseClick(InteractiveCellEventArgs e)
		{
			InteractiveCellHelper.Iterate(_cells, new InteractiveCellHelper.InteractiveMouseAction(InteractiveCellHelper.MouseClick),
				e,new Point(e.MouseEventArgs.X, e.MouseEventArgs.Y));
		}

		public object UserTag
		{
			get {return _userTag;}
			set { _userTag = value;}
		}

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return _cells.GetEnumerator();
		}

		#endregion
	}
}
