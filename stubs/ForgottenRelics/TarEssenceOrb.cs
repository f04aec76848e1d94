// Stand-in for Forgotten Relics (absent here): TarEssenceOrb, an orb that brings the Essence of Tar to the body it reaches.
using FRCSharp;
using RoR2;
using RoR2.Orbs;

public partial class TarEssenceOrb : Orb
{
    public override void OnArrival()
    {
        CharacterBody body = target && target.healthComponent ? target.healthComponent.body : null;
        if (body && body.master) EssenceOfTarController.Grant(body.master);
    }
}
