/*
 * Starts the Windows Forms message loop with MainForm on a single-threaded apartment thread.
 */
using System;
using System.Windows.Forms;

namespace SelteLor.Applications.Koala
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
