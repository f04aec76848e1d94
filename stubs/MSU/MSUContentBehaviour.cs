// Stand-in for Moonstorm Shared Utils (absent here): MSUContentBehaviour, a body's component that hands R2API's stat arguments to each of the body's stat modifiers.
using System.Collections.Generic;
using UnityEngine;
using static R2API.RecalculateStatsAPI;

namespace MSU
{
    public partial class MSUContentBehaviour : MonoBehaviour
    {
        public readonly List<IBodyStatArgModifier> bodyStatArgModifiers = new List<IBodyStatArgModifier>();

        public void GetStatCoefficients(StatHookEventArgs args)
        {
            foreach (IBodyStatArgModifier modifier in bodyStatArgModifiers) modifier.ModifyStatArguments(args);
        }
    }
}
