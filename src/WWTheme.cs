using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WWFlyers
{
    /// <summary>
    /// The look of every screen (parchment and brass on dark wood) and the builders that lay out
    /// the UI in code. Box pivots on its anchor, so positions measure from that corner or edge;
    /// Label and MakeButton put their text and button in a stretched child of the given rect.
    /// </summary>
    public static class WWTheme
    {
        public static readonly Color Brass = new Color(0.784f, 0.627f, 0.29f);
        public static readonly Color Parchment = new Color(0.93f, 0.88f, 0.74f);
        public static readonly Color ParchmentDark = new Color(0.7f, 0.63f, 0.49f);
        public static readonly Color Panel = new Color(0.09f, 0.07f, 0.05f, 0.85f);
        public static readonly Color Friend = new Color(0.361f, 0.659f, 1f);
        public static readonly Color Foe = new Color(1f, 0.302f, 0.259f);
        /// <summary>Button lettering: dark ink on the light button faces.</summary>
        static readonly Color Ink = new Color(0.16f, 0.11f, 0.06f);

        /// <summary>A new root overlay canvas, scaled from 1920x1080, that takes clicks.</summary>
        public static Canvas MakeCanvas(string name, int sortingOrder)
        {
            GameObject go = new GameObject(name, typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            Canvas canvas = go.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = sortingOrder;
            CanvasScaler scaler = go.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 0.5f;
            return canvas;
        }

        /// <summary>An empty child stretched over the whole parent.</summary>
        public static RectTransform Fill(this Transform parent, string name) => Rect(parent, name);

        /// <summary>A child stretched over the parent, its edges moved in by the insets (offsetMin / offsetMax).</summary>
        public static RectTransform Rect(this Transform parent, string name, Vector2 insetMin = default, Vector2 insetMax = default) =>
            Rect(parent, name, Vector2.zero, Vector2.one, insetMin, insetMax);

        /// <summary>A child spanning the anchors' part of the parent, its edges moved in by the insets.</summary>
        public static RectTransform Rect(this Transform parent, string name, Vector2 anchorMin, Vector2 anchorMax, Vector2 insetMin, Vector2 insetMax)
        {
            RectTransform r = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            r.SetParent(parent, false);
            r.anchorMin = anchorMin;
            r.anchorMax = anchorMax;
            r.offsetMin = insetMin;
            r.offsetMax = insetMax;
            return r;
        }

        /// <summary>A child of a fixed size, placed at pos from its anchor (which is also its pivot).</summary>
        public static RectTransform Box(this Transform parent, string name, Vector2 anchor, Vector2 pos, Vector2 size)
        {
            RectTransform r = Rect(parent, name, anchor, anchor, Vector2.zero, Vector2.zero);
            r.pivot = anchor;
            r.anchoredPosition = pos;
            r.sizeDelta = size;
            return r;
        }

        /// <summary>A stretched child image: a page background or a bar's fill.</summary>
        public static Image Img(this Transform parent, string name, Color color) => Backing(Fill(parent, name), color);

        /// <summary>Gives r itself a flat image.</summary>
        public static Image Backing(this RectTransform r, Color color)
        {
            Image img = r.gameObject.AddComponent<Image>();
            img.color = color;
            return img;
        }

        /// <summary>Text in a child "Text" stretched over r; it lets clicks through.</summary>
        public static TextMeshProUGUI Label(this RectTransform r, string text, float size, Color color,
            TextAlignmentOptions align = TextAlignmentOptions.Center, FontStyles style = FontStyles.Normal)
        {
            TextMeshProUGUI t = Fill(r, "Text").gameObject.AddComponent<TextMeshProUGUI>();
            t.text = text;
            t.fontSize = size;
            t.color = color;
            t.alignment = align;
            t.fontStyle = style;
            t.raycastTarget = false;
            return t;
        }

        /// <summary>A button filling r (as its child), parchment unless a colour is given, with its label in a child "Text".</summary>
        public static Button MakeButton(this RectTransform r, string text, float size, UnityAction onClick, Color? color = null)
        {
            RectTransform face = Fill(r, "Button");
            Button b = face.gameObject.AddComponent<Button>();
            b.targetGraphic = Backing(face, color ?? Parchment);
            face.Label(text, size, Ink, TextAlignmentOptions.Center, FontStyles.Bold);
            b.onClick.AddListener(onClick);
            return b;
        }

        /// <summary>A text field on r showing the placeholder while empty.</summary>
        public static TMP_InputField MakeInput(this RectTransform r, string placeholder, string initial)
        {
            TMP_InputField field = r.gameObject.AddComponent<TMP_InputField>();
            field.targetGraphic = Backing(r, Panel);
            RectTransform area = Rect(r, "Area", new Vector2(16, 4), new Vector2(-16, -4));
            field.placeholder = area.Label(placeholder, 30, ParchmentDark, TextAlignmentOptions.Left, FontStyles.Italic);
            field.textComponent = area.Label("", 30, Parchment, TextAlignmentOptions.Left);
            field.text = initial;
            return field;
        }

        /// <summary>A 0..1 slider named name on a brass track; onChanged hears the player's changes, not the starting value.</summary>
        public static Slider MakeSlider(this RectTransform parent, string name, Vector2 anchor, Vector2 pos, Vector2 size,
            float value, UnityAction<float> onChanged)
        {
            RectTransform r = Box(parent, name, anchor, pos, size);
            Slider s = r.gameObject.AddComponent<Slider>();
            s.targetGraphic = Backing(r, Brass);
            s.value = value;
            s.onValueChanged.AddListener(onChanged);
            return s;
        }

        /// <summary>Sets a MakeButton button's label (rich text).</summary>
        public static void SetText(Button b, string text) { b.transform.Find("Text").GetComponent<TMP_Text>().text = text; }

        public static void SetButtonColor(Button b, Color c) { b.targetGraphic.color = c; }

        /// <summary>A side's own colour: blue Allies, red Axis, grey for no side.</summary>
        public static Color TeamColor(Team t) => TeamInfo.Colour(t);

        /// <summary>Friend or foe as seen by viewer; with no viewer (or no side) the side's own colour.</summary>
        public static Color Rel(Team t, Team viewer) =>
            t == Team.None || viewer == Team.None ? TeamColor(t) : t == viewer ? Friend : Foe;
    }
}
