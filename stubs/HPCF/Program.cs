// Stand-in for HPCF.exe, the maker's Customer Feedback program: it appends the command line it was started
// with (its file name, then the arguments) to the file HPCF_LOG names (else HPCF.log in the working folder),
// one line a start, and exits. Copied under other names, it stands in for the other outside programs setup starts.
using System;
using System.IO;

namespace HPCF
{
    static class Program
    {
        static void Main(string[] args)
        {
            File.AppendAllText(Environment.GetEnvironmentVariable("HPCF_LOG") ?? "HPCF.log", Path.GetFileName(Environment.GetCommandLineArgs()[0].Replace('\\', '/')) + " " + string.Join(" ", args) + Environment.NewLine);
        }
    }
}
