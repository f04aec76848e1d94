// Stand-in for RoR2 (absent here): HGHeaderNavigationController, a tab bar: header buttons that each show one panel.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace RoR2.UI
{
    public partial class HGHeaderNavigationController : MonoBehaviour
    {
        [Serializable]
        public partial struct Header
        {
            public MPButton headerButton;
            public string headerName;
            public TextMeshProUGUI tmpHeaderText;
            public GameObject headerRoot;
        }

        public List<Header> headers = new List<Header>();
        public GameObject headerHighlightObject;
        public Color selectedTextColor = Color.white;
        public Color unselectedTextColor = Color.gray;
        public int currentHeaderIndex { get; private set; }

        public void ChooseHeaderByButton(MPButton button)
        {
            for (int i = 0; i < headers.Count; i++)
                if (headers[i].headerButton == button) ChooseHeader(i);
        }

        public void ChooseHeader(int index)
        {
            currentHeaderIndex = index;
            for (int i = 0; i < headers.Count; i++)
            {
                Header header = headers[i];
                if (header.headerRoot) header.headerRoot.SetActive(i == index);
                if (header.tmpHeaderText) header.tmpHeaderText.color = i == index ? selectedTextColor : unselectedTextColor;
            }
        }
    }
}
