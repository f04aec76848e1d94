// Stand-in for BaseVoiceoverLib (absent here): a registered voiceover: which component a body (and skin) gets, and what runs on lobby select.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace BaseVoiceoverLib
{
    public partial class VoiceoverInfo
    {
        public static readonly List<VoiceoverInfo> voiceoverList = new List<VoiceoverInfo>();

        public Type type;
        public SkinDef skinDef;
        public string bodyName;
        public event Action<GameObject> selectActions;

        // What the character select runs when this body is picked: the lobby actions on its display.
        public void StandInSelect(GameObject mannequin) => selectActions?.Invoke(mannequin);

        public VoiceoverInfo(Type type, SkinDef skinDef, string bodyName)
        {
            if (!typeof(BaseVoiceoverComponent).IsAssignableFrom(type))
                throw new ArgumentException(type + " is not a BaseVoiceoverComponent.", nameof(type));
            this.type = type;
            this.skinDef = skinDef;
            this.bodyName = bodyName;
        }

        // Listed once, and the body's prefab gets the voice component, so every body spawned from it speaks.
        public void Register()
        {
            if (voiceoverList.Contains(this)) return;
            voiceoverList.Add(this);
            GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
            if (bodyPrefab && !bodyPrefab.GetComponent(type)) bodyPrefab.AddComponent(type);
        }
    }
}
