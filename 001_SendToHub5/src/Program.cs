using System;
using System.Windows.Forms;
using log4net.Config;

namespace SendToHub5
{
	static class Program
	{
		/// <summary>
		/// The main entry point: logging to the console, then the main window.
		/// </summary>
		[STAThread]
		static void Main()
		{
			BasicConfigurator.Configure();
			Application.EnableVisualStyles();
			Application.Run(new MainFormUI());
		}
	}
}
