// Stand-in for Unity's Localization package (not the package): only the English entries.
// A LocalizedString holds its English entry as a format and formats it with its Arguments;
// a LocalizedSprite holds its sprite. The components put the result into the Text or Image on
// their own GameObject.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.Localization
{
    [Serializable]
    public class LocalizedString
    {
        public delegate void ChangeHandler(string value);

        /// <summary>Stub-only: the English entry, a string.Format format.</summary>
        public string English = "";

        public IList<object> Arguments;

        [NonSerialized] private ChangeHandler handlers;

        public LocalizedString() { }

        public LocalizedString(string englishFormat) { English = englishFormat; }

        /// <summary>A new handler is called at once with the current string, as in Unity.</summary>
        public event ChangeHandler StringChanged
        {
            add
            {
                handlers += value;
                value?.Invoke(GetLocalizedString());
            }
            remove { handlers -= value; }
        }

        public string GetLocalizedString()
        {
            if (Arguments == null || Arguments.Count == 0) return English;
            object[] args = new object[Arguments.Count];
            Arguments.CopyTo(args, 0);
            return string.Format(English, args);
        }

        public void RefreshString()
        {
            handlers?.Invoke(GetLocalizedString());
        }
    }

    [Serializable]
    public class LocalizedSprite
    {
        public Sprite sprite;

        public LocalizedSprite() { }

        public LocalizedSprite(Sprite sprite) { this.sprite = sprite; }
    }
}

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour
    {
        [SerializeField] private LocalizedString m_StringReference;

        /// <summary>
        /// Setting a string shows it in the Text on this GameObject, and again whenever it is
        /// refreshed. Null clears the text.
        /// </summary>
        public LocalizedString StringReference
        {
            get => m_StringReference;
            set
            {
                if (m_StringReference != null) m_StringReference.StringChanged -= UpdateString;
                m_StringReference = value;
                if (value != null) value.StringChanged += UpdateString;
                else UpdateString("");
            }
        }

        public void RefreshString() => m_StringReference?.RefreshString();

        private void UpdateString(string value)
        {
            Text text = GetComponent<Text>();
            if (text != null) text.text = value;
        }
    }

    public class LocalizeSpriteEvent : MonoBehaviour
    {
        [SerializeField] private LocalizedSprite m_AssetReference;

        /// <summary>Setting a sprite shows it in the Image on this GameObject.</summary>
        public LocalizedSprite AssetReference
        {
            get => m_AssetReference;
            set
            {
                m_AssetReference = value;
                Image image = GetComponent<Image>();
                if (image != null && value != null) image.sprite = value.sprite;
            }
        }
    }
}
