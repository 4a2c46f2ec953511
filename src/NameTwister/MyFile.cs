using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace NameTwister
{
	/**
	 * One row of the file list: its columns are the current name, the future name and the folder.
	 */
	class MyFile
	{
		private ListViewItem _item;

		/**
		 * Wraps a row of the file list.
		 * @param item	Row whose columns DropFile filled
		 */
		public MyFile(ListViewItem item)
		{
			_item = item;
		}

		/** Current name of the file (first column) */
		public string SourceName
		{
			get { return _item.SubItems[0].Text; }
			set { _item.SubItems[0].Text = value; }
		}

		/** Future name of the file (second column) */
		public string TargetName
		{
			get { return _item.SubItems[1].Text; }
			set { _item.SubItems[1].Text = value; }
		}

		/** Folder holding the file (third column) */
		public string FolderPath
		{
			get { return _item.SubItems[2].Text; }
		}

		/** Full path of the file under its current name */
		public string SourcePath()
		{
			return Path.Combine(FolderPath, SourceName);
		}

		/** Full path of the file under its future name */
		public string TargetPath()
		{
			return Path.Combine(FolderPath, TargetName);
		}

		/** Moves the file on disk from its current to its future name.
		 * @return	true if the file was renamed, false if that failed
		 */
		public bool Rename()
		{
			try {
				File.Move(SourcePath(), TargetPath());
				return true;
			} catch (Exception) {
				return false;
			}
		}

		/** Turns the row red: a conflict or a failed rename */
		public void HighlightTarget()
		{
			_item.ForeColor = Color.Red;
		}

		/** Whether the row is red now */
		public bool IsHighlighted()
		{
			return _item.ForeColor == Color.Red;
		}

		/** Turns the row grey: the name does not change, or was just renamed */
		public void LowlightTarget()
		{
			_item.ForeColor = Color.Gray;
		}

		/** Gives the row its normal colours: it will be renamed */
		public void ResetAppearance()
		{
			_item.ForeColor = SystemColors.WindowText;
		}
	}
}
