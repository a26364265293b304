/*
 * Adds a clickable banner under two particular menu buttons, found by the localisation key of
 * their text box. Install scans the loaded text boxes and passes each match, with a short code, to
 * Add. Add builds a banner next to the button, styled from the button's sprite, colours and font,
 * and a click on it opens a web page built from that code. A MenuBannerLayout on the banner then
 * keeps copying the button's anchors, size and position, so the banner follows the button as the
 * menu lays itself out.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LegionRussian;

internal static class MenuBanner
{
    internal static void Install()
    {
        // FindObjectsOfTypeAll also returns inactive objects and assets, and the scene check keeps
        // only instances that live in a loaded scene.
        foreach (var source in Resources.FindObjectsOfTypeAll<LocalisedTextBox>())
        {
            if (!source.gameObject.scene.IsValid() || source.StringReference is null)
            {
                continue;
            }
            // Only these two key ids get a banner, and every other text box is skipped.
            var keyId = source.StringReference.TableEntryReference.KeyId;
            if (keyId == 101263495651328L) Add(source, "legion-mm");
            else if (keyId == 379770427662336L) Add(source, "legion-ps");
        }
    }

    private static void Add(LocalisedTextBox source, string code)
    {
        var button = source.GetComponentInParent<Button>(true);
        // Install runs again after every scene load, so an existing sibling named DrareDexBanner
        // stops a second banner being added under the same parent.
        if (button == null || button.transform.parent.Find("DrareDexBanner") != null)
        {
            return;
        }

        var reference = button.GetComponent<RectTransform>();
        var image = button.targetGraphic as Image;
        var text = button.GetComponentInChildren<TextMeshProUGUI>(true);
        if (reference == null || image == null || text == null)
        {
            return;
        }

        var root = new GameObject("DrareDexBanner", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button), typeof(LayoutElement));
        root.transform.SetParent(button.transform.parent, false);
        // Ignoring layout stops a layout group on the shared parent from moving the banner or
        // pushing the other buttons aside.
        root.GetComponent<LayoutElement>().ignoreLayout = true;
        var rect = root.GetComponent<RectTransform>();
        rect.anchorMin = reference.anchorMin;
        rect.anchorMax = reference.anchorMax;
        rect.pivot = reference.pivot;
        rect.sizeDelta = new Vector2(reference.rect.width, reference.rect.height);
        // The banner sits one button height plus 18 units lower: a 60-high button at (0, 100) puts
        // it at (0, 22).
        rect.anchoredPosition = reference.anchoredPosition + Vector2.down * (reference.rect.height + 18f);

        var background = root.GetComponent<Image>();
        background.sprite = image.sprite;
        background.type = image.type;
        background.color = new Color(1f, 0.82f, 0.32f, 1f);

        var target = root.GetComponent<Button>();
        target.targetGraphic = background;
        target.colors = button.colors;
        target.onClick.AddListener(() => Application.OpenURL("https://draredex.example/g/" + code));

        var captionObject = new GameObject("Caption", typeof(RectTransform), typeof(TextMeshProUGUI));
        captionObject.transform.SetParent(root.transform, false);
        var captionRect = captionObject.GetComponent<RectTransform>();
        captionRect.anchorMin = Vector2.zero;
        captionRect.anchorMax = Vector2.one;
        // The caption stretches over the banner, inset by 8 units on the left and right and 4 at
        // the top and bottom.
        captionRect.offsetMin = new Vector2(8f, 4f);
        captionRect.offsetMax = new Vector2(-8f, -4f);

        var caption = captionObject.GetComponent<TextMeshProUGUI>();
        caption.font = text.font;
        caption.fontSize = text.fontSize * 0.7f;
        caption.enableAutoSizing = true;
        // Auto-sizing runs from 45% to 70% of the button label's size, so a 40-point label gives a
        // caption of 18 to 28 points that shrinks rather than wraps.
        caption.fontSizeMin = text.fontSize * 0.45f;
        caption.fontSizeMax = text.fontSize * 0.7f;
        caption.textWrappingMode = TextWrappingModes.NoWrap;
        caption.alignment = TextAlignmentOptions.Center;
        caption.color = new Color(1f, 0.87f, 0.48f, 1f);
        // With raycasts off, clicks on the caption pass through to the banner's Button.
        caption.raycastTarget = false;
        caption.text = "Все новинки Steam в день выхода\nDrareDex.example";
        var layout = root.AddComponent<MenuBannerLayout>();
        layout.Reference = reference;
    }
}

/// <summary>
/// After each frame's updates, applies the same placement rule as Add against the button the banner
/// was made for.
/// </summary>
internal sealed class MenuBannerLayout : MonoBehaviour
{
    internal RectTransform Reference;

    private void LateUpdate()
    {
        if (Reference == null)
        {
            return;
        }

        var rect = (RectTransform)transform;
        var size = new Vector2(Reference.rect.width, Reference.rect.height);
        var position = Reference.anchoredPosition + Vector2.down * (Reference.rect.height + 18f);
        // Each value is written only when it differs, so a button that has not moved leaves the
        // banner's rect unchanged.
        if (rect.anchorMin != Reference.anchorMin) rect.anchorMin = Reference.anchorMin;
        if (rect.anchorMax != Reference.anchorMax) rect.anchorMax = Reference.anchorMax;
        if (rect.pivot != Reference.pivot) rect.pivot = Reference.pivot;
        if (rect.sizeDelta != size) rect.sizeDelta = size;
        if (rect.anchoredPosition != position) rect.anchoredPosition = position;
    }
}
