// Stand-in for the generated IL hook events of RoR2.CharacterAI.BaseAI (absent here): a manipulator runs at once over an empty body.
using MonoMod.Cil;

namespace IL.RoR2.CharacterAI
{
    public static partial class BaseAI
    {
        public static event ILContext.Manipulator FindEnemyHurtBox { add => ILContext.StandInRun("RoR2.CharacterAI.BaseAI", "FindEnemyHurtBox", value); remove { } }
        public static event ILContext.Manipulator GameObjectPassesSkillDriverFilters { add => ILContext.StandInRun("RoR2.CharacterAI.BaseAI", "GameObjectPassesSkillDriverFilters", value); remove { } }
        public static event ILContext.Manipulator OnBodyDamaged { add => ILContext.StandInRun("RoR2.CharacterAI.BaseAI", "OnBodyDamaged", value); remove { } }
        public static event ILContext.Manipulator OnServerDamageDealt { add => ILContext.StandInRun("RoR2.CharacterAI.BaseAI", "OnServerDamageDealt", value); remove { } }
    }
}
