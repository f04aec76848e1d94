// Stand-in for RoR2 (absent here): the game's NetworkWriter/NetworkReader extensions for its own types.
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public static partial class NetworkExtensions
    {
        public static void Write(this NetworkWriter writer, HurtBoxReference hurtBoxReference)
        {
            writer.Write(hurtBoxReference.rootObject);
            writer.Write(hurtBoxReference.hurtBoxIndexPlusOne);
        }

        public static HurtBoxReference ReadHurtBoxReference(this NetworkReader reader)
            => new HurtBoxReference { rootObject = reader.ReadGameObject(), hurtBoxIndexPlusOne = reader.ReadByte() };
    }
}
