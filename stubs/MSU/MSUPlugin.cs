// Stand-in for Moonstorm Shared Utils (absent here): the mod's plug-in, which runs each body's MSUContentBehaviour from R2API's stat hook.
using BepInEx;
using R2API;

namespace MSU
{
    [BepInPlugin("com.TeamMoonstorm.MSU", "MSU", "1.0.0")]
    public partial class MSUPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            RecalculateStatsAPI.GetStatCoefficients += (body, args) =>
            {
                if (body && body.TryGetComponent(out MSUContentBehaviour content)) content.GetStatCoefficients(args);
            };
        }
    }
}
