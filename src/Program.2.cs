using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace QBSetup
{
    static partial class Program
    {
        static StringBuilder errors;

        static int InstallRedist()
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string manifestResourceName = "QBSetup.InstallFiles.vcredist.exe";
            string tempPath = Path.GetTempPath();
            // A new GUID per run keeps the temp name unique, so repeated runs never clash with a
            // leftover file.
            string fileName = tempPath + Guid.NewGuid().ToString() + ".exe";
            // /q runs the runtime installer with no UI and /norestart stops it from rebooting the
            // machine.
            string arguments = " "+"/q /norestart";
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = fileName,
                Arguments = arguments
            };

            using (Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(manifestResourceName))
            {
                // The stream is null when the name doesn't match the embedded resource name, which
                // is the default namespace, the folder path and the file name joined by dots.
                if (manifestResourceStream == null)
                {
                    throw new Exception("Unable to read EXE from manifest");
                }

                using (FileStream destination = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    // The inner using closes the file before Process.Start, so the installer can
                    // open it.
                    manifestResourceStream.CopyTo(destination);
                }
            }

            if (File.Exists(fileName))
            {
                try
                {
                    Process process = Process.Start(startInfo);
                    process.OutputDataReceived += Process_OutputDataReceived;
                    process.ErrorDataReceived += Process_ErrorDataReceived;
                    process.WaitForExit();
                    // The temp copy is deleted only after a normal exit. If an exception is
                    // thrown, the file stays in the temp folder.
                    File.Delete(fileName);
                    return 0;
                }
                catch (Exception)
                {
                    // Failing to start or wait still returns 0, so callers cannot tell this from
                    // success.
                    return 0;
                }
            }
            else
            {
                return -1;
            }
        }

        // The earlier version of InstallQB, kept for reference; nothing calls it. Program.cs's
        // InstallQB replaces it because that one returns MsiExec's exit code and always deletes
        // the temp file.
        static int InstallQBWithoutExitCode()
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
                    // MsiExec is taken from the system directory rather than resolved through
                    // PATH.
                    string msiExecPath = Path.Combine(Environment.SystemDirectory, "MsiExec.exe");
                    ProcessStartInfo startInfo = new ProcessStartInfo {
                        WindowStyle = ProcessWindowStyle.Hidden,
                        FileName = msiExecPath,
                        Arguments = "/I\"" + fileName + "\""
                    };
                    Process process = Process.Start(startInfo);
                    process.OutputDataReceived += Process_OutputDataReceived;
                    process.ErrorDataReceived += Process_ErrorDataReceived;
                    process.WaitForExit();
                    return 0;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            else
            {
                return -1;
            }
        }

        static void Process_ErrorDataReceived(object sender, DataReceivedEventArgs args)
        {
            errors.AppendLine(args.Data);
        }
        
        static void Process_OutputDataReceived(object sender, DataReceivedEventArgs args)
        {
        }
    }
}
