// The start's commands for Khaslana's jobs: move input (his form timer pauses while idle) and a skill button held
// across commands (his brace is held while other things happen).
using System;
using System.Globalization;
using RoR2;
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

        // hold <slot>: pushes the skill's button down and leaves it down (ticks 1 frame); `release <slot>` lets it go.
        void Command_hold(string[] words) => SetButton(words[1], true);

        void Command_release(string[] words) => SetButton(words[1], false);

        void SetButton(string slot, bool down)
        {
            ref InputBankTest.ButtonState button = ref Button(Body.inputBank, slot);
            button.PushState(down);
            Tick(1);
            Console.WriteLine($"{(down ? "holding" : "released")} {slot}");
        }
    }
}
