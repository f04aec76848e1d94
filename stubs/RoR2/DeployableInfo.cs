// Stand-in for RoR2 (absent here): one deployable a master keeps in a slot.
namespace RoR2
{
    public partial struct DeployableInfo
    {
        public Deployable deployable;
        public DeployableSlot slot;
    }
}
