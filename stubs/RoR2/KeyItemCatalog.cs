// Stand-in for RoR2 (absent here): the catalog of key items (DLC4Content.KeyItems).
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public static partial class KeyItemCatalog
    {
        private static readonly List<KeyItemDef> defs = new List<KeyItemDef>();
        static KeyItemCatalog() { StandInVanillaContent.Touch(); }
        public static int keyItemCount => defs.Count;

        internal static KeyItemDef StandInVanilla(string name)
        {
            var def = ScriptableObject.CreateInstance<KeyItemDef>();
            def.name = name;
            def.keyItemIndex = (KeyItemIndex)defs.Count;
            defs.Add(def);
            return def;
        }
    }
}
