// Stand-in for the game's HG library (absent here): a Vector3 with a blend weight (camera parameters).
using UnityEngine;

namespace HG.BlendableTypes
{
    public partial struct BlendableVector3
    {
        public Vector3 value;
        public float alpha;
    }
}
