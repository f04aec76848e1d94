using System;
using System.IO;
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
    }
}
