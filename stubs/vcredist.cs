// Stand-in for Microsoft's Visual C++ runtime installer, which can't be had here. It installs
// nothing: it prints the switches it was started with and exits 0, as a silent install that
// worked does.
using System;

static class Vcredist
{
    static int Main(string[] args)
    {
        Console.WriteLine("vcredist stand-in: " + string.Join(" ", args));
        return 0;
    }
}
