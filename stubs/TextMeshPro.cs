// Stand-in for TextMeshPro (TMPro), which can't be had here; it renders nothing.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        private string value;

        public string text
        {
            get => value;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => this.value = value;
        }

        public TMP_FontAsset font;
        public float fontSize, fontSizeMin, fontSizeMax;
        public bool enableAutoSizing;
        public TextWrappingModes textWrappingMode;
        public TextAlignmentOptions alignment;
    }

    public sealed class TextMeshProUGUI : TMP_Text
    {
    }

    public sealed class TMP_FontAsset : ScriptableObject
    {
        public bool isMultiAtlasTexturesEnabled;

        public static TMP_FontAsset CreateFontAsset(Font font) => CreateInstance<TMP_FontAsset>();

        /// <summary>
        /// Always succeeds and adds nothing, while TextMeshPro returns false and lists the
        /// characters the source font lacks.
        /// </summary>
        public bool TryAddCharacters(string characters, out string missingCharacters)
        {
            missingCharacters = "";
            return true;
        }
    }

    public static class TMP_Settings
    {
        public static readonly List<TMP_FontAsset> fallbackFontAssets = new List<TMP_FontAsset>();
    }

    public enum TextWrappingModes
    {
        NoWrap
    }

    public enum TextAlignmentOptions
    {
        Center
    }
}
