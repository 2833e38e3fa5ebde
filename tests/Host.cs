using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace BlocksPattern.Tests
{
    /// <summary>
    /// Test helper doing the host's part: a fresh drawing, typed input, closing the message boxes that the code shows
    /// (their captions recorded), and an xdg-open of its own that records the pages opened instead of opening them.
    /// Local application data points at a folder of the tests' own.
    /// </summary>
    internal static class Host
    {
        /// <summary>
        /// A fresh folder per run, so one run never reads another run's recorded pages or licence.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "BlocksPattern.Tests." + Guid.NewGuid().ToString("N"));

        public static readonly string OpenedPages = Path.Combine(Folder, "opened.txt");
        public static readonly string LicenceFile = Path.Combine(Folder, "data", "SoldeRixTools", "license.dat");

        static Host()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LicenceFile));
            string xdgOpen = Path.Combine(Folder, "xdg-open");
            File.WriteAllText(xdgOpen, $"#!/bin/sh\necho \"$@\" >> '{OpenedPages}'\n");
            // The script must be executable to be found and run through PATH.
            System.Diagnostics.Process.Start("chmod", $"+x \"{xdgOpen}\"").WaitForExit();
            // Prepended so this xdg-open is found before any other on the path.
            Environment.SetEnvironmentVariable("PATH", Folder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            // On Linux, .NET takes local application data from XDG_DATA_HOME, so the licence path
            // lands under this folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Folder, "data"));
        }

        /// <summary>Opens an empty drawing and makes it the active one.</summary>
        public static Document NewDrawing()
        {
            Document doc = Application.DocumentManager.Add("acad.dwt");
            Application.DocumentManager.MdiActiveDocument = doc;
            return doc;
        }

        /// <summary>Runs the action with the typed lines as standard input; returns what it printed and the captions of the message boxes it showed.</summary>
        public static (string Output, List<string> Captions) Run(Action action, params string[] typedLines)
        {
            var captions = new List<string>();
            var output = new StringWriter();
            TextWriter console = Console.Out;
            // The Windows Forms timer ticks on the UI thread, so forms are closed only while
            // messages are pumped, e.g. during a modal dialog.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
                {
                    captions.Add(form.Text);
                    form.Close();
                }
            };
            // The trailing newline lets the last typed line read as complete; with no lines, input
            // is empty.
            Console.SetIn(new StringReader(string.Join("\n", typedLines) + (typedLines.Length > 0 ? "\n" : "")));
            Console.SetOut(output);
            timer.Start();
            try { action(); }
            finally
            {
                timer.Stop();
                // Output is restored even when the action throws; standard input is left as set.
                Console.SetOut(console);
            }
            return (output.ToString(), captions);
        }
    }
}
