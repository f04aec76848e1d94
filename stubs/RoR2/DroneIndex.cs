// Stand-in for RoR2 (absent here): DroneIndex.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum DroneIndex { None = -1 }
}
