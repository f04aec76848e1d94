// Stand-in for R2API (absent here): a network message, handled by OnReceived where it arrives.
namespace R2API.Networking.Interfaces
{
    public partial interface INetMessage : ISerializableObject
    {
        void OnReceived();
    }
}
