// Stand-in for RoR2 (absent here): LanguageTextMeshController, a text that shows a language token (formatted with its arguments).
using TMPro;
using UnityEngine;

namespace RoR2.UI
{
    public partial class LanguageTextMeshController : MonoBehaviour
    {
        [SerializeField] private string _token;
        private object[] _formatArgs = new object[0];
        public TMP_Text textMeshPro;

        public string token
        {
            get => _token;
            set { if (_token == value) return; _token = value; UpdateLabel(); }
        }

        public object[] formatArgs
        {
            get => _formatArgs;
            set { _formatArgs = value ?? new object[0]; UpdateLabel(); }
        }

        public string resolvedString { get; private set; }

        private void Awake()
        {
            if (!textMeshPro) textMeshPro = GetComponent<TMP_Text>();
            UpdateLabel();
        }

        private void Start() => UpdateLabel();

        public void UpdateLabel()
        {
            string text = string.IsNullOrEmpty(_token) ? "" : Language.GetString(_token);
            if (_formatArgs.Length > 0)
            {
                try { text = string.Format(text, _formatArgs); }
                catch (System.FormatException) { }
            }
            resolvedString = text;
            if (textMeshPro) textMeshPro.text = text;
        }
    }
}
