// Stand-in for the game's HG library (absent here): a bool with a blend weight (camera parameters).
namespace HG.BlendableTypes
{
    public partial struct BlendableBool
    {
        public bool value;
        public float alpha;
    }
}
