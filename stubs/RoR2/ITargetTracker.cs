// Stand-in for RoR2 (absent here): ITargetTracker, a component that reports the hurt box it is locked on.
namespace RoR2
{
    public partial interface ITargetTracker
    {
        HurtBox GetTrackingTarget();
    }
}
