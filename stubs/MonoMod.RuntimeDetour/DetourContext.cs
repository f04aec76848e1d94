// Stand-in for MonoMod.RuntimeDetour (absent here): an ordering scope for the hooks made inside a using block.
using System;
using System.Collections.Generic;

namespace MonoMod.RuntimeDetour
{
    public partial class DetourContext : IDisposable
    {
        [ThreadStatic] private static List<DetourContext> stack;
        public static DetourContext Current => stack != null && stack.Count > 0 ? stack[stack.Count - 1] : null;

        public int Priority;
        public string ID;
        public List<string> Before = new List<string>();
        public List<string> After = new List<string>();

        public DetourContext() { (stack ??= new List<DetourContext>()).Add(this); }
        public DetourContext(int priority) : this() { Priority = priority; }

        public void Dispose() => stack?.Remove(this);
    }
}
