// Stand-in for RoR2 (absent here): Interactability.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum Interactability { Disabled, ConditionsNotMet, Available }
}
