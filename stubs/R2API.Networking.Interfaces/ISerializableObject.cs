// Stand-in for R2API (absent here): an object written to and read from a network message.
using UnityEngine.Networking;

namespace R2API.Networking.Interfaces
{
    public partial interface ISerializableObject
    {
        void Serialize(NetworkWriter writer);
        void Deserialize(NetworkReader reader);
    }
}
