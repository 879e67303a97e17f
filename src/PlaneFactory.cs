using UnityEngine;
using WWFlyers.Net;

namespace WWFlyers {
    /// <summary>
    /// Builds aircraft: the placeholder art alone (the select page's preview), or the flyable
    /// plane with its damage, guns, bombs and a pilot (the player's input or a bot).
    /// </summary>
    public static class PlaneFactory {
        static readonly Color[] Skins = {
            new Color(0.45f, 0.42f, 0.26f), new Color(0.78f, 0.72f, 0.55f), new Color(0.62f, 0.12f, 0.1f),
            new Color(0.42f, 0.45f, 0.5f), new Color(0.3f, 0.36f, 0.2f), new Color(0.5f, 0.38f, 0.52f) };

        /// <summary>The box a plane is hit in, the same for a flyable plane and a client's puppet of one.</summary>
        public static readonly Vector3 HitBox = new Vector3(9f, 2.2f, 7f);

        /// <summary>The art only: fuselage, two wings, tail and a spinning propeller, nose along +z.</summary>
        public static GameObject BuildArt(PlaneDef def, int skin) {
            var root = new GameObject(def.name);
            var c = Skins[Mathf.Abs(skin) % Skins.Length];
            var dark = c * 0.6f;
            Part(root, PrimitiveType.Cube, Vector3.zero, new Vector3(1.1f, 1.1f, 6.5f), c);
            Part(root, PrimitiveType.Cube, new Vector3(0f, 1.2f, 0.8f), new Vector3(9f, 0.12f, 1.4f), c);
            Part(root, PrimitiveType.Cube, new Vector3(0f, -0.4f, 0.8f), new Vector3(8.2f, 0.12f, 1.3f), c);
            Part(root, PrimitiveType.Cube, new Vector3(0f, 0.2f, -3f), new Vector3(3f, 0.1f, 1f), dark);
            Part(root, PrimitiveType.Cube, new Vector3(0f, 0.8f, -3f), new Vector3(0.1f, 1.2f, 1f), dark);
            // A quad's mesh is flat along z, so PropSpinner turns it about the nose.
            Part(root, PrimitiveType.Quad, new Vector3(0f, 0f, 3.3f), new Vector3(0.3f, 2.6f, 1f), dark).AddComponent<PropSpinner>();
            return root;
        }

        static GameObject Part(GameObject root, PrimitiveType type, Vector3 pos, Vector3 size, Color c) {
            var p = GameObject.CreatePrimitive(type);
            Object.DestroyImmediate(p.GetComponent<Collider>());
            p.transform.SetParent(root.transform, false);
            p.transform.localPosition = pos;
            p.transform.localScale = size;
            p.GetComponent<Renderer>().material.color = c;
            return p;
        }

        /// <summary>
        /// The flyable plane for a pilot's record. A human's own plane takes PlaneInput; a bot's
        /// gets a BotPilot; a human flying on another machine gets neither.
        /// </summary>
        public static GameObject Build(PlaneDef def, PilotRecord rec, Vector3 pos, Quaternion rot, bool input) {
            var go = BuildArt(def, def.skin);
            go.name = rec.name + "'s " + def.name;
            go.transform.SetPositionAndRotation(pos, rot);
            var d = go.AddComponent<Damageable>();
            NetEntities.Assign(d);
            d.kind = TargetKind.Plane;
            d.team = rec.team;
            d.maxHealth = def.health;
            d.scoreValue = 100;
            d.displayName = rec.name;
            d.recId = rec.id;
            var o = go.AddComponent<Owner>();
            o.team = rec.team; o.isHuman = rec.isHuman; o.playerName = rec.name; o.rec = rec;
            go.AddComponent<BoxCollider>().size = HitBox;
            // Added before the controller, so each frame its controls are read first.
            if (input) go.AddComponent<PlaneInput>();
            var pc = go.AddComponent<PlaneController>();
            pc.maxSpeed = def.maxSpeed;
            pc.agility = def.agility;
            go.AddComponent<PlaneGuns>();
            var bay = go.AddComponent<BombBay>();
            bay.bombs = bay.max = def.bombs;
            DamageSmoke.AddTo(go, TargetKind.Plane);
            if (!rec.isHuman) go.AddComponent<BotPilot>();
            return go;
        }
    }
}
