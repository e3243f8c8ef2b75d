/*
 * Runs as an installer custom action, or as a console program through Main, to add and later
 * remove two things: a system ODBC data source for the sample Access database under the install
 * root, and a named toolbox tab holding the library's components in each Visual Studio version
 * found. Commit and Uninstall drive everything in a fixed order and update a MessageForm between
 * steps. For each version, AddToolboxTab or RemoveToolboxTab waits for running copies to close,
 * starts a hidden automation instance by ProgID, edits the toolbox tabs and then quits it. Each
 * step reports its own errors in a message box, so later steps still run.
 */
using System;
using System.Reflection;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using EnvDTE;
using Microsoft.Win32;

namespace Infralution.VirtualData.Installer
{
    /// <summary>
    /// Custom installer used to register Virtual Data in the Visual Studio toolbox and to create the sample database
    /// </summary>
    [RunInstaller(true)]
    public class CustomInstaller : System.Configuration.Install.Installer
    {
        /// <summary>
        /// The add and delete paths both find tabs by this exact name, so a tab made under a
        /// different name would be left behind on uninstall.
        /// </summary>
        private const string TOOLBOX_TAB_NAME = "Virtual Data Objects";
        /// <summary>
        /// Request codes for SQLConfigDataSource that add or remove a system-wide data source
        /// rather than a per-user one.
        /// </summary>
        private const int ODBC_ADD_SYS_DSN = 4;
        private const int ODBC_REMOVE_SYS_DSN = 6;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Windows ODBC installer API, which returns false when the request fails; passing
        /// IntPtr.Zero as the parent means no setup dialog is shown.
        /// </summary>
        [DllImport("ODBCCP32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SQLConfigDataSource(IntPtr parent, int request, string driver, string attributes);

        /// <summary>
        /// Support for running the installer from the command line in a Visual Studio project build
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            CustomInstaller installer = new CustomInstaller();
            // Any first argument other than /U (compared through ToUpper, so /u also works), or no
            // argument at all, runs the install. A null saved-state dictionary is enough because
            // neither override reads it.
            if ((args.Length > 0) && (args[0].ToUpper() == "/U"))
            {
                installer.Uninstall(null);
            }
            else
            {
                // Commit is called rather than Install because the install work lives in the
                // Commit override.
                installer.Commit(null);
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public CustomInstaller()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Register the sample database
        /// </summary>
        private void InstallSampleDSN()
        {
            // Example: if InstallPath returns C:\Root, the database path is
            // C:\Root\Samples\Data\Northwind.mdb.
            string path = InstallPath() + "\\Samples\\Data\\Northwind.mdb"; 
            // The attributes argument is a list of key=value pairs, each ended by a null
            // character. The string marshaller adds one more null, which gives the double null
            // that ends the list. The result is a system DSN named Virtual Data Objects Sample DB
            // whose DBQ points at that file.
            bool addDSNSuccess = SQLConfigDataSource(
                IntPtr.Zero,
                ODBC_ADD_SYS_DSN,
                "Microsoft Access Driver (*.MDB)",
                "DSN=Virtual Data Objects Sample DB\0DBQ=" + path + "\0"); 
            // A failure is only reported, not thrown, so Commit goes on to the toolbox steps.
            if (!addDSNSuccess)
            {
                MessageBox.Show("Unable to install sample database DSN",
                    "Install Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Remove the sample DSN from teh system registry
        /// </summary>
        private void UninstallSampleDSN()
        {
            // Removal names the entry by DSN alone, with no DBQ pair; a failure only shows a
            // message, so Uninstall continues.
            bool removeDSNSuccess = SQLConfigDataSource(
                IntPtr.Zero,
                ODBC_REMOVE_SYS_DSN,
                "Microsoft Access Driver (*.MDB)",
                "DSN=Virtual Data Objects Sample DB");
            if (!removeDSNSuccess)
            {
                MessageBox.Show("Infralution VDO Sample Database",
                    "Uninstall Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Prompt the user to close all instances of Visual Studio
        /// </summary>
        private void CloseVisualStudio(string dteType)
        {
            // Loops until no running instance of this ProgID is found. Each pass asks the running
            // object table for one and prompts the user if it finds one. Pressing OK checks again,
            // so an instance still open brings another prompt. Pressing Cancel returns at once,
            // and the caller then goes on with that instance still running.
            DTE dte = null;
            do
            {
                // check if we have a running instance, prompt to close it if so
                dte = null;
                try
                {
                    // GetActiveObject throws when no instance is registered as running. That is
                    // the normal way out of the loop, so the exception is swallowed and dte stays
                    // null.
                    dte = (DTE)Marshal.GetActiveObject(dteType);
                }
                catch
                {
                    // we don't really care about the error here
                }
                if (dte != null)
                {
                    DialogResult result = MessageBox.Show("Setup has detected a running instance of Visual Studio.  Please close this before pressing OK to continue."
                            , "Close Visual Studio", MessageBoxButtons.OKCancel);
                    if (result == DialogResult.Cancel)
                    {
                        return;
                    }
                }
            } while (dte != null);
        }
        /// <summary>
        /// Add Virtual Data components to the Visual Studio toolbox
        /// </summary>
        private void AddToolboxItems(ToolBoxTab toolboxTab, Assembly assembly)
        {
            // The item is named after the assembly's simple name, and Visual Studio is given the
            // file at its Location to load as a .NET component item.
            string name = assembly.GetName().Name;
            toolboxTab.ToolBoxItems.Add(name, assembly.Location, vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
        }
        /// <summary>
        /// Delete our virtual data tab from the toolbox
        /// </summary>
        private void DeleteToolboxTab(ToolBoxTabs toolboxTabs)
        {
            // count starts at one not 0! - iterate backwards so deletion doesn't skip tabs
            for (int i = toolboxTabs.Count; i >= 1; i--)
            {
                // Every tab with the matching name is deleted, so duplicate tabs are cleared too.
                ToolBoxTab tab = toolboxTabs.Item(i);
                if (tab.Name == TOOLBOX_TAB_NAME)
                {
                    tab.Delete();
                }
            }
        }
        /// <summary>
        /// Check if the installed version of Visual Studion is a supported Edition 
        /// </summary>
        private bool SupportedVisualStudioEdition(string dteVersion)
        {
            // Example: dteVersion 10.0 gives SOFTWARE\Microsoft\VisualStudio\10.0\Setup\VS under
            // HKEY_LOCAL_MACHINE.
            string vsSetupKeyName = String.Format(@"SOFTWARE\Microsoft\VisualStudio\{0}\Setup\VS", dteVersion);
            try
            {
                // OpenSubKey returns null when that version is absent, which falls through to
                // false; any access error is caught and also gives false.
                using (RegistryKey vsSetupKey = Registry.LocalMachine.OpenSubKey(vsSetupKeyName))
                {
                    if (vsSetupKey != null)
                    {
                        // Each subkey name is an edition code, and the first one that matches any
                        // of the six listed codes, ignoring case, returns true. Example: subkeys
                        // {Pro} return true, while subkeys holding none of the codes return false.
                        string[] editions = vsSetupKey.GetSubKeyNames();
                        foreach (string edition in editions)
                        {
                            // documentaiton at http://msdn.microsoft.com/en-us/library/cc488342(v=vs.80).aspx
                            if (edition.Equals("std", StringComparison.InvariantCultureIgnoreCase))
                            {
                                return true;
                            }
                            else if (edition.Equals("pro", StringComparison.InvariantCultureIgnoreCase))
                            {
                                return true;
                            }
                            else if (edition.Equals("VSTA", StringComparison.InvariantCultureIgnoreCase))
                            {
                                return true;
                            }
                            else if (edition.Equals("VSTT", StringComparison.InvariantCultureIgnoreCase))
                            {
                                return true;
                            }
                            else if (edition.Equals("VSTD", StringComparison.InvariantCultureIgnoreCase))
                            {
                                return true;
                            }
                            else if (edition.Equals("community", StringComparison.InvariantCultureIgnoreCase))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch 
            {
                // we don't care about this error
            }
            return false;
        }
        /// <summary>
        /// Add the Toolbox tab with the specified DTE version
        /// </summary>
        private void AddToolboxTab(string dteVersion, string solutionPath)
        {
            // Example: version 9.0 gives the ProgID VisualStudio.DTE.9.0.
            string dteType = "VisualStudio.DTE." + dteVersion;

            try
            {
                // check if we have a running instance, prompt to close it if so
                CloseVisualStudio(dteType);

                // create a new instance of the V,S DTE object m but hide it
                // from the startup loop to stop the MZ Tools AddIn popping up
                Type dteTpe = Type.GetTypeFromProgID(dteType);
                // If the ProgID is not registered, GetTypeFromProgID returns null and
                // CreateInstance throws. That exception is swallowed, so a version that isn't
                // installed is skipped with no error box.
                DTE dte = null;
                try
                {
                    dte = (DTE)Activator.CreateInstance(dteTpe, true);
                }
                catch
                {
                    // we don't really care about the error here
                }
                if (dte == null)
                {
                    return;
                }

                // open the install project solution - the dialog will
                // appear as soon as the toolbox is activated below.
                try
                {
                    // A null path skips straight to the toolbox work; every caller in Commit
                    // passes a path.
                    if (solutionPath != null)
                    {
                        dte.Solution.Open(solutionPath);
                        // Waits, checking every 20 ms, until IsOpen turns true before any project
                        // item is looked up.
                        while (!dte.Solution.IsOpen)
                        {
                            System.Threading.Thread.Sleep(20);
                        }
                        // A missing InstallForm.cs throws. The finally block then quits Visual
                        // Studio, and the outer catch shows the error box.
                        ProjectItem projectItem = dte.Solution.FindProjectItem("InstallForm.cs");
                        if (projectItem == null)
                        {
                            throw new ApplicationException("InstallForm missing");
                        }
                        projectItem.Open("{7651A702-06E5-11D1-8EBD-00A0C90F26EA}");
                    }
                    Window toolboxWindow = dte.Windows.Item(EnvDTE.Constants.vsWindowKindToolbox);
                    ToolBoxTabs toolboxTabs = ((ToolBox)toolboxWindow.Object).ToolBoxTabs;
                    ToolBoxTab virtualDataTab = null;
                    toolboxWindow.Visible = true;
                    dte.ExecuteCommand("View.PropertiesWindow", "");

                    // remove the tab and create it again.  This ensures any updated
                    // components are in our tab - we also need to invoke a method on it
                    // to ensure the tab is always reset to the first VDO control page
                    DeleteToolboxTab(toolboxTabs);
                    // Deleting first means exactly one tab with this name remains afterwards,
                    // holding only the current assembly's components.
                    virtualDataTab = toolboxTabs.Add(TOOLBOX_TAB_NAME);
                    virtualDataTab.Activate();
                    virtualDataTab.ToolBoxItems.Item(1).Select();

                    // now add the current version's components
                    AddToolboxItems(virtualDataTab, typeof(VirtualConnection).Assembly);
                }
                finally
                {
                    // Quit runs whether the toolbox steps succeed or throw, so the hidden instance
                    // is shut down before any error reaches the outer catch.
                    dte.Quit();
                }
            }
            catch (Exception ex)
            {
                // Errors are shown and swallowed here, so Commit goes on to the next Visual Studio
                // version.
                MessageBox.Show(String.Format("An error occurred while installing Virtual Data Objects components "
                    + "in the Visual Studio toolbox. You may need to run install again to fix the problem.\nError: {0}", ex.Message),
                    "Error installing toolbox items",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Remove the tab from the toolbox for the specified DTE version
        /// </summary>
        private void RemoveToolboxTab(string dteVersion)
        {
            // Follows AddToolboxTab step for step, without the solution or the new tab: wait for
            // running copies, start a hidden instance, delete every matching tab, then quit.
            string dteType = "VisualStudio.DTE." + dteVersion;
            try
            {
                CloseVisualStudio(dteType);

                // create a new instance of the VS DTE object m but hide it
                // from the startup loop to stop the MZ Tools AddIn popping up
                Type dteTpe = Type.GetTypeFromProgID(dteType);
                DTE dte = null;
                try
                {
                    // As in AddToolboxTab, a version whose ProgID is not registered ends up with
                    // dte null and is skipped without a message.
                    dte = (DTE)Activator.CreateInstance(dteTpe, true);
                }
                catch
                {
                    // we don't really care about the error here
                }
                if (dte == null)
                {
                    return;
                }

                try
                {
                    Window toolboxWindow = dte.Windows.Item(EnvDTE.Constants.vsWindowKindToolbox);
                    ToolBoxTabs toolboxTabs = ((ToolBox)toolboxWindow.Object).ToolBoxTabs;
                    toolboxWindow.Visible = true;
                    dte.ExecuteCommand("View.PropertiesWindow", "");
                    DeleteToolboxTab(toolboxTabs);
                }
                finally
                {
                    dte.Quit();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(String.Format("An error occurred while removing Virtual Data Objects components "
                    + "from the Visual Studio toolbox. You may need to remove the items manually.\nError: {0}", ex.Message),
                    "Error uninstalling toolbox items",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Return the installation path for Virtual Data Objects
        /// </summary>
        private string InstallPath()
        {
            // Returns the parent of the folder that holds this assembly. Example: an assembly at
            // C:\Root\Setup\a.dll gives C:\Root, the root under which the sample database and
            // install solutions are found.
            string assemblyPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return System.IO.Directory.GetParent(assemblyPath).FullName;
        }

        #region Installer override
        /// <summary>
        /// Do the install
        /// </summary>
        public override void Commit(IDictionary savedState)
        {
            try
            {
                // Registered before any automation call and unregistered after the last one, so it
                // covers every DTE instance started in between.
                OleMessageFilter.Register();

                // show the progress window
                MessageForm progressForm = new MessageForm();
                // Show, unlike ShowDialog, returns at once, so the steps below run while the
                // window stays up.
                progressForm.Show();

                // install the sample database
                progressForm.Message = "Installing Sample Database";
                // The DSN is added first and does not depend on Visual Studio being present.
                InstallSampleDSN();

                // install in the 2005 toolbox
                progressForm.Message = "Adding controls to Visual Studio 2005 Toolbox";
                // Versions 8.0, 9.0 and 14.0 are always tried, and AddToolboxTab skips any whose
                // ProgID is not registered. Versions 10.0 to 12.0 must also pass the edition
                // check, so a machine with only an unlisted edition gets no tab there.
                AddToolboxTab("8.0", this.InstallPath() + "\\Install\\VS2005Install\\VS2005Install.sln");

                // install in the 2008 toolbox
                progressForm.Message = "Adding controls to Visual Studio 2008 Toolbox";
                AddToolboxTab("9.0", this.InstallPath() + "\\Install\\VS2008Install\\VS2008Install.sln");

                // install in the 2010 tool box
                if (SupportedVisualStudioEdition("10.0"))
                {
                    progressForm.Message = "Adding controls to Visual Studio 2010 Toolbox";
                    AddToolboxTab("10.0", this.InstallPath() + "\\Install\\VS2010Install\\VS2010Install.sln");
                }

                // install in the 2012 toolbox
                if (SupportedVisualStudioEdition("11.0"))
                {
                    progressForm.Message = "Adding controls to Visual Studio 2012 Toolbox";
                    AddToolboxTab("11.0", this.InstallPath() + "\\Install\\VS2010Install\\VS2010Install.sln");
                }

                // install in the 2013 toolbox
                if (SupportedVisualStudioEdition("12.0"))
                {
                    progressForm.Message = "Adding controls to Visual Studio 2013 Toolbox";
                    AddToolboxTab("12.0", this.InstallPath() + "\\Install\\VS2010Install\\VS2010Install.sln");
                }

                // install in the 2015 toolbox
                progressForm.Message = "Adding controls to Visual Studio 2015 Toolbox";
                AddToolboxTab("14.0", this.InstallPath() + "\\Install\\VS2010Install\\VS2010Install.sln");

                // close the progress window
                progressForm.Close();

                // Reached only if nothing above threw; the per-version calls catch their own
                // errors, so this normally runs.
                OleMessageFilter.Unregister();

            }
            catch (Exception ex)
            {
                // Catches failures outside the per-step handlers, such as creating the progress
                // form, and shows them without rethrowing, so the installer sees Commit as having
                // succeeded.
                MessageBox.Show(String.Format("An error occurred while installing Virtual Data Objects.  You may need to run install again.\nError: {0}",
                    ex.Message), "Error Installing Virtual Virtual Data Objects",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
        }
        /// <summary>
        /// Undo the toolbox registration on uninstall
        /// </summary>
        public override void Uninstall(IDictionary savedState)
        {
            try
            {
                // Mirrors Commit in the same version order, using removal calls and no solution
                // paths.
                OleMessageFilter.Register();

                MessageForm progressForm = new MessageForm();
                progressForm.Show();

                // remove the sample database
                progressForm.Message = "Uninstalling Sample Database";
                // Removal is tried even if the DSN was never added; a failure only shows a
                // message.
                UninstallSampleDSN();

                // remove from the 2005 toolbox
                progressForm.Message = "Removing controls from Visual Studio 2005 Toolbox";
                RemoveToolboxTab("8.0");

                // remove from the 2008 toolbox
                progressForm.Message = "Removing controls from Visual Studio 2008 Toolbox";
                RemoveToolboxTab("9.0");

                // remove from the 2010 toolbox if one is installed
                if (SupportedVisualStudioEdition("10.0"))
                {
                    progressForm.Message = "Removing controls from Visual Studio 2010 Toolbox";
                    RemoveToolboxTab("10.0");
                }

                // remove from the 2012 toolbox if one is installed
                if (SupportedVisualStudioEdition("11.0"))
                {
                    progressForm.Message = "Removing controls from Visual Studio 2012 Toolbox";
                    RemoveToolboxTab("11.0");
                }

                // remove from the 2013 toolbox if one is installed
                if (SupportedVisualStudioEdition("12.0"))
                {
                    progressForm.Message = "Removing controls from Visual Studio 2013 Toolbox";
                    RemoveToolboxTab("12.0");
                }

                // remove in the 2015 toolbox
                progressForm.Message = "Removing controls from Visual Studio 2015 Toolbox";
                RemoveToolboxTab("14.0");

                progressForm.Close();

                OleMessageFilter.Unregister();
            }

            catch (Exception ex)
            {
                // As in Commit, the error is shown and not rethrown.
                MessageBox.Show(String.Format("An error occurred while uninstalling Virtual Data Objects.  You may need to run uninstall again.\nError: {0}",
                    ex.Message), "Error Uninstalling Virtual Data Objects",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer container is released only on an explicit Dispose; the finalizer path
            // goes straight to the base class.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
