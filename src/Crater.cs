using System.Collections.Generic;
using UnityEngine;

namespace WWFlyers
{
    /// <summary>
    /// Ground scars left by bombs. Pure visual: flat vertex-coloured rings that
    /// follow the terrain so rolling ground never buries them. No colliders, no
    /// network traffic - every client spawns its own. Bounded by a global cap
    /// so big raids can't run up a draw-call bill.
    /// </summary>
    public class Crater : MonoBehaviour
    {
        const int Segments = 28;
        const int MaxAlive = 70;
        const float Life = 120f;
        const float FadeTime = 25f;

        static Material mat;
        static readonly List<Crater> alive = new List<Crater>();

        float born;
        Material own;

        /// <summary>Scorch and crater a spot on the ground. Safe to call on
        /// every client; no-op on the headless dedicated server.</summary>
        public static void Make(Vector3 pos, float radius)
        {
            // A headless batch-mode server never draws, and scars under 1 unit radius are skipped.
            if (Application.isBatchMode || radius < 1f) return;
            if (mat == null)
            {
                // Sprites/Default is in every build (and the editor), so a
                // stripped game can't lose its ground scars.
                Shader sh = Shader.Find("Sprites/Default");
                if (sh == null) return;
                // One shared base material; each crater clones it so fading one never fades the
                // others.
                mat = new Material(sh) { name = "CraterMat" };
            }

            // Rings, inside-out: core scorch, crater lip, rim, scorched ground, fade
            float[] rr = { 0f, 0.42f, 0.72f, 0.88f, 1.12f };
            // The rim lift scales with radius, clamped to 0.5-1.6x; e.g. radius 9 gives 0.34,
            // radius 18 gives 0.544.
            float[] yb = { 0.05f, 0.10f, 0.14f, 0.34f * Mathf.Clamp(radius / 9f, 0.5f, 1.6f), 0.06f };
            Color[] cc =
            {
                new Color(0.05f, 0.04f, 0.035f, 0.97f), // core scorch
                new Color(0.09f, 0.07f, 0.055f, 0.95f), // crater lip
                new Color(0.17f, 0.12f, 0.08f, 0.88f),  // rim
                new Color(0.30f, 0.22f, 0.14f, 0.80f),  // scorched ground
                new Color(0.26f, 0.20f, 0.13f, 0f),     // fade, no alpha bleed
            };

            List<Vector3> vs = new List<Vector3>();
            List<Color32> cs = new List<Color32>();
            List<int> tr = new List<int>();
            float phase = Random.value * Mathf.PI * 2f;

            for (int r = 0; r < rr.Length; r++)
            {
                // Ring 0 is a single centre vertex at index 0; every other ring has Segments
                // vertices starting at 1 + (r-1)*Segments.
                int n = r == 0 ? 1 : Segments;
                for (int k = 0; k < n; k++)
                {
                    float a = phase + k / (float)Segments * Mathf.PI * 2f;
                    // The Perlin wobble varies each ring's radius by up to ±14%, seeded by
                    // position so nearby scars differ.
                    float wob = r == 0 ? 1f : 1f + (Mathf.PerlinNoise(k * 0.45f + pos.x, pos.z * 0.1f) - 0.5f) * 0.28f;
                    float x = pos.x + (r == 0 ? 0f : Mathf.Cos(a) * rr[r] * radius * wob);
                    float z = pos.z + (r == 0 ? 0f : Mathf.Sin(a) * rr[r] * radius * wob);
                    // Each vertex sits on the terrain plus its ring's lift, so the scar follows
                    // slopes instead of lying flat.
                    vs.Add(new Vector3(x, BattleCatalog.TerrainHeight(x, z) + yb[r], z));
                    cs.Add(cc[r]);
                }
            }

            int o1 = 1;
            for (int k = 0; k < Segments; k++) // core cap
            {
                tr.Add(0); tr.Add(o1 + (k + 1) % Segments); tr.Add(o1 + k);
            }
            // Stops one ring short because each pass stitches ring r to ring r+1; the outer fade
            // ring is only the far edge.
            for (int r = 1; r < rr.Length - 1; r++)
            {
                int a0 = 1 + (r - 1) * Segments;
                int b0 = a0 + Segments;
                for (int k = 0; k < Segments; k++)
                {
                    int k2 = (k + 1) % Segments;
                    tr.Add(a0 + k); tr.Add(a0 + k2); tr.Add(b0 + k);
                    tr.Add(a0 + k2); tr.Add(b0 + k2); tr.Add(b0 + k);
                }
            }

            Mesh m = new Mesh { name = "CraterMesh" };
            m.SetVertices(vs);
            m.SetColors(cs);
            m.SetTriangles(tr, 0);
            m.RecalculateBounds();

            GameObject go = new GameObject("Crater");
            go.AddComponent<MeshFilter>().sharedMesh = m;
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            Material own = new Material(mat);
            mr.sharedMaterial = own;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            Crater c = go.AddComponent<Crater>();
            c.born = Time.time;
            c.own = own;

            alive.Add(c);
            // Oldest craters are culled first once more than 70 exist; a null entry is just
            // dropped.
            while (alive.Count > MaxAlive)
            {
                if (alive[0] != null) Destroy(alive[0].gameObject);
                alive.RemoveAt(0);
            }
        }

        void OnDestroy()
        {
            // Removing here keeps the list right when a crater ends through lifetime or scene
            // unload, not only through the cap.
            alive.Remove(this);
            if (own != null) Destroy(own);
            MeshFilter mf = GetComponent<MeshFilter>();
            // The mesh and material are per-instance, so they are destroyed here to avoid leaking
            // them.
            if (mf != null && mf.sharedMesh != null) Destroy(mf.sharedMesh);
        }

        void Update()
        {
            float t = Time.time - born;
            if (t > Life) Destroy(gameObject);
            else if (t > Life - FadeTime && own != null)
                own.color = new Color(1f, 1f, 1f, Mathf.Clamp01((Life - t) / FadeTime));
        }
    }
}
