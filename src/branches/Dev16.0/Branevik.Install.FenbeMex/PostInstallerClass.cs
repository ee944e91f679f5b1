/*
 * Runs as an installer custom action: after the base install it ensures a wincomp.ini exists in
 * the Appraise directory, writes Btrieve settings into win.ini, and registers three 16-bit
 * components with regsvr16, in that order. The first two steps both read AppDir from the TRA ini
 * file, falling back to C:\TRA. Each step catches its own exceptions and reports them in an error
 * dialog rather than rethrowing, so a failure in one step does not skip the steps after it.
 */
using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Configuration.Install;
using System.Security.Permissions;
using Branevik.Lib.Install;

namespace Branevik.Install.FenbeMex
{
    /// <summary>
    /// Marks the class so the installer infrastructure discovers and runs it.
    /// </summary>
    [RunInstaller(true)]
    public class PostInstallCustomAction : Installer
    {
        #region Overrides
        public override void Install(IDictionary stateSaver)
        {
            // The base installer runs before the custom steps.
            base.Install(stateSaver);

            // create wincomp.ini
            this.CreateOrCopyWincompIni();

            // write WIN.INI profile strings
            WriteWinIniEntries();

            // register legacy components that need re-registering
            Register16BitDlls();
        }

        #endregion Overrides

        #region PrivateMethods

        private string GetAppDirOrDefault()
        {
            string traIniPath = Helper.GetTraIniPath();
            IniConfigManager traIniManager = new IniConfigManager(traIniPath);
            // Returns C:\TRA when the Directories/AppDir key is missing from the TRA ini file.
            return traIniManager.GetPrivateProfileString("Directories", "AppDir", @"C:\TRA");
        }

        private void WriteWinIniEntries()
        {
            try
            {
                // AppDir default is C:\TRA
                string appdir = GetAppDirOrDefault();

                // The directory is created here because the Btrieve options written below place
                // btrieve.trn inside it.
                if (!Directory.Exists(appdir))
                {
                    Directory.CreateDirectory(appdir);
                }

                // Only the /t: value depends on AppDir; for example, an AppDir of C:\TRA yields
                // /t:C:\TRA\btrieve.trn.
                string beOptionsString = string.Format(@"/m:64 /p:4096 /b:16 /f:20 /l:40 /n:12 /t:{0}\btrieve.trn", appdir);
                Helper.WriteIniEntryWrapper("win.ini", "Btrieve", "Options", beOptionsString);
                Helper.WriteIniEntryWrapper("win.ini", "Btrieve", "Tasks", "255");
            }
            catch (Exception ex)
            {
                Helper.ShowErrorDialog("An error occurred while writing values to WIN.INI.", ex);
            }
        }

        private void Register16BitDlls()
        {
            // The trailing backslash lets the executable and component file names be appended
            // directly.
            string sys16dir = Helper.GetSystem16Dir() + @"\";
            string pathToRegSvr16 = sys16dir + @"regsvr16.exe";
            string[] legacyComponentPaths = new string[]
            {
                sys16dir + "OC25.DLL",
                sys16dir + "COMDLG16.OCX",
                sys16dir + "DAO2516.DLL"
            };

            foreach (string componentPath in legacyComponentPaths)
            {
                // Each component has its own try block, so one failed registration is reported and
                // the loop continues with the next component.
                try
                {
                    Helper.RegisterLegacyDll(componentPath, pathToRegSvr16);
                }
                catch (Exception ex)
                {
                    string errorMessage = "An error occurred while registering a 16-bit DLL:  " + componentPath + ".";
                    Helper.ShowErrorDialog(errorMessage, ex);
                }
            }
        }

        private void CreateOrCopyWincompIni()
        {
            try
            {
                // AppDir default is C:\TRA
                string appdir = GetAppDirOrDefault();

                string appraiseDir = Helper.GetAppraiseDir();
                string wcPathAppraise = string.Format(@"{0}\{1}", appraiseDir, "wincomp.ini");
                string wcPathAppDir = string.Format(@"{0}\{1}", appdir, "wincomp.ini");

                // Check path to wincomp.ini file in Appraise directory
                // If it doesn't exist, copy the one from AppDir
                // If that one doesn't exist, create an empty file as the new one
                if (!File.Exists(wcPathAppraise))
                {
                    // Reached only when the Appraise copy is missing, so an existing wincomp.ini
                    // there is never replaced.
                    if (File.Exists(wcPathAppDir))
                    {
                        // The overwrite flag is set, although the target was just found not to
                        // exist.
                        File.Copy(wcPathAppDir, wcPathAppraise, true);
                    }
                    else
                    {
                        // ensure the Appraise directory exists
                        if (!Directory.Exists(appraiseDir))
                        {
                            Directory.CreateDirectory(appraiseDir);
                        }

                        // create the blank file
                        using (StreamWriter fileWriter = File.CreateText(wcPathAppraise))
                        {
                            // INI file must have at least one space.
                            fileWriter.Write(' ');
                            fileWriter.Flush();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // One message covers both the copy path and the create path.
                string errorMessage = "An error occurred while creating or copying wincomp.ini.";
                Helper.ShowErrorDialog(errorMessage, ex);
            }
        }

        #endregion PrivateMethods
    }
}
