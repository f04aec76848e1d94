// Stand-in for RoR2 (absent here): LoadStaticContentAsyncArgs, the progress holder passed to a provider's static load step.
namespace RoR2.ContentManagement
{
    public partial class LoadStaticContentAsyncArgs
    {
        public float progress;
        public void ReportProgress(float fraction) => progress = fraction;
    }
}
