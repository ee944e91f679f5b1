/*
 * Runs PostInstallCustomAction.Install and two Helper calls against a throwaway Windows folder.
 * The constructor fills that folder with a SYSTEM subfolder, a tra.ini whose AppDir points back at
 * it, a copied regsvr16.exe and three empty DLLs. It then sets windir to the folder for the whole
 * process, so every Helper path resolves there. Each test reads back one file it expects the code
 * to produce.
 */
using System;
using System.Collections;
using System.IO;
using Branevik.Lib.Install;
using Xunit;

namespace Branevik.Install.FenbeMex.Tests
{
    public class PostInstallCustomActionTests
    {
        /// <summary>
        /// The wincomp.ini beside the library assembly, which the constructor deletes so each test
        /// starts without it.
        /// </summary>
        private readonly string wincomp = Path.GetDirectoryName(typeof(Helper).Assembly.Location) + @"\wincomp.ini";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own random folder.
        /// </summary>
        private readonly string windir = Path.GetTempPath() + Path.GetRandomFileName();

        public PostInstallCustomActionTests()
        {
            Directory.CreateDirectory(windir + @"\SYSTEM");
            Environment.SetEnvironmentVariable("windir", windir);
            File.WriteAllText(windir + @"\tra.ini", "[Directories]\nAppDir=" + windir);
            File.Copy(AppDomain.CurrentDomain.BaseDirectory + @"\regsvr16.exe", windir + @"\SYSTEM\regsvr16.exe");
            foreach (string dll in new string[] { "OC25.DLL", "COMDLG16.OCX", "DAO2516.DLL" })
            {
                File.WriteAllText(windir + @"\SYSTEM\" + dll, "");
            }
            File.Delete(wincomp);
        }

        private string InstallAndRead(string path)
        {
            new PostInstallCustomAction().Install(new Hashtable());
            return File.ReadAllText(path);
        }

        [Fact]
        public void Install_CreatesWincompIni()
        {
            Assert.Equal(" ", InstallAndRead(wincomp));
        }

        [Fact]
        public void Install_WritesBtrieveEntriesToWinIni()
        {
            Assert.Equal("[Btrieve]\nOptions=/m:64 /p:4096 /b:16 /f:20 /l:40 /n:12 /t:" + windir + "\\btrieve.trn\nTasks=255\n", InstallAndRead(windir + @"\win.ini"));
        }

        [Fact]
        public void Install_Registers16BitDlls()
        {
            Assert.Equal(string.Format("{0}\\OC25.DLL\n{0}\\COMDLG16.OCX\n{0}\\DAO2516.DLL\n", windir + @"\SYSTEM"), InstallAndRead(windir + @"\SYSTEM\regsvr16.log"));
        }

        [Fact]
        public void Install_CopiesAppDirWincompIniThenKeepsIt()
        {
            // The first Install finds no wincomp.ini beside the assembly and is expected to copy
            // this one from windir; the second Install must leave the existing file alone.
            File.WriteAllText(windir + @"\wincomp.ini", "[Copied]");
            Assert.Equal("[Copied]", InstallAndRead(wincomp));
            File.WriteAllText(wincomp, "[Kept]");
            Assert.Equal("[Kept]", InstallAndRead(wincomp));
        }

        [Fact]
        public void WriteIniEntryWrapper_ReplacesKeyAndKeepsOtherSections()
        {
            File.WriteAllText(windir + @"\a.ini", "[A]\nTasks=1\n[btrieve]\n tasks = 2\n[B]\nTasks=3\n");
            Helper.WriteIniEntryWrapper("a.ini", "Btrieve", "Tasks", "255");
            Assert.Equal("[A]\nTasks=1\n[btrieve]\nTasks=255\n[B]\nTasks=3\n", File.ReadAllText(windir + @"\a.ini"));
        }

        [Fact]
        public void RegisterLegacyDll_ThrowsWhenDllIsMissing()
        {
            // Assert.Throws needs the exact type, so Helper must throw plain Exception.
            Assert.Throws<Exception>(() => Helper.RegisterLegacyDll(windir + @"\NONE.DLL", windir + @"\SYSTEM\regsvr16.exe"));
        }
    }
}
