/*
 * Runs the installer's Commit and Uninstall on the test thread and answers every message box they
 * raise. Each box is recorded as its caption together with the progress message shown at that
 * moment. Installing must add the sample DSN to the fixture's odbc.ini, and uninstalling must
 * remove it. A second uninstall reports an error first. Registry keys under the fixture's registry
 * folder decide which Visual Studio versions Commit tries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Infralution.VirtualData.Installer;
using Microsoft.Win32;
using Xunit;

namespace Infralution.VirtualData.Tests
{
    [Collection("ODBC")]
    public class InstallerTests
    {
        private const string ToolboxError = "Error installing toolbox items";
        private const string ToolboxRemoveError = "Error uninstalling toolbox items";
        private readonly string _odbcIni;

        public InstallerTests(OdbcFixture odbc)
        {
            _odbcIni = Path.Combine(odbc.Folder, "odbc.ini");
        }

        /// <summary>
        /// Runs the installer step, pressing OK on each message box it shows as a user would;
        /// returns the captions of the boxes with the progress message shown behind each.
        /// </summary>
        private static List<string> AnsweringMessageBoxes(Action<CustomInstaller> step)
        {
            // A Windows Forms timer ticks on the UI thread. Its ticks still run while a message
            // box's modal loop is pumping, so the step can run synchronously here and still have
            // its boxes answered.
            List<string> boxes = new List<string>();
            using (Timer timer = new Timer())
            {
                timer.Interval = 50;
                timer.Tick += delegate
                {
                    Form[] forms = Application.OpenForms.Cast<Form>().ToArray();
                    // Any visible form that is not the progress form counts as a box. Single()
                    // then requires exactly one progress form to be open whenever a box is up.
                    foreach (Form box in forms.Where(f => !(f is MessageForm) && f.Visible))
                    {
                        MessageForm progress = forms.OfType<MessageForm>().Single();
                        boxes.Add(box.Text + ": " + progress.Message);
                        box.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                    }
                };
                timer.Start();
                step(new CustomInstaller());
            }
            return boxes;
        }

        [Fact]
        public void InstallAddsTheSampleDsnAndUninstallRemovesIt()
        {
            List<string> boxes = AnsweringMessageBoxes(installer => installer.Commit(null));

            // The install path is taken as the folder two levels above the one holding the
            // installer assembly.
            string installPath = Path.GetDirectoryName(Path.GetDirectoryName(typeof(CustomInstaller).Assembly.Location));
            string ini = File.ReadAllText(_odbcIni);
            Assert.Contains("[Virtual Data Objects Sample DB]\nDriver=Microsoft Access Driver (*.MDB)\n" +
                "DBQ=" + installPath + "\\Samples\\Data\\Northwind.mdb\n", ini);
            // In this environment, each of the three attempted Visual Studio toolbox installs ends
            // in an error box. The test expects them in this order.
            Assert.Equal(new[] {
                ToolboxError + ": Adding controls to Visual Studio 2005 Toolbox",
                ToolboxError + ": Adding controls to Visual Studio 2008 Toolbox",
                ToolboxError + ": Adding controls to Visual Studio 2015 Toolbox" }, boxes);

            boxes = AnsweringMessageBoxes(installer => installer.Uninstall(null));
            Assert.DoesNotContain("Virtual Data Objects Sample DB", File.ReadAllText(_odbcIni));
            Assert.Equal(3, boxes.Count(b => b.StartsWith(ToolboxRemoveError)));

            // The DSN is already gone, so the first box is the uninstall error for the sample
            // database. With it come four boxes in all.
            boxes = AnsweringMessageBoxes(installer => installer.Uninstall(null));
            Assert.Equal("Uninstall Error: Uninstalling Sample Database", boxes.First());
            Assert.Equal(4, boxes.Count);
        }

        [Fact]
        public void OnlyAListedEditionMakesCommitTryThatVersion()
        {
            // The fixture points MONO_REGISTRY_PATH at its own folder, so these keys land there
            // and not in a shared registry.
            using (RegistryKey vs = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\VisualStudio"))
            {
                // Version 10.0 gets a Pro edition key and 11.0 gets an Express one. Only 10.0 adds
                // a box (Visual Studio 2010), giving four boxes instead of the three seen without
                // these keys.
                vs.CreateSubKey(@"10.0\Setup\VS\Pro").Close();
                vs.CreateSubKey(@"11.0\Setup\VS\Express").Close();
                try
                {
                    List<string> boxes = AnsweringMessageBoxes(installer => installer.Commit(null));
                    Assert.Contains(ToolboxError + ": Adding controls to Visual Studio 2010 Toolbox", boxes);
                    Assert.Equal(4, boxes.Count);
                }
                finally
                {
                    // The keys are removed even if an assertion fails, so that other tests in the
                    // collection still see only the three default versions.
                    vs.DeleteSubKeyTree("10.0");
                    vs.DeleteSubKeyTree("11.0");
                }
            }
        }
    }
}
