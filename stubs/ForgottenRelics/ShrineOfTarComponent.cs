// Stand-in for Forgotten Relics (absent here): the Shrine of Tar, whose purchase begins the tar: its buyer gets the Essence of Tar.
using System;
using MonoMod.RuntimeDetour;
using RoR2;
using UnityEngine;

namespace FRCSharp
{
    public partial class ShrineOfTarComponent : MonoBehaviour
    {
        private void Awake()
        {
            PurchaseInteraction purchase = GetComponent<PurchaseInteraction>();
            if (purchase) purchase.onPurchase.AddListener(Begin);
        }

        public void Begin(Interactor interactor)
            => Hook.StandInRun(typeof(ShrineOfTarComponent).GetMethod(nameof(Begin)), new Action<ShrineOfTarComponent, Interactor>((s, i) => s.BeginBody(i)), this, interactor);

        private void BeginBody(Interactor interactor)
        {
            CharacterBody body = interactor ? interactor.GetComponent<CharacterBody>() : null;
            if (!body || !body.master) return;
            EssenceOfTarController.Grant(body.master);
            Debug.Log($"Shrine of Tar: {body.name} takes the Essence of Tar.");
        }
    }
}
