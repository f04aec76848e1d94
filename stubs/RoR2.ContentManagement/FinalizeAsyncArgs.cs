// Stand-in for RoR2 (absent here): FinalizeAsyncArgs, the progress holder and final pack of a provider's finalize step.
namespace RoR2.ContentManagement
{
    public partial class FinalizeAsyncArgs
    {
        public ContentPack finalContentPack;
        public float progress;
        public void ReportProgress(float fraction) => progress = fraction;
    }
}
