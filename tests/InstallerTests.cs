/*
 * Tests an Installer against a Mono registry kept in files under a temporary root. The static
 * constructor redirects the registry once per run, and each test instance gets its own folder with
 * a copy of checker.sh, stored as InstallFolder under the shared editor key. A test then drives
 * Install, Commit, Uninstall or Rollback with one state Hashtable and checks components.txt in
 * that folder.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace CytaVan.Tests
{
    public class InstallerTests
    {
        private const string EditorKey = @"Software\CytaVan_NV\Subject\Editor\x64";
        /// <summary>
        /// One root per run; each test instance adds its own GUID subfolder beneath it.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private static readonly RegistryKey Hklm;
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString())).FullName;

        static InstallerTests()
        {
            // Mono reads HKLM from files in this folder when the registry is first used.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Root);
            Hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        }

        public InstallerTests()
        {
            // The stub script is found four directories above the test output directory.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/checker.sh"), folder + "/checker.sh");
            using (var key = Hklm.CreateSubKey(EditorKey))
            {
                // The value ends in a slash, while the tests build paths as folder + "/".
                key.SetValue("InstallFolder", folder + "/");
            }
        }

        private static Installer NewInstaller(string checkerName)
        {
            var installer = new Installer { Context = new InstallContext() };
            installer.Context.Parameters["checkerName"] = checkerName;
            installer.Context.Parameters["voiceIDs"] = "V1,V2";
            return installer;
        }

        [Fact]
        public void InstallCommitRegistersVoicesAndUninstallRemovesThem()
        {
            var installer = NewInstaller("checker.sh");
            var state = new Hashtable();
            installer.Install(state);
            installer.Commit(state);
            // One line per voice ID is expected, in the order given by voiceIDs.
            Assert.Equal(new[] { "V1", "V2" }, File.ReadAllLines(folder + "/components.txt"));

            installer.Uninstall(state);
            Assert.Empty(File.ReadAllLines(folder + "/components.txt"));
        }

        [Fact]
        public void UninstallOfUnregisteredVoicesFails()
        {
            // A fresh Hashtable carries no state from an earlier install.
            var e = Assert.Throws<InstallException>(() => NewInstaller("checker.sh").Uninstall(new Hashtable()));
            Assert.Equal("コンポーネント登録解除失敗", e.Message);
        }

        [Fact]
        public void InstallWithoutCheckerNameFailsAndRollsBack()
        {
            var installer = NewInstaller(null);
            var state = new Hashtable();
            var e = Assert.Throws<InstallException>(() => installer.Install(state));
            Assert.Equal("コンポーネント登録失敗", e.Message);
            // Rollback takes the state left by the failed Install and passes if it does not throw.
            installer.Rollback(state);
        }

        [Fact]
        public void InstallWithoutCheckerOrEditorKeyRunsNothing()
        {
            // missing.sh is never copied, so no checker exists; the test passes if neither call
            // throws.
            NewInstaller("missing.sh").Install(new Hashtable());
            // The next test's constructor recreates this key through CreateSubKey.
            Hklm.DeleteSubKeyTree(EditorKey);
            NewInstaller(null).Install(new Hashtable());
        }
    }
}
