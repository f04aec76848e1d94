/*
 * Creates a SkinDef at runtime whose renderer infos are held in a separate SkinDefParams object
 * linked through skinDefParams, with no base skins and an optional unlock.
 */
using RoR2;
using UnityEngine;

namespace PhainonMod.Modules
{
    internal static class Skins
    {
        internal static SkinDef CreateSkinDef(string name, string nameToken, Sprite icon, CharacterModel.RendererInfo[] rendererInfos, GameObject root, UnlockableDef unlockableDef = null)
        {
            SkinDefParams skinDefParams = ScriptableObject.CreateInstance<SkinDefParams>();
            skinDefParams.name = name + "Params";
            // Clone gives the params their own array, so later changes to the caller's array don't
            // reach the skin; a null input becomes an empty array.
            skinDefParams.rendererInfos = rendererInfos != null ? (CharacterModel.RendererInfo[])rendererInfos.Clone() : System.Array.Empty<CharacterModel.RendererInfo>();

            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = name;
            skinDef.nameToken = nameToken;
            skinDef.icon = icon;
            skinDef.unlockableDef = unlockableDef;
            skinDef.rootObject = root;
            skinDef.baseSkins = System.Array.Empty<SkinDef>();
            skinDef.skinDefParams = skinDefParams;

            return skinDef;
        }
    }
}
