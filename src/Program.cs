/*
 * Starts the Windows Forms message loop on the mod manager's main form.
 */
using System;
using System.Windows.Forms;

namespace ModManager
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new ModManagerForm());
        }
    }
}
