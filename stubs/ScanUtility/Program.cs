// Stand-in for the scan utility program that the launcher starts: appends its command line to the
// file that the environment variable SCANUTILITY_STUB_LOG names, then exits.
using System;
using System.IO;

internal static class Program
{
    private static void Main()
    {
        File.AppendAllText(Environment.GetEnvironmentVariable("SCANUTILITY_STUB_LOG"), Environment.CommandLine + Environment.NewLine);
    }
}
