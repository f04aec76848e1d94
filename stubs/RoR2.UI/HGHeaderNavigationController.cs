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
            public TextMeshProUGUI tmpHeaderText;
            public GameObject headerRoot;
        }

        public List<Header> headers = new List<Header>();
        public GameObject headerHighlightObject;
        public Color selectedTextColor = Color.white;
        public Color unselectedTextColor = Color.gray;
    }
}
