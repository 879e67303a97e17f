/*
 * Draws a square top-down minimap, bottom-right anchored, showing the living units of the current
 * round. Build creates the panel, the two trench lines with their labels, the player marker and
 * the legend, and reads the field's extents once. Each LateUpdate, while a match is playing or has
 * ended, walks Damageable.All, maps each unit's world position to panel pixels, and paints it with
 * an image taken from a pool that grows on demand; pool images not used in the frame are hidden.
 * The map is turned half around for the Central side, and the player's own plane or gun gets a
 * separate marker drawn on top.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace WWFlyers
{
    /// <summary>
    /// Top-down map of the field with every aircraft, tank, cannon and soldier in the round, drawn with
    /// UGUI: one pooled image per thing, plus the two trench lines and a mark for your own plane or gun.
    ///
    /// When viewing as the Central side the map is mirrored, so each player's own trench stays in the
    /// same place on screen.
    /// </summary>
    public class MinimapUI : MonoBehaviour
    {
        /// <summary>
        /// Side length of the square panel in pixels; it also scales ToMap and sets the trench line
        /// width.
        /// </summary>
        const float Size = 340f;

        RectTransform panel;
        /// <summary>
        /// Grows as needed and never shrinks; the images are hidden when unused, not destroyed.
        /// </summary>
        readonly List<Image> pool = new List<Image>();
        /// <summary>
        /// Kept out of the pool, so the pool's hiding pass never touches it.
        /// </summary>
        RectTransform playerDot;
        TextMeshProUGUI lblSouth, lblNorth, legend;
        RectTransform lineSouth, lineNorth;
        /// <summary>
        /// How many pool images have been handed out this frame; reset to 0 at the start of each
        /// draw.
        /// </summary>
        int used;
        /// <summary>
        /// Half-extents of the mapped area in world units, read once in Build.
        /// </summary>
        float extX, extZ;

        /// <summary>
        /// Components must be created through this method, because LateUpdate uses panel, legend,
        /// the lines and extX / extZ, which are set only here.
        /// </summary>
        public static MinimapUI Build(Transform parent)
        {
            GameObject go = WWTheme.Fill(parent, "Minimap").gameObject;
            MinimapUI m = go.AddComponent<MinimapUI>();
            m.panel = WWTheme.Box(go.transform, "Panel", new Vector2(1, 0), new Vector2(-30, 56), new Vector2(Size, Size));
            WWTheme.Backing(m.panel, new Color(0.07f, 0.10f, 0.13f, 0.86f));
            Outline outline = m.panel.gameObject.AddComponent<Outline>();
            outline.effectColor = WWTheme.Brass;
            outline.effectDistance = new Vector2(3, -3);
            // The mask clips everything outside the panel, including dots clamped to the edge.
            m.panel.gameObject.AddComponent<RectMask2D>();          // edge soldiers are clipped, not overflowing

            BattleCatalog cat = BattleCatalog.I;
            // The map covers the field plus a margin of 110 units across and 150 units along its
            // length; a half-width of 1000 gives extX = 1110.
            m.extX = cat.fieldHalfWidth + 110f;
            m.extZ = cat.fieldHalfLength + 150f;

            // Trench lines: which one is "your" line changes with your side
            m.lineSouth = TrenchLine(m.panel, "TrenchS");
            // Placed only at their centres here; LateUpdate moves them every frame.
            m.lineNorth = TrenchLine(m.panel, "TrenchN");
            m.lblSouth = Tag(m.panel, "YOUR LINES", WWTheme.Friend);
            m.lblNorth = Tag(m.panel, "ENEMY LINES", WWTheme.Foe);

            // Not pooled, so it lives apart from the unit markers.
            m.playerDot = m.MakeDot("You", new Color(1f, 0.95f, 0.4f), 13f, false).rectTransform;
            RectTransform nose = WWTheme.Img(m.playerDot, "Nose", Color.white).rectTransform;
            // A small bar at the top centre of the dot marks its front; rotating the dot turns it
            // to the heading.
            nose.anchorMax = nose.anchorMin = new Vector2(0.5f, 1f);
            nose.sizeDelta = new Vector2(5, 11);
            nose.anchoredPosition = new Vector2(0, 5);

            // A separate 26-unit-tall strip for the legend, built as a sibling of the panel.
            // LateUpdate shows and hides it through the label's parent.
            RectTransform leg = WWTheme.Box(go.transform, "Legend", new Vector2(1, 0), new Vector2(-30, 28), new Vector2(Size, 26));
            m.legend = WWTheme.Label(leg, "<color=#FFF266>▲</color> you   <color=#5CA8FF>■</color> friends   <color=#FF4D42>■</color> enemies",
                20, WWTheme.ParchmentDark, TextAlignmentOptions.Center);
            return m;
        }

        /// <summary>
        /// A 3-pixel bar 86% of the panel wide (about 292 px), anchored at the centre so that
        /// anchoredPosition from ToMap places it.
        /// </summary>
        static RectTransform TrenchLine(RectTransform panel, string name)
        {
            RectTransform line = WWTheme.Img(panel, name, new Color(0.62f, 0.48f, 0.30f, 0.9f)).rectTransform;
            line.anchorMax = line.anchorMin = new Vector2(0.5f, 0.5f);
            line.sizeDelta = new Vector2(Size * 0.86f, 3f);
            return line;
        }

        /// <summary>
        /// Wraps the label in its own 200 by 22 box; LateUpdate moves that box, which is why it
        /// reaches through the label's parent.
        /// </summary>
        static TextMeshProUGUI Tag(RectTransform panel, string text, Color c)
        {
            RectTransform r = WWTheme.Box(panel, "Tag", new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(200, 22));
            return WWTheme.Label(r, text, 17f, c, TextAlignmentOptions.Center, FontStyles.Bold);
        }

        /// <summary>
        /// The centre anchor makes anchoredPosition an offset from the panel's centre, the same
        /// frame that ToMap returns.
        /// </summary>
        Image MakeDot(string name, Color c, float size, bool pooled)
        {
            Image im = WWTheme.Img(panel, name, c);
            RectTransform rt = im.rectTransform;
            rt.anchorMax = rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(size, size);
            if (pooled) pool.Add(im);
            return im;
        }

        /// <summary>World position to map coordinates in pixels from the panel centre, mirrored when
        /// flip is on.</summary>
        Vector2 ToMap(Vector3 w, bool flip)
        {
            // Clamping keeps far units on the edge: each axis maps to -0.5..0.5 of Size. With extX
            // 1110, x = 555 gives 0.5 * 0.5 * 340 = 85 px right of centre.
            float x = Mathf.Clamp(w.x / extX, -1f, 1f) * 0.5f;
            float z = Mathf.Clamp(w.z / extZ, -1f, 1f) * 0.5f;
            // Negating both axes turns the map half around rather than mirroring it, so left and
            // right swap along with near and far.
            if (flip) { x = -x; z = -z; }
            return new Vector2(x * Size, z * Size);
        }

        Image Take(Color c, float size, float rot, Vector2 pos)
        {
            // When the pool runs out, a new image is made and appended, so pool[used] below is
            // always valid.
            if (used >= pool.Count) MakeDot("Blip", c, size, true);
            Image im = pool[used++];
            // Reactivated because the hiding pass of an earlier frame may have switched it off.
            im.gameObject.SetActive(true);
            im.color = c;
            RectTransform rt = im.rectTransform;
            rt.sizeDelta = new Vector2(size, size);
            rt.anchoredPosition = pos;
            // Rotation about the screen axis, in degrees.
            rt.localRotation = Quaternion.Euler(0, 0, rot);
            return im;
        }

        void LateUpdate()
        {
            MatchManager m = MatchManager.I;
            // The map and legend appear only while the state is Playing or Ended.
            bool show = m != null && (m.State == MatchState.Playing || m.State == MatchState.Ended);
            panel.gameObject.SetActive(show);
            legend.transform.parent.gameObject.SetActive(show);
            if (!show) return;

            // Restarts pool hand-out; every image used this frame is taken again below.
            used = 0;
            Team view = m.ViewTeam;                 // allies = top of the map, axis = flipped
            bool flip = view == Team.Central;
            // The player's own unit is their plane if they have one, otherwise their local gun,
            // otherwise none.
            GameObject own = m.PlayerPlane != null ? m.PlayerPlane : (PlayerGun.Local != null ? PlayerGun.Local.gameObject : null);
            Vector3 ownPos = own != null ? own.transform.position : Vector3.zero;

            BattleCatalog cat = BattleCatalog.I;
            // Viewers with no team see the Allies' trench as the near line, and the labels use the
            // side names.
            Team near = view == Team.None ? Team.Allies : view;
            Team far = TeamInfo.Opposite(near);
            lineSouth.anchoredPosition = ToMap(new Vector3(0, 0, cat.TrenchZ(near)), flip);
            lineNorth.anchoredPosition = ToMap(new Vector3(0, 0, cat.TrenchZ(far)), flip);
            // Labels sit 14 px below the near line and 14 px above the far one.
            lblSouth.transform.parent.GetComponent<RectTransform>().anchoredPosition = lineSouth.anchoredPosition + new Vector2(0, -14);
            lblNorth.transform.parent.GetComponent<RectTransform>().anchoredPosition = lineNorth.anchoredPosition + new Vector2(0, 14);
            lblSouth.text = view == Team.None ? "ALLIED LINES" : "YOUR LINES";
            lblNorth.text = view == Team.None ? "AXIS LINES" : "ENEMY LINES";
            lblSouth.color = WWTheme.Rel(near, view);
            lblNorth.color = WWTheme.Rel(far, view);

            foreach (Damageable d in Damageable.All)
            {
                // Destroyed, missing and Structure-kind entries are not drawn.
                if (d == null || d.Dead || d.kind == TargetKind.Structure) continue;
                // The player's own unit is left to playerDot.
                if (own != null && d.gameObject == own) continue;
                Color c = WWTheme.Rel(d.team, view);
                Vector2 p = ToMap(d.transform.position, flip);
                switch (d.kind)
                {
                    case TargetKind.Plane:
                        if (own != null && d.gameObject == own) break;
                        // Yaw in degrees; when the map is turned, 180 is added so arrows still
                        // point the way the plane flies on screen.
                        float heading = d.transform.eulerAngles.y;
                        if (flip) heading += 180;
                        // Enemy planes are drawn larger, and pulse while they are close to you
                        bool enemy = view != Team.None && d.team != view;
                        // Squared distance is compared with 400 squared (160000), avoiding a
                        // square root.
                        bool hot = enemy && own != null && (d.transform.position - ownPos).sqrMagnitude < 400f * 400f;
                        // Rises and falls between 0 and 1 about every 0.45 s (period π / 7).
                        float pulse = Mathf.Abs(Mathf.Sin(Time.time * 7f));
                        Take(hot ? Color.Lerp(c, Color.white, 0.55f * pulse) : c,
                            (enemy ? 12f : 10f) * (hot ? 1f + 0.4f * pulse : 1f), -heading + 45f, p);
                        break;
                    case TargetKind.Soldier:
                        // Multiplying the Color by 0.9 also lowers the alpha to 90%.
                        Take(c * 0.9f, 3.2f, 0, p);
                        break;
                    case TargetKind.Tank:
                        Take(c, 7f, 0, p);
                        break;
                    // Covers every kind not named above.
                    default: // cannon - a diamond
                        Take(Color.Lerp(c, Color.white, 0.4f), 7f, 45f, p);
                        break;
                }
            }
            // Images not taken this frame are hidden, so units that died or left vanish from the
            // map.
            for (int i = used; i < pool.Count; i++) pool[i].gameObject.SetActive(false);

            // Your own mark last, on top
            if (own != null)
            {
                playerDot.gameObject.SetActive(true);
                playerDot.anchoredPosition = ToMap(ownPos, flip);
                float heading = own.transform.eulerAngles.y;
                if (flip) heading += 180;
                // No 45-degree offset here, because the nose bar already shows the heading.
                playerDot.localRotation = Quaternion.Euler(0, 0, -heading);
                // Later siblings draw on top, so this puts the player above pool images made after
                // it.
                playerDot.SetAsLastSibling();
            }
            else playerDot.gameObject.SetActive(false);
        }
    }
}
