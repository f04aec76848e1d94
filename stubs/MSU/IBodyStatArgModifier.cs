// Stand-in for Moonstorm Shared Utils (absent here): IBodyStatArgModifier, an item or buff behaviour that changes R2API's stat arguments.
using static R2API.RecalculateStatsAPI;

namespace MSU
{
    public partial interface IBodyStatArgModifier
    {
        void ModifyStatArguments(StatHookEventArgs args);
    }
}
