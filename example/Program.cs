// Plays Total Commander, the host that loads the plug-in and calls it; the host itself isn't here.
using System;
using MosTech.TotalCommander;
using TotalCommander.Plugin.iPhoneNet;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            IPlugin plugin = new iPhoneNetWrapper();
            // The callback prints each progress report and returns false. MtcManager.ProgressProc
            // passes false back as "not cancelled", so a copy started by "get" is never aborted
            // from here.
            MtcManager.ProgressCallback = delegate(string source, string target, int percent)
            {
                Console.WriteLine(source + " -> " + target + ": " + percent + "%");
                return false;
            };
            if (args.Length == 2 && args[0] == "ls")
            {
                Console.WriteLine(plugin.PluginName() + " " + args[1]);
                // Search handle 0 is used for the whole listing. FindNext keeps returning entries
                // until it returns null, and FindClose then releases that same handle.
                FindFileInfo entry = plugin.FindFirst(0, args[1]);
                while (entry != null)
                {
                    Console.WriteLine(string.Format("{0,-10} {1,10} {2}", entry.Attributes, entry.Size, entry.Name));
                    entry = plugin.FindNext(0);
                }
                plugin.FindClose(0);
            }
            else if ((args.Length == 3 || args.Length == 4) && args[0] == "get")
            {
                // Any fourth argument, whatever its text, sets OVERWRITE. For example, "get REMOTE
                // LOCAL x" overwrites, while three arguments pass no flags (0).
                CopyFlags copyFlags = args.Length == 4 ? CopyFlags.OVERWRITE : 0;
                Console.WriteLine(plugin.GetFile(args[1], args[2], copyFlags));
            }
            else if (args.Length == 2 && args[0] == "open")
            {
                string remoteName = args[1];
                // ExecuteFile takes the name by ref, so it needs a variable rather than args[1].
                // Any name written back into remoteName is not printed.
                Console.WriteLine(plugin.ExecuteFile(ref remoteName, "open"));
            }
            else
            {
                Console.WriteLine("usage: ls PATH | get REMOTE LOCAL [overwrite] | open REMOTE");
                // Exit code 1 means the arguments matched no command. Every matched command exits
                // with 0, whatever result it printed.
                return 1;
            }
            return 0;
        }
    }
}
