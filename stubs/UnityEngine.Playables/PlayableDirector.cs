// Stand-in for Unity (absent here): PlayableDirector holding its asset, time and play state (nothing is evaluated).
namespace UnityEngine.Playables
{
    public partial class PlayableDirector : Behaviour
    {
        public Object playableAsset { get; set; }
        public double time { get; set; }
        public PlayState state { get; private set; } = PlayState.Paused;
        public void Play() => state = PlayState.Playing;
        public void Pause() => state = PlayState.Paused;
        public void Stop() { state = PlayState.Paused; time = 0; }
    }

    public enum PlayState { Paused, Playing }
}
