// Stand-in for Forgotten Relics (absent here): TarEssenceOrb, an orb that brings the Essence of Tar to the body it reaches.
using System;
using FRCSharp;
using MonoMod.RuntimeDetour;
using RoR2;
using RoR2.Orbs;

public partial class TarEssenceOrb : Orb
{
    public override void OnArrival()
        => Hook.StandInRun(typeof(TarEssenceOrb).GetMethod(nameof(OnArrival)), new Action<TarEssenceOrb>(s => s.OnArrivalBody()), this);

    private void OnArrivalBody()
    {
        CharacterBody body = target && target.healthComponent ? target.healthComponent.body : null;
        if (body && body.master) EssenceOfTarController.Grant(body.master);
    }
}
