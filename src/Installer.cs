/*
 * Hooks the installer's Install and Uninstall steps so that each runs an external checker program,
 * which registers or unregisters a component. Both steps first let the base installer finish, then
 * SetupComponent reads an install folder from the 64-bit local-machine registry view and combines
 * it with the checkerName installer parameter. It starts that program with account arguments,
 * optional voice IDs and, for removal, a /u switch. A non-zero exit code, or any other error in
 * the step, is rethrown as an InstallException so the installer sees the step fail.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;



namespace CytaVan
{
    [RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        private IContainer components;

        public Installer()
        {
            InitializeComponent();
        }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);

            SetupComponent(true);
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);

            SetupComponent(false);
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        /// <summary>
        /// コンポーネント登録
        /// </summary>
        /// <param name="requiresRegistration">コンポーネント登録の場合はtrue、解除の場合はfalse</param>
        private void SetupComponent(bool requiresRegistration, bool throwsException = true)
        {
            try
            {
                using (var regHklm64 = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
                using (var regCytavan = regHklm64.OpenSubKey(@"Software\CytaVan_NV\Subject\Editor\x64"))
                {
                    // When the registry key is missing, nothing runs and the step succeeds without
                    // any error.
                    if (regCytavan != null)
                    {
                        var installFolder = regCytavan.GetValue("InstallFolder") as string;
                        // A null folder value or a missing checkerName parameter makes
                        // Path.Combine throw, and the catch below turns that into an
                        // InstallException.
                        var checkerPath = Path.Combine(installFolder, Context.Parameters["checkerName"]);

                        // If the folder or the checker file is absent, the step is skipped
                        // silently.
                        if (Directory.Exists(installFolder) && File.Exists(checkerPath))
                        {
                            var accName = @"/an:cevioservice";
                            var accKey = @"/ak:YOUR_ACCESS_KEY";
                            // Without voiceIDs the format still fills an empty slot, leaving extra
                            // spaces, just as registration leaves an empty slot where removal puts
                            // /u.
                            var voiceIDs = Context.Parameters.ContainsKey("voiceIDs") ? ("/v:" + Context.Parameters["voiceIDs"]) : string.Empty;
                            var psi = new ProcessStartInfo(checkerPath, string.Format("{0} {1} {2} {3}", accName, accKey, voiceIDs, requiresRegistration ? string.Empty : "/u"));
                            psi.UseShellExecute = false;
                            // Drops a trailing backslash, so a folder such as C:\App\ becomes
                            // C:\App.
                            psi.WorkingDirectory = installFolder.TrimEnd('\\');
                            using (var proc = Process.Start(psi))
                            {
                                // Blocks until the checker finishes so that its exit code can be
                                // read.
                                proc.WaitForExit();

                                if (proc.ExitCode != 0)
                                {
                                    throw new Exception();
                                }
                            }
                        }
                    }
                }                
            }
            catch (Exception e)
            {
                // Both callers use the default of true, so every failure reaches the installer.
                if (throwsException)
                {
                    throw new InstallException(requiresRegistration ? "コンポーネント登録失敗" : "コンポーネント登録解除失敗", e);
                }
            }
        }

        /// <summary>
        /// Releases the components container that InitializeComponent creates.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
