/*
 * Each LateUpdate during play, walks every live plane and tank, projects a point above it through
 * the main camera and places a pooled tag there, filtered and labelled by kind, side and distance.
 * Tags come from a list that only grows. used counts the tags handed out this frame, and the rest
 * are hidden at the end. While the spectator camera is active, a left click near a plane tag makes
 * it follow that plane.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace WWFlyers
{
    /// <summary>Floating tags pinned over the world: one per live plane and tank,
    /// with a name and the distance in metres, colored friend or foe.</summary>
    public class WorldMarkers : MonoBehaviour
    {
        public static bool ShowNames
        {
            // Defaults to on when never set. The setter saves at once.
            get { return PlayerPrefs.GetInt("ww_show_names", 1) == 1; }
            set { PlayerPrefs.SetInt("ww_show_names", value ? 1 : 0); PlayerPrefs.Save(); }
        }

        public static WorldMarkers Build(Transform parent)
        {
            var rt = WWTheme.Fill(parent, "WorldMarkers");
            return rt.gameObject.AddComponent<WorldMarkers>();
        }

        class Tag
        {
            public RectTransform rt;
            public Image dot;
            public TextMeshProUGUI label;
            public Damageable target;
        }

        readonly List<Tag> tags = new List<Tag>();
        /// <summary>
        /// Number of tags handed out this frame. It is reset to 0 at the start of each LateUpdate.
        /// </summary>
        int used;

        Tag Take()
        {
            // Grows the pool by one only when every existing tag is already in use this frame.
            if (used >= tags.Count)
            {
                var rt = WWTheme.Rect(transform, "Tag", Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero);
                rt.sizeDelta = new Vector2(220, 60);
                rt.pivot = new Vector2(0.5f, 0.5f);
                var dot = WWTheme.Img(rt, "Dot", Color.white);
                var dr = dot.rectTransform;
                dr.anchorMin = dr.anchorMax = new Vector2(0.5f, 1f);
                dr.pivot = new Vector2(0.5f, 1f);
                dr.sizeDelta = new Vector2(18, 18);
                dr.anchoredPosition = Vector2.zero;
                // A square turned 45 degrees draws as a diamond hanging from the tag's top centre.
                // The label fills a 30 px strip along the bottom.
                dr.localRotation = Quaternion.Euler(0, 0, 45);
                var lblRect = WWTheme.Rect(rt, "Lbl", new Vector2(0, 0), new Vector2(1, 0), Vector2.zero, new Vector2(0, 30));
                lblRect.pivot = new Vector2(0.5f, 0f);
                var lbl = lblRect.gameObject.AddComponent<TextMeshProUGUI>();
                lbl.fontSize = 22;
                lbl.alignment = TextAlignmentOptions.Center;
                lbl.fontStyle = FontStyles.Bold;
                lbl.raycastTarget = false;
                lbl.enableWordWrapping = false;
                tags.Add(new Tag { rt = rt, dot = dot, label = lbl });
            }
            var t = tags[used++];
            t.rt.gameObject.SetActive(true);
            return t;
        }

        void LateUpdate()
        {
            used = 0;
            var m = MatchManager.I;
            var cam = Camera.main;
            if (m != null && cam != null && m.State == MatchState.Playing)
            {
                var me = m.ViewTeam;
                // A spectator views as Team.None, so nothing counts as an enemy and every plane is
                // tagged regardless of range.
                bool spect = me == Team.None;
                var mine = m.PlayerPlane;
                foreach (var d in Damageable.All)
                {
                    if (d == null || d.Dead) continue;
                    if (mine != null && d.gameObject == mine) continue;
                    if (d.kind != TargetKind.Plane && d.kind != TargetKind.Tank) continue;
                    bool isEnemy = !spect && d.team != me;
                    float height = d.kind == TargetKind.Plane ? 7f : 9f;
                    var world = d.transform.position + Vector3.up * height;
                    var sp = cam.WorldToScreenPoint(world);
                    // A point behind the camera has z at or below 0 and is skipped. Otherwise z is
                    // the depth along the view direction and serves as the distance in metres.
                    if (sp.z <= 0f) continue;
                    float dist = sp.z;
                    // Tanks: only enemies within 650. Planes: enemies at any range, allies within
                    // 700, and every plane when spectating.
                    if (d.kind == TargetKind.Tank)
                    {
                        // Tanks are tagged only when they are enemies and close.
                        if (!isEnemy) continue;
                        if (dist > 650f) continue;
                    }
                    else
                    {
                        if (!spect && !isEnemy && dist > 700f) continue;
                    }
                    var tg = Take();
                    tg.target = d;
                    var col = WWTheme.Rel(d.team, me);
                    tg.dot.color = col;
                    tg.label.color = col;
                    tg.rt.position = new Vector3(sp.x, sp.y + 4f, 0f); // top edge above the anchor
                    // Tanks read TANK. Plane names appear only for spectators and only when not
                    // empty, and ShowNames can hide either.
                    string name = d.kind == TargetKind.Tank ? "TANK" : (spect && d.displayName.Length > 0 ? d.displayName : "");
                    // Beyond 400 only the dot is drawn. An enemy at 523.4 gets no text, while one
                    // at 212.6 gets 213m.
                    bool fadeOut = dist > 400f;
                    tg.label.text = fadeOut ? "" : ((ShowNames && name.Length > 0 ? name + "  " : "") + Mathf.RoundToInt(dist) + "m");
                    // Enemy dots are 18 × 1.15 = 20.7 px, others 18 × 0.9 = 16.2 px.
                    float sz = isEnemy ? 1.15f : 0.9f;
                    tg.dot.rectTransform.sizeDelta = new Vector2(18, 18) * sz;
                }
                HandleClick(cam);
            }
            // Hides every tag not reused this frame, which is all of them outside the Playing
            // state.
            for (int i = used; i < tags.Count; i++)
                tags[i].rt.gameObject.SetActive(false);
        }

        void HandleClick(Camera cam)
        {
            var mouse = Mouse.current;
            var spect = cam.GetComponent<SpectatorCam>();
            // Clicks act only while a SpectatorCam on the main camera is enabled and no UI is
            // blocking or under the pointer.
            if (mouse == null || spect == null || !spect.enabled || GameUI.UiBlocking) return;
            if (!mouse.leftButton.wasPressedThisFrame || GameUI.PointerOverUI) return;
            Vector2 click = mouse.position.ReadValue();
            Tag best = null;
            // Squared pixels, so 4900 is a 70 px radius and no square root is needed.
            float bestD = 70f * 70f; // px, generous about a small dot
            // Only tags placed this frame, those below used, are candidates, and the nearest plane
            // tag within range wins.
            for (int i = 0; i < used; i++)
            {
                var tg = tags[i];
                if (tg.target == null || tg.target.kind != TargetKind.Plane) continue;
                float d = ((Vector2)tg.rt.position - click).sqrMagnitude;
                if (d < bestD) { bestD = d; best = tg; }
            }
            if (best != null) spect.Follow(best.target);
        }
    }
}
