/*
 * Builds install paths from the windir environment variable and from the library's own folder,
 * edits INI files in the Windows folder, runs regsvr16.exe to register 16-bit DLLs, and shows
 * error messages.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Branevik.Lib.Install
{
    public static class Helper
    {
        private static string GetWindowsDir()
        {
            // If windir is unset, this returns null, and the callers' string concatenation then
            // yields paths that start with a bare backslash.
            return Environment.GetEnvironmentVariable("windir");
        }

        public static string GetTraIniPath()
        {
            return GetWindowsDir() + @"\tra.ini";
        }

        public static string GetSystem16Dir()
        {
            return GetWindowsDir() + @"\SYSTEM";
        }

        // setup installs the assemblies there
        public static string GetAppraiseDir()
        {
            return Path.GetDirectoryName(typeof(Helper).Assembly.Location);
        }

        // a bare file name, as with Win32
        public static void WriteIniEntryWrapper(string iniFileName, string section, string key, string value)
        {
            new IniConfigManager(GetWindowsDir() + @"\" + iniFileName).WritePrivateProfileString(section, key, value);
        }

        public static void RegisterLegacyDll(string dllPath, string pathToRegSvr16)
        {
            // Starts the executable directly rather than through the shell, and quotes the DLL
            // path so that spaces in it survive.
            using (Process regSvr16 = Process.Start(new ProcessStartInfo(pathToRegSvr16, "/s \"" + dllPath + "\"") { UseShellExecute = false }))
            {
                // Blocks until registration finishes; any non-zero exit code is turned into an
                // Exception.
                regSvr16.WaitForExit();
                if (regSvr16.ExitCode != 0)
                {
                    throw new Exception("regsvr16.exe failed with exit code " + regSvr16.ExitCode);
                }
            }
        }

        public static void ShowErrorDialog(string message, Exception ex)
        {
            MessageBox.Show(message + Environment.NewLine + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
