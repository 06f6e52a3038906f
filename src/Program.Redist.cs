/*
 * Extracts installers embedded as manifest resources to uniquely named temp files, runs them with
 * a hidden window, and turns the outcome into an integer status. InstallRedist runs the embedded
 * redistributable quietly, and InstallQBEarlierVersion passes the embedded MSI to MsiExec and
 * returns its exit code. Both throw if the resource is absent, return -1 if the extracted file
 * isn't found, and return 1603 with s_failureReason set if launching or waiting throws. The temp
 * copy is deleted once the attempt ends, and the shared errors builder collects lines from the
 * error-data handler.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace QBSetup
{
    static partial class Program
    {
        /// <summary>
        /// Gathers the installer's error-output lines; a new builder is assigned only by
        /// InstallQBEarlierVersion, just before it starts MsiExec.
        /// </summary>
        static StringBuilder errors;

        /// <summary>
        /// Returns 0 once the redistributable installer process has exited, without consulting that
        /// process's exit code.
        /// </summary>
        static int InstallRedist()
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string manifestResourceName = "QBSetup.InstallFiles.vcredist.exe";
            string tempPath = Path.GetTempPath();
            // A new GUID per call keeps repeated or concurrent runs from colliding on the same
            // temp file; GetTempPath ends with a separator, so plain concatenation yields a valid
            // path.
            string fileName = tempPath + Guid.NewGuid().ToString() + ".exe";
            // The arguments ask for a quiet install with no automatic restart, so the setup isn't
            // interrupted by a reboot.
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = fileName,
                Arguments = "/q /norestart"
            };

            using (Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(manifestResourceName))
            {
                // A missing resource is thrown rather than returned as a code, and it happens
                // before any temp file exists, so nothing is left to clean up.
                if (manifestResourceStream == null)
                {
                    throw new Exception("Unable to read EXE from manifest");
                }

                // The file is fully written and closed before the process starts, so it isn't
                // still held open when executed.
                using (FileStream destination = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    manifestResourceStream.CopyTo(destination);
                }
            }

            if (File.Exists(fileName))
            {
                try
                {
                    using (Process process = Process.Start(startInfo))
                    {
                        process.OutputDataReceived += Process_OutputDataReceived;
                        process.ErrorDataReceived += Process_ErrorDataReceived;
                        // Blocks until the installer finishes; the finally block's delete must not
                        // run before this point.
                        process.WaitForExit();
                    }
                    return 0;
                }
                catch (Exception ex)
                {
                    // Failing to start or wait returns a failure code with the reason, as InstallQB
                    // does, so Main reports it and doesn't install the package without the runtime.
                    s_failureReason = ex.Message;
                    return 1603;
                }
                finally
                {
                    // The temp copy is deleted whether or not the installer ran. Deletion errors
                    // are swallowed so they cannot replace the result.
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                return -1;
            }
        }

        // The earlier version of InstallQB, kept for reference; nothing calls it. Program.cs's
        // InstallQB replaces it.
        static int InstallQBEarlierVersion()
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string manifestResourceName = "QBSetup.InstallFiles.Installer.msi";
            string tempPath = Path.GetTempPath();
            string fileName = tempPath + Guid.NewGuid().ToString() + ".msi";

            using (Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(manifestResourceName))
            {
                if (manifestResourceStream == null)
                {
                    throw new Exception("Unable to read MSI from manifest");
                }

                using (FileStream destination = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    manifestResourceStream.CopyTo(destination);
                }
            }

            if (File.Exists(fileName))
            {
                try
                {
                    errors = new StringBuilder();
                    string msiExecPath = Path.Combine(Environment.SystemDirectory, "MsiExec.exe");
                    // The MSI path is wrapped in quotes so a temp directory containing spaces
                    // still reaches MsiExec as one argument.
                    ProcessStartInfo startInfo = new ProcessStartInfo {
                        WindowStyle = ProcessWindowStyle.Hidden,
                        FileName = msiExecPath,
                        Arguments = "/I\"" + fileName + "\""
                    };
                    using (Process process = Process.Start(startInfo))
                    {
                        process.OutputDataReceived += Process_OutputDataReceived;
                        process.ErrorDataReceived += Process_ErrorDataReceived;
                        process.WaitForExit();
                        // Returning from inside the using still runs the finally block, so the MSI
                        // is deleted after its exit code is read.
                        return process.ExitCode;
                    }
                }
                catch (Exception ex)
                {
                    s_failureReason = ex.Message;
                    return 1603;
                }
                finally
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                return -1;
            }
        }

        static void Process_ErrorDataReceived(object sender, DataReceivedEventArgs args)
        {
            // Appends each error line to the shared errors builder.
            errors.AppendLine(args.Data);
        }
        
        /// <summary>
        /// Standard-output lines are received but deliberately discarded.
        /// </summary>
        static void Process_OutputDataReceived(object sender, DataReceivedEventArgs args)
        {
        }
    }
}
