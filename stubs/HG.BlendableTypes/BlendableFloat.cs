// Stand-in for the game's HG library (absent here): a float with a blend weight (camera parameters).
namespace HG.BlendableTypes
{
    public partial struct BlendableFloat
    {
        public float value;
        public float alpha;
    }
}
