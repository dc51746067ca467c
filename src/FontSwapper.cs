/*
 * Swaps the font of every UI and world text, either in the loaded scenes or under one parent, to
 * the font family chosen by PersistentManager.instance.selectedFontIndex. Each FontType holds
 * matching variation slots for TextMeshPro fonts and legacy Text fonts. ApplySelectedFontType
 * finds which slot a text's current font occupies in any family, then sets the selected family's
 * font from that same slot. The slot index is the only link between families, so the families must
 * list their variations in the same order.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[System.Serializable]
public class FontSwapper
{
    [Header("Fonts")]
    [SerializeField] private FontType[] _fonts;
    public FontType[] fonts { get { return _fonts; } }

    /// <summary>
    /// Passing null searches every loaded object, including inactive ones; passing a parent limits
    /// the search to that object and its children. The three loops differ only in the component
    /// type they handle.
    /// </summary>
    public void ApplySelectedFontType(GameObject parent = null)
    {
        Debug.Log("APPLY FONT OF INDEX " + PersistentManager.instance.selectedFontIndex);

        var textMeshProUGUIs = Search<TextMeshProUGUI>(parent, true);
        var textMeshPros = Search<TextMeshPro>(parent, true);
        var standardText = Search<Text>(parent, true);

        foreach (var t in textMeshProUGUIs)
        {
            int variationIndex = -1;
            //Search for font variation
            for (int i = 0; i < _fonts.Length; i++)
            {
                // The first family whose variations contain this text's current font decides the
                // slot. Example: families A and B each list [regular, bold]; a text using B's bold
                // gets 1, and selecting A then sets A's bold. A font that no family contains
                // leaves -1, which ApplyTo turns into slot 0.
                variationIndex = _fonts[i].GetVariationIndex(t);
                if (variationIndex >= 0)
                    break;
            }
            _fonts[PersistentManager.instance.selectedFontIndex].ApplyTo(t, variationIndex);
        }

        foreach (var t in textMeshPros)
        {
            int variationIndex = -1;
            //Search for font variation
            for (int i = 0; i < _fonts.Length; i++)
            {
                variationIndex = _fonts[i].GetVariationIndex(t);
                if (variationIndex >= 0)
                    break;
            }
            _fonts[PersistentManager.instance.selectedFontIndex].ApplyTo(t, variationIndex);
        }

        foreach (var t in standardText)
        {
            int variationIndex = -1;
            //Search for font variation
            for (int i = 0; i < _fonts.Length; i++)
            {
                variationIndex = _fonts[i].GetVariationIndex(t);
                if (variationIndex >= 0)
                    break;
            }
            _fonts[PersistentManager.instance.selectedFontIndex].ApplyTo(t, variationIndex);
        }
    }

    private T[] Search<T>(GameObject parent = null, bool includeInactive = true) where T : Object
    {
        T[] comps;

        if (parent == null)
        {
            // The includeInactive flag lets texts on hidden panels switch fonts as well.
            comps = (T[])Object.FindObjectsOfType(typeof(T), includeInactive);
        }
        else
        {
            comps = parent.GetComponentsInChildren<T>(includeInactive);
        }

        return comps;
    }

    [System.Serializable]
    public class FontType
    {
        [SerializeField] private string labelKey;
        [SerializeField] private Asset[] variations;

        public string GetLabelKey()
        {
            return labelKey;
        }

        /// <summary>
        /// Matches by reference and returns the first slot holding this TMP asset, or -1.
        /// </summary>
        private int GetVariationIndex(TMP_FontAsset font)
        {
            for (int i = 0; i < variations.Length; i++)
            {
                if (variations[i].tmpFontAsset == font)
                    return i;
            }

            return -1;
        }

        public int GetVariationIndex(TextMeshProUGUI text)
        {
            return GetVariationIndex(text.font);
        }

        public int GetVariationIndex(TextMeshPro text)
        {
            return GetVariationIndex(text.font);
        }

        /// <summary>
        /// Legacy Text is matched against standardFontAsset instead, but the returned slot uses the
        /// same index space as the TMP lookups.
        /// </summary>
        public int GetVariationIndex(Text text)
        {
            for (int i =0; i< variations.Length; i++)
            {
                if (variations[i].standardFontAsset == text.font)
                    return i;
            }

            return -1;
        }


        public void ApplyTo(TextMeshProUGUI text, int variationIndex = -1)
        {
            // A negative index, meaning the text's font was not found in any family, falls back to
            // the first variation. A null asset in the chosen slot leaves the text's font
            // unchanged.
            variationIndex = variationIndex >= 0 ? variationIndex : 0;
            if (variations[variationIndex].tmpFontAsset != null)
                text.font = variations[variationIndex].tmpFontAsset;
        }

        public void ApplyTo(TextMeshPro text, int variationIndex = -1)
        {
            variationIndex = variationIndex >= 0 ? variationIndex : 0;
            if (variations[variationIndex].tmpFontAsset != null)
                text.font = variations[variationIndex].tmpFontAsset;
        }

        public void ApplyTo(Text text, int variationIndex = -1)
        {
            variationIndex = variationIndex >= 0 ? variationIndex : 0;
            if (variations[variationIndex].standardFontAsset != null)
                text.font = variations[variationIndex].standardFontAsset;
        }



        [System.Serializable]
        public class Asset
        {
            /// <summary>
            /// Describes one variation in both text systems. Either field may be left empty, and
            /// ApplyTo then skips that text type.
            /// </summary>
            public TMP_FontAsset tmpFontAsset;
            public Font standardFontAsset;
        }
    }
}
