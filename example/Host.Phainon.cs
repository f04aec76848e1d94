// The start's commands for Phainon's jobs: aim (the lock-on follows the aim), jump, and an item pickup through the game's pickup path.
using System;
using System.Globalization;
using RoR2;
using UnityEngine;

namespace PhainonExample
{
    public sealed partial class Host
    {
        // aim target | aim <x> <y> <z>: points the player's aim at the target's centre or along a world direction.
        void Command_aim(string[] words)
        {
            Vector3 direction = words[1] == "target"
                ? Target.GetBody().corePosition - Body.inputBank.aimOrigin
                : new Vector3(Number(words[1]), Number(words[2]), Number(words[3]));
            Body.inputBank.aimDirection = direction;
            Console.WriteLine($"aim {Body.inputBank.aimDirection}");
        }

        // jump: presses the jump button for one frame; the body's main state takes the jump.
        void Command_jump(string[] words)
        {
            ref InputBankTest.ButtonState jump = ref Body.inputBank.jump;
            jump.PushState(true);
            Tick(1);
            jump = ref Body.inputBank.jump;
            jump.PushState(false);
            Tick(1);
            Console.WriteLine($"jumped: height {Body.footPosition.y:0.##} m, jumps used {Body.characterMotor.jumpCount}");
        }

        // pickup <item>: drops one of the item at the player's feet; he picks it up on the next frame.
        void Command_pickup(string[] words)
        {
            ItemIndex index = ItemCatalog.FindItemIndex(words[1]);
            if (index == ItemIndex.None) { Console.WriteLine("no item " + words[1]); return; }
            GenericPickupController.StandInCreate(new UniquePickup(PickupCatalog.FindPickupIndex(index)), Body.transform.position);
            Tick(1);
            Console.WriteLine($"picked up {words[1]} (now {Player.inventory.GetItemCount(index)})");
        }
    }
}
