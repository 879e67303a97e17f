using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace WWFlyers.Net
{
    /// <summary>
    /// A client's copies of what the server simulates: puppets made from the same placeholder
    /// art, placed, damaged and removed by the server's snapshots, and the visual-only ordnance
    /// and blasts of its events.
    /// </summary>
    public static class PuppetWorld
    {
        /// <summary>A puppet's hit points are only a scale for the server's health fraction, so the
        /// client's own visual shots can never kill one: only a snapshot does.</summary>
        const float PuppetHealth = 1e6f;

        static readonly Dictionary<ushort, Damageable> puppets = new Dictionary<ushort, Damageable>();

        /// <summary>What a snapshot row says the unit looks like: a plane's index in its side's list.</summary>
        public static byte ArtOf(Damageable d)
        {
            if (d.kind != TargetKind.Plane) return 0;
            return (byte)Mathf.Max(0, Array.FindIndex(PlaneCatalog.I.ForTeam(d.team), p => d.name.EndsWith(p.name)));
        }

        /// <summary>
        /// Brings the puppets in line with a snapshot: rows are netId, kind, team, art, position,
        /// rotation, health fraction, name, record id. The row of our own unit is not puppeted;
        /// it is returned (null when the server no longer has it).
        /// </summary>
        public static object[] Apply(List<object[]> rows, ushort own)
        {
            object[] mine = null;
            var seen = new HashSet<ushort>();
            foreach (var r in rows)
            {
                ushort id = (ushort)r[0];
                if (id == own) { mine = r; continue; }
                seen.Add(id);
                if (!puppets.TryGetValue(id, out var d) || d == null)
                    puppets[id] = d = Make(id, (TargetKind)(byte)r[1], (Team)(byte)r[2], (byte)r[3], (string)r[7], (int)r[8]);
                d.transform.SetPositionAndRotation((Vector3)r[4], (Quaternion)r[5]);
                d.SetHealthFraction((float)r[6]);
            }
            // Gone from the server: killed (its blast came as an event) or taken off the field.
            foreach (var id in new List<ushort>(puppets.Keys))
                if (!seen.Contains(id))
                {
                    if (puppets[id] != null) Object.Destroy(puppets[id].gameObject);
                    puppets.Remove(id);
                }
            return mine;
        }

        static Damageable Make(ushort id, TargetKind kind, Team team, byte art, string name, int recId)
        {
            var cat = BattleCatalog.I;
            GameObject go;
            if (kind == TargetKind.Plane)
            {
                var def = PlaneCatalog.I.ForTeam(team)[art];
                go = PlaneFactory.BuildArt(def, def.skin);
                go.AddComponent<BoxCollider>().size = PlaneFactory.HitBox;
            }
            else if (kind == TargetKind.Tank)
                go = UnitFactory.Make(team == Team.Allies ? cat.alliesTank : cat.centralTank, "Tank", cat.tankScale, cat.tankYaw, Vector3.zero, Quaternion.identity, team);
            else if (kind == TargetKind.Gun)
                go = UnitFactory.Make(cat.artillery, "Artillery", cat.tankScale * 1.4f, cat.artilleryYaw, Vector3.zero, Quaternion.identity, team);
            else
                go = UnitFactory.Make(team == Team.Allies ? cat.alliesSoldier : cat.centralSoldier, "Soldier", cat.unitScale, cat.soldierYaw, Vector3.zero, Quaternion.identity, team);
            var d = go.AddComponent<Damageable>();
            d.netId = id;
            d.kind = kind;
            d.team = team;
            d.maxHealth = PuppetHealth;
            d.displayName = name;
            d.recId = recId;
            // Damaged planes, tanks and guns smoke and burn as the server's do.
            if (kind == TargetKind.Plane || kind == TargetKind.Tank || kind == TargetKind.Gun) DamageSmoke.AddTo(go, kind);
            return d;
        }

        /// <summary>Removes every puppet (the session ended).</summary>
        public static void Clear()
        {
            foreach (var d in puppets.Values) if (d != null) Object.Destroy(d.gameObject);
            puppets.Clear();
        }

        /// <summary>A server blast: a death (kind below 100) or ordnance bursting (100 bomb, 101 AA shell, 102 tank shell).</summary>
        public static void Boom(Vector3 pos, byte kind, bool crash)
        {
            if (kind < 100) FxLibrary.Visual(pos, null, (TargetKind)kind, crash);
            else if (kind == 100) FxLibrary.BombImpact(pos, Bomb.BombScale);
            else if (kind == 101) FxLibrary.ShellImpact(pos, Bomb.NukeScale);
            else if (kind == 102) FxLibrary.TankShellImpact(pos, Bomb.TankShellScale);
            // 103: the visual grenade has already burst by itself.
        }

        /// <summary>Ordnance that flies like the server's but hurts nothing: 0 bomb, 1 tank shell, 2 shell, 3 grenade.</summary>
        public static GameObject LaunchVisual(Vector3 pos, Vector3 velocity, byte kind)
        {
            if (kind == Grenade.LaunchKind) return Grenade.Launch(pos, velocity, null, true);
            GameObject go;
            if (kind == 0)
            {
                go = GameObject.CreatePrimitive(PrimitiveType.Capsule);
                go.transform.localScale = new Vector3(0.9f, 1.4f, 0.9f);
                FxLibrary.AttachBombWhistle(go);
            }
            else go = Object.Instantiate(BattleCatalog.I.shellPrefab);
            foreach (var c in go.GetComponentsInChildren<Collider>()) Object.DestroyImmediate(c);
            go.transform.SetPositionAndRotation(pos, Quaternion.LookRotation(velocity));
            FxLibrary.AttachShellSmoke(go.transform);
            var b = go.AddComponent<Bomb>();
            b.visualOnly = true;
            b.shellKind = kind;
            b.Launch(velocity);
            return go;
        }

        /// <summary>A bomb that falls and bursts like the real one but hurts nothing.</summary>
        public static void LaunchVisualBomb(Vector3 pos, Vector3 velocity) { LaunchVisual(pos, velocity, 0); }
    }
}
