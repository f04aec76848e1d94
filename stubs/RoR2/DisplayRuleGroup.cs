// Stand-in for RoR2 (absent here): the display rules of one item or equipment.
namespace RoR2
{
    public partial struct DisplayRuleGroup
    {
        public ItemDisplayRule[] rules;
        public static readonly DisplayRuleGroup empty = new DisplayRuleGroup { rules = System.Array.Empty<ItemDisplayRule>() };
        public bool isEmpty => rules == null || rules.Length == 0;
    }
}
