// Stand-in for RoR2 (absent here): WaitToBeginScrappingDrone, the drone scrapper's short wait before it scraps a drone.
namespace EntityStates.DroneScrapper
{
    public partial class WaitToBeginScrappingDrone : EntityState
    {
        public static float duration = 0.5f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration) outer.SetNextStateToMain();
        }
    }
}
