// Stand-in for RoR2 (absent here): forces the stand-in vanilla content (RoR2Content, DLC*Content, JunkContent) into the catalogs.
namespace RoR2
{
    internal static partial class StandInVanillaContent
    {
        private static bool touched;
        internal static void Touch()
        {
            if (touched) return;
            touched = true;
            System.Type[] holders =
            {
                typeof(RoR2Content.Items), typeof(RoR2Content.Buffs), typeof(DLC1Content.Items), typeof(DLC1Content.Buffs),
                typeof(DLC2Content.Items), typeof(DLC2Content.Buffs), typeof(DLC3Content.Items), typeof(DLC3Content.Buffs),
                typeof(DLC4Content.Items), typeof(DLC4Content.Buffs), typeof(DLC4Content.KeyItems), typeof(JunkContent.Items), typeof(JunkContent.Buffs),
            };
            foreach (var t in holders) System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
        }
    }
}
