// Stand-in for Hunk (absent here): the mod's plug-in, which adds the G-Virus infection buff and the parasite body to the game's catalogs.
using System.Collections;
using BepInEx;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

namespace HunkMod
{
    [BepInPlugin("com.rob.Hunk", "Hunk", "1.0.0")]
    public partial class HunkPlugin : BaseUnityPlugin, IContentPackProvider
    {
        public static BuffDef infectedBuff;
        public static GameObject parasiteBodyPrefab;

        public string identifier => "com.rob.Hunk";

        private void Awake()
        {
            infectedBuff = ScriptableObject.CreateInstance<BuffDef>();
            infectedBuff.name = "buffHunkInfected";
            infectedBuff.isDebuff = true;
            parasiteBodyPrefab = StandInPrefabs.BodyPrefab("RobHunkParasiteBody").gameObject;
            ContentManager.collectContentPackProviders += add => add(this);
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args) { yield break; }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            args.output.buffDefs.Add(infectedBuff);
            args.output.bodyPrefabs.Add(parasiteBodyPrefab);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args) { yield break; }
    }
}
