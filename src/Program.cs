/*
 * Extracts the embedded Windows Installer package to a uniquely named temporary .msi file, runs
 * MsiExec on it and waits, then deletes the file whether or not the install worked. Main sorts the
 * exit code: success, reboot and user-cancel codes return silently, and any other code shows an
 * error box. InstallRedist and InstallQB store a caught exception's message in s_failureReason
 * before returning, and Main reads it afterward, so they must run in that order.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

namespace QBSetup
{
    static partial class Program
    {
        private const int ERROR_SUCCESS = 0;
        private const int ERROR_SUCCESS_REBOOT_REQUIRED = 3010;
        private const int ERROR_SUCCESS_REBOOT_INITIATED = 1641;
        // User clicked Cancel on a dialog — same category as success for UX (do not show an error).
        private const int ERROR_INSTALL_USEREXIT = 1602;
        /// <summary>
        /// Set only when InstallRedist or InstallQB catches an exception. It stays null when MsiExec
        /// itself returns a failure code, so the message then has no Details line.
        /// </summary>
        private static string s_failureReason;

        [STAThread]
        static int Main(string[] args)
        {
            // The runtime installer runs to completion before the package installer starts,
            // because InstallRedist blocks on WaitForExit. It starts only when the runtime
            // installer could be run.
            int exitCode = InstallRedist();
            if (exitCode == ERROR_SUCCESS)
            {
                exitCode = InstallQB();
            }
            if (IsSuccessOrCancel(exitCode))
            {
                return exitCode;
            }

            MessageBox.Show(
                "Quick Bid setup did not complete (Windows Installer exit code " + exitCode + ")." + Environment.NewLine +
                (s_failureReason != null ? ("Details: " + s_failureReason + Environment.NewLine) : string.Empty) +
                "Please close any other installers, then run setup again. If it keeps failing, contact support.",
                "Quick Bid Setup",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return exitCode;
        }

        private static bool IsSuccessOrCancel(int exitCode)
        {
            switch (exitCode)
            {
                case ERROR_SUCCESS:
                case ERROR_SUCCESS_REBOOT_REQUIRED:
                case ERROR_SUCCESS_REBOOT_INITIATED:
                case ERROR_INSTALL_USEREXIT:
                    return true;

                default:
                    return false;
            }
        }

        private static int InstallQB()
        {
            // A fresh GUID name keeps this run from colliding with files left by earlier runs.
            string quickbidFile = System.IO.Path.Combine(
                System.IO.Path.GetTempPath(),
                Guid.NewGuid().ToString() + ".msi");
            try
            {
                using (var manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("QBSetup.InstallFiles.Installer.msi"))
                {
                    // The stream is null when no resource of that name exists, and throwing here
                    // sends that case into the catch.
                    if (manifestResourceStream == null)
                    {
                        throw new InvalidOperationException("Unable to read MSI from manifest");
                    }
                    using (var fileStream = new System.IO.FileStream(quickbidFile, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                    {
                        manifestResourceStream.CopyTo(fileStream);
                    }
                }
                var processStartInfo = new ProcessStartInfo();
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processStartInfo.FileName = System.IO.Path.Combine(Environment.SystemDirectory, "MsiExec.exe");
                // The path is quoted because the temp directory may contain spaces.
                processStartInfo.Arguments = "/I\"" + quickbidFile + "\"";
                using (var process = Process.Start(processStartInfo))
                {
                    // Blocking here keeps the file on disk until MsiExec finishes, since the
                    // finally block deletes it only after this returns.
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                s_failureReason = ex.Message;
                // This code is not among IsSuccessOrCancel's codes, so Main shows the error box.
                return 1603;
            }
            finally
            {
                // Deletion errors are swallowed so they cannot replace the exit code already being
                // returned.
                try
                {
                    if (System.IO.File.Exists(quickbidFile))
                    {
                        System.IO.File.Delete(quickbidFile);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
