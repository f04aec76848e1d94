// The start: `PhainonExample [--mods=a,b]` loads the plug-in as BepInEx does, then plays commands from standard input.
using System;
using System.Linq;

namespace PhainonExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string mods = args.FirstOrDefault(a => a.StartsWith("--mods="))?.Substring("--mods=".Length) ?? "";
            Host host = Host.Load(mods.Split(',', StringSplitOptions.RemoveEmptyEntries));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try { host.Execute(line); }
                catch (Exception e) { Console.WriteLine($"command failed: {e.GetType().Name}: {e.Message}"); }
            }
            return 0;
        }
    }
}
