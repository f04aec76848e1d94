using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PhainonExample;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhainonMod.Tests
{
    /// <summary>Starts the plug-in once, as the example does, and runs example commands with their output captured.</summary>
    public static class Play
    {
        static readonly object gate = new();
        static string loadLog;

        public static Host Host
        {
            get
            {
                lock (gate)
                {
                    if (Host.Instance == null)
                    {
                        var log = new StringWriter();
                        TextWriter console = Console.Out;
                        Console.SetOut(log);
                        try { PhainonExample.Host.Load(Array.Empty<string>()); }
                        finally { Console.SetOut(console); }
                        loadLog = log.ToString();
                    }
                    return PhainonExample.Host.Instance;
                }
            }
        }

        public static string LoadLog { get { _ = Host; return loadLog; } }

        /// <summary>Runs the commands, one a line, and returns what they printed.</summary>
        public static string Run(params string[] commands)
        {
            Host host = Host;
            var log = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(log);
            try { foreach (string command in commands) host.Execute(command); }
            finally { Console.SetOut(console); }
            return log.ToString();
        }

        /// <summary>Starts the example in the folder as a child process, with the mods listed and the commands on standard
        /// input, and returns what it printed (for what is read at start-up, or the optional mods' own start).</summary>
        public static string Start(string folder, string mods, params string[] commands)
        {
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
            };
            start.ArgumentList.Add(Path.Combine(folder, "PhainonExample.dll"));
            if (mods != null) start.ArgumentList.Add("--mods=" + mods);
            using Process child = Process.Start(start);
            foreach (string command in commands) child.StandardInput.WriteLine(command);
            child.StandardInput.Close();
            string output = child.StandardOutput.ReadToEnd();
            Assert.True(child.WaitForExit(120_000));
            return output;
        }

        /// <summary>A fresh folder with a copy of the example and what ships beside it, where a test lays its files.</summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "phainon-example-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "config"));
            foreach (string file in Directory.GetFiles(AppContext.BaseDirectory).Where(f => f.EndsWith(".dll") || f.EndsWith(".json") || f.EndsWith(".bnk")))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            Directory.CreateDirectory(Path.Combine(folder, "ui"));
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "ui")))
                File.Copy(file, Path.Combine(folder, "ui", Path.GetFileName(file)));
            return folder;
        }

        public static void Write(string folder, string file, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, file)));
            File.AppendAllText(Path.Combine(folder, file), text);
        }

        /// <summary>Starts the example in a fresh folder with the mods and the commands, and removes the folder.</summary>
        public static string StartWith(string mods, params string[] commands)
        {
            string folder = NewFolder();
            try { return Start(folder, mods, commands); }
            finally { Directory.Delete(folder, true); }
        }
    }
}
