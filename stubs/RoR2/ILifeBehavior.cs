// Stand-in for RoR2 (absent here): a component on a body told of its death.
namespace RoR2
{
    public partial interface ILifeBehavior
    {
        void OnDeathStart();
    }
}
