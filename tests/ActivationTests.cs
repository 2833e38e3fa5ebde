/*
 * Checks that, with no licence file or with one whose content is refused, every entry point shows
 * exactly one "Activation Required" box and prints nothing. Constructing Commands, GetTargets and
 * DragMarble each also open the activation page once.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace BlocksPattern.Tests
{
    public class ActivationTests
    {
        private const string ActivationPage = "https://solderix-tools.example/activate";

        [Fact]
        public void WithoutALicenceOrWithARefusedOneTheCommandsAskForActivationAndStop()
        {
            // Both cases run in one test and share the recorded-pages file, so each pass counts
            // the lines already there before it starts.
            foreach (bool licenceFile in new[] { false, true })
            {
                if (licenceFile) File.WriteAllText(Host.LicenceFile, "someone@example.com\n");
                else if (File.Exists(Host.LicenceFile)) File.Delete(Host.LicenceFile);
                int opened = PagesOpened();
                Host.NewDrawing();

                Commands commands = null;
                var created = Host.Run(() => commands = new Commands());
                var dr = Host.Run(commands.GetTargets, "7");
                var drag = Host.Run(commands.DragMarble, "7");

                Assert.Equal(new[] { "Activation Required" }, created.Captions);
                Assert.Equal(new[] { "Activation Required" }, dr.Captions);
                Assert.Equal(new[] { "Activation Required" }, drag.Captions);
                Assert.Equal("", dr.Output + drag.Output);
                // The page is recorded by a separate process, so this polls up to 100 times at 100
                // ms (about ten seconds) until three new lines appear.
                for (int wait = 0; wait < 100 && PagesOpened() < opened + 3; wait++) Thread.Sleep(100);
                // On the second pass, with three lines already recorded, the file must hold
                // exactly six lines, every one the activation page.
                Assert.Equal(Enumerable.Repeat(ActivationPage, opened + 3), File.ReadAllLines(Host.OpenedPages));
            }
        }

        private static int PagesOpened() => File.Exists(Host.OpenedPages) ? File.ReadAllLines(Host.OpenedPages).Length : 0;
    }
}
