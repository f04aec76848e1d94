// Stand-in for RoR2 (absent here): BuffDisplay, the row of buff icons of a body: one BuffIcon child per active buff.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.UI
{
    public partial class BuffDisplay : MonoBehaviour
    {
        public CharacterBody source { get; private set; }
        public CharacterBody viewer { get; private set; }
        public readonly List<BuffIcon> buffIcons = new List<BuffIcon>();

        public void SetSource(CharacterBody newSource) => source = newSource;

        public void SetViewer(CharacterBody newViewer) => viewer = newViewer;

        private void Update()
        {
            int used = 0;
            buffIcons.RemoveAll(icon => !icon);
            if (source)
            {
                for (int i = 0; i < BuffCatalog.buffCount; i++)
                {
                    BuffIndex index = (BuffIndex)i;
                    BuffDef def = BuffCatalog.GetBuffDef(index);
                    int count = source.GetBuffCount(index);
                    if (!def || def.isHidden || count <= 0) continue;
                    if (used == buffIcons.Count)
                    {
                        GameObject go = new GameObject("BuffIcon", typeof(RectTransform));
                        go.transform.SetParent(transform, false);
                        buffIcons.Add(go.AddComponent<BuffIcon>());
                    }
                    BuffIcon icon = buffIcons[used++];
                    icon.buffDef = def;
                    icon.buffCount = count;
                    icon.UpdateIcon();
                }
            }
            for (int i = buffIcons.Count - 1; i >= used; i--)
            {
                if (buffIcons[i]) Destroy(buffIcons[i].gameObject);
                buffIcons.RemoveAt(i);
            }
        }
    }
}
