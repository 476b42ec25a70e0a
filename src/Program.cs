/*
 * Starts the Windows Forms app: with no arguments it shows an error box and exits, otherwise it
 * runs a PhotoUploader form with the first argument and a culture name.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace ZaldeDex
{
    /// <summary>
    /// Hlavni trida aplikace, viz metoda Main
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Vstupni bod celeho programu, provede zobrazeni aplikace
        /// </summary>
        [STAThread]
        static void Main(String[] args)
        {
            Application.EnableVisualStyles();
            // Both settings must come before any form is created, which the following branches do.
            Application.SetCompatibleTextRenderingDefault(false);
            if (args.Count() < 1)
            {
                MessageBox.Show("This program can only be launched from inside Quaretix Photo Studio.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                // A single argument falls back to the "cs-CZ" culture; extra arguments are
                // ignored.
                if(args.Count() < 2)
                    Application.Run(new PhotoUploader(args[0], "cs-CZ"));
                else
                    Application.Run(new PhotoUploader(args[0], args[1]));
            }
        }
    }
}

/// <summary>
/// Lists three resize modes.
/// </summary>
enum resize_type { RESIZE_FULLSIZE, RESIZE_STANDARD, RESIZE_USER }
