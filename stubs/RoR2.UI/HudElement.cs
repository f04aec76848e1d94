// Stand-in for RoR2 (absent here): HudElement, a HUD part that learns its HUD and the body the HUD shows.
using System;
using UnityEngine;

namespace RoR2.UI
{
    public partial class HudElement : MonoBehaviour
    {
        private HUD _hud;
        private GameObject _targetBodyObject;

        public event Action<CharacterBody> onTargetBodyDiscovered;
        public event Action<CharacterBody> onTargetBodyLost;

        public CharacterBody targetCharacterBody { get; private set; }

        public HUD hud
        {
            get => _hud;
            set => _hud = value;
        }

        public GameObject targetBodyObject
        {
            get => _targetBodyObject;
            set
            {
                if (_targetBodyObject == value) return;
                CharacterBody old = targetCharacterBody;
                _targetBodyObject = value;
                targetCharacterBody = value ? value.GetComponent<CharacterBody>() : null;
                if (old) onTargetBodyLost?.Invoke(old);
                if (targetCharacterBody) onTargetBodyDiscovered?.Invoke(targetCharacterBody);
            }
        }
    }
}
