/*
 * Parses command-line switches into the installer's context parameters, then runs the installer
 * phases, sharing one Hashtable of saved state between them; exit code is 0 on success, or 1 after
 * printing the exception message.
 */
using System;
using System.Collections;
using System.Configuration.Install;

namespace CytaVan.Example
{
    // Stand-in for the setup host: hands [/u] /checkerName=NAME [/voiceIDs=IDS] to the installer and
    // runs Install and Commit (Rollback when Install fails), or Uninstall for /u.
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var installer = new Installer { Context = new InstallContext() };
            foreach (var arg in args)
            {
                // Drops the first character of each argument and splits once, so
                // "/checkerName=a=b" yields key "checkerName", value "a=b"; a bare "/u" gets an
                // empty value.
                var pair = arg.Substring(1).Split(new[] { '=' }, 2);
                installer.Context.Parameters[pair[0]] = pair.Length > 1 ? pair[1] : string.Empty;
            }

            var state = new Hashtable();
            try
            {
                // Only the presence of the key counts here; its value is ignored.
                if (installer.Context.Parameters.ContainsKey("u"))
                {
                    installer.Uninstall(state);
                    return 0;
                }
                try
                {
                    installer.Install(state);
                }
                catch
                {
                    // After rolling back, the rethrow sends the failure to the outer handler,
                    // which returns 1.
                    installer.Rollback(state);
                    throw;
                }
                installer.Commit(state);
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
