/*
 * Creates the form, passes each command-line argument to its FileString, and then runs the form
 * with Application.Run.
 */
using System;
using System.Windows.Forms;

namespace ReplaceDrawingTemplate
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            var form = new ReplaceTemplate();
            foreach (var fileName in args)
            {
                form.FileString(fileName);
            }
            Application.Run(form);
        }
    }
}
