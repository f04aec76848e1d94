// Stand-in for RoR2 (absent here): the set of procs already in a chain of hits.
namespace RoR2
{
    public partial struct ProcChainMask
    {
        public ulong mask;
        public void AddProc(ProcType procType) => mask |= 1ul << (int)procType;
        public bool HasProc(ProcType procType) => (mask & (1ul << (int)procType)) != 0;
        public override string ToString() => mask.ToString();
    }
}
