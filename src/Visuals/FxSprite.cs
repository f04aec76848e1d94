/*
 * Pairs a name and a material with an aspect value that defaults to 1.
 */
using UnityEngine;

namespace PhainonMod.Visuals
{
    internal sealed class FxSprite
    {
        internal string name;
        internal Material material;
        internal float aspect = 1f;
    }
}
