/*
 * Runs Form1 as the application's main window until it closes.
 */
using System;
using System.Windows.Forms;

namespace EqLmbd4C3m10n200
{
    static class Program
    {
    	[STAThread]
    	static void Main()
    	{
    		Application.Run(new Form1());
    	}
    }
}
