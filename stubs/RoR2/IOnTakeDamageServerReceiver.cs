// Stand-in for RoR2 (absent here): a component on a victim told of each damage it takes.
namespace RoR2
{
    public partial interface IOnTakeDamageServerReceiver
    {
        void OnTakeDamageServer(DamageReport damageReport);
    }
}
