/*
 * Saves the current Windows Forms cursor and later puts it back, either when restoreOldCursor is
 * called or when the finalizer runs.
 */
using System;
using Autodesk.AdvanceSteel.Geometry;
using System.Windows.Forms;

namespace Autodesk.AdvanceSteelLink.Application
{
	class KeepCursor
	{
		public KeepCursor()
		{
			_oldCursor = Cursor.Current;
		}

		public void restoreOldCursor()
		{
			if (_oldCursor != null)
			{
				Cursor.Current = _oldCursor;
				_oldCursor = null;
			}
		}
		~KeepCursor()
		{
			restoreOldCursor();
		}
		private Cursor _oldCursor = null;
	}

	public class WaitCursor
	{
		private Cursor _oldCursor = null;

		public WaitCursor()
		{
			_oldCursor = null;
			// If the wait cursor is already showing, nothing is saved, so a nested instance cannot
			// later restore the wait cursor.
			if (Cursor.Current != null && !Cursor.Current.Equals(Cursors.WaitCursor))
			{
				_oldCursor = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;
			}
		}

		~WaitCursor()
		{
			restoreOldCursor();
		}

		public void restoreOldCursor()
		{
			if (_oldCursor != null)
			{
				Cursor.Current = _oldCursor;
				// Clearing the saved cursor makes a second restore, including the one from the
				// finalizer, do nothing.
				_oldCursor = null;
			}
		}
	}
}
