// Stand-in for Unity (absent here): BaseMeshEffect, the base of graphic effects; its graphic is the one on the same object.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract partial class BaseMeshEffect : UIBehaviour
    {
        protected Graphic graphic => GetComponent<Graphic>();
    }
}
