// Stand-in for RoR2 (absent here): IInteractable, something a body's Interactor can use (chests, shrines, pickers...).
namespace RoR2
{
    public partial interface IInteractable
    {
        string GetContextString(Interactor activator);
        Interactability GetInteractability(Interactor activator);
        void OnInteractionBegin(Interactor activator);
        bool ShouldShowOnScanner();
    }
}
