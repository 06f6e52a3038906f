// Stand-in for Windows Installer's MsiExec.exe, which this machine doesn't have. For /I<package>
// it checks that the package opens and is a Windows Installer package, then reports it; it
// installs nothing.
using System;
using System.IO;
using System.Linq;

static class MsiExec
{
    const int ERROR_SUCCESS = 0;
    const int ERROR_INSTALL_PACKAGE_OPEN_FAILED = 1619;
    const int ERROR_INSTALL_PACKAGE_INVALID = 1620;
    const int ERROR_INVALID_COMMAND_LINE = 1639;

    // Every Windows Installer package is a compound file, which starts with this signature.
    static readonly byte[] CompoundFileSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

    static int Main(string[] args)
    {
        if (args.Length != 1 || !args[0].StartsWith("/I", StringComparison.OrdinalIgnoreCase))
        {
            return ERROR_INVALID_COMMAND_LINE;
        }

        string package = args[0].Substring(2);
        byte[] signature = new byte[CompoundFileSignature.Length];
        long size;
        try
        {
            using (FileStream stream = File.OpenRead(package))
            {
                size = stream.Length;
                if (stream.Read(signature, 0, signature.Length) != signature.Length)
                {
                    return ERROR_INSTALL_PACKAGE_INVALID;
                }
            }
        }
        catch (Exception)
        {
            return ERROR_INSTALL_PACKAGE_OPEN_FAILED;
        }

        if (!signature.SequenceEqual(CompoundFileSignature))
        {
            return ERROR_INSTALL_PACKAGE_INVALID;
        }

        Console.WriteLine("MsiExec stand-in: installed " + package + " (" + size + " bytes)");
        return ERROR_SUCCESS;
    }
}
