using System;
using System.Windows.Forms;

namespace NameTwister
{
	/**
	 * Starts the program.
	 */
	static class Program
	{
		/**
		 * Opens the rename window and runs until it closes.
		 */
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new Form1());
		}
	}
}
