// Stand-in for Unity (absent here): the UnityEngine.Playables namespace that src/ imports; nothing here plays a timeline.
namespace UnityEngine.Playables
{
    public partial class PlayableDirector : Behaviour
    {
    }
}
