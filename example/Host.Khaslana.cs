// The start's commands for Khaslana's jobs: move input (the form timer pauses while idle).
using System;
using System.Globalization;
using UnityEngine;

namespace PhainonExample
{
    public sealed partial class Host
    {
        // move <x> <z>: holds the player's move input (world x/z) until the next move; `move 0 0` stops.
        void Command_move(string[] words)
        {
            var move = new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), 0f, float.Parse(words[2], CultureInfo.InvariantCulture));
            Body.inputBank.moveVector = move;
            Console.WriteLine($"move input {move}");
        }
    }
}
namespace PhainonExample
{
    public sealed partial class Host
    {
        void Command_khdbg(string[] words)
        {
            Console.WriteLine($"body index {(int)Body.bodyIndex} target {(int)Target.GetBody().bodyIndex} count {RoR2.BodyCatalog.bodyCount}");
            for (int i = 0; i < RoR2.BodyCatalog.bodyCount; i++) Console.WriteLine($" {i}: {RoR2.BodyCatalog.GetBodyName((RoR2.BodyIndex)i)} {(int)RoR2.BodyCatalog.GetBodyPrefab((RoR2.BodyIndex)i).GetComponent<RoR2.CharacterBody>().bodyIndex}");
        }
    }
}
