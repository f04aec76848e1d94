// Stand-in for Unity (absent here): Avatar, a named object.
namespace UnityEngine
{
    public partial class Avatar : Object { }
}
