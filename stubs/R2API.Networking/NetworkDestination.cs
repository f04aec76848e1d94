// Stand-in for R2API (absent here): where a network message goes.
using System;

namespace R2API.Networking
{
    [Flags]
    public enum NetworkDestination : byte { Clients = 1, Server = 2 }
}
