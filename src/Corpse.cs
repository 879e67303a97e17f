/*
 * Spawns a death-animation copy of a unit's first child and then removes it. Spawn clones the art,
 * strips its scripts and colliders, triggers the death state and adds the copy to a static list
 * that holds at most 40 entries. Update sinks each copy after 9 seconds and destroys it at 13, and
 * OnDestroy takes it off the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WWFlyers {
    /// <summary>A dying soldier rendered as a disposable clone of its rig playing a death
    /// animation, then sinking away; capped so a long match can't accumulate bodies.</summary>
    public class Corpse : MonoBehaviour {
        static readonly List<Corpse> alive = new List<Corpse>();
        float born;

        public static void Spawn(Transform unit) {
            if (Application.isBatchMode || unit == null || unit.childCount == 0) return;
            var body = unit.GetChild(0);                 // the Art instance inside the pivot root
            var anim = body.GetComponentInChildren<Animator>();
            if (anim == null || anim.runtimeAnimatorController == null || !anim.enabled) return;
            var go = Object.Instantiate(body.gameObject, body.position, body.rotation);
            go.name = "Corpse";
            go.transform.localScale = body.lossyScale;
            // Immediate removal leaves the copy with no scripts and no physics shape.
            foreach (var m in go.GetComponentsInChildren<MonoBehaviour>()) Object.DestroyImmediate(m);
            foreach (var c in go.GetComponentsInChildren<Collider>()) Object.DestroyImmediate(c);
            var a = go.GetComponentInChildren<Animator>();
            // Layers 1 and 2 are zeroed, so only the base layer drives the death pose.
            a.SetLayerWeight(1, 0f);
            a.SetLayerWeight(2, 0f);
            a.SetInteger("DeathIdx", Random.Range(0, 5));
            a.SetTrigger("Die");
            var corpse = go.AddComponent<Corpse>();
            corpse.born = Time.time;
            alive.Add(corpse);
            // Oldest copies are evicted first, so adding a 41st drops entry 0. Destroy is
            // deferred, so RemoveAt takes the entry off now and the later OnDestroy finds nothing
            // left to remove.
            while (alive.Count > 40) {
                if (alive[0] != null) Object.Destroy(alive[0].gameObject);
                alive.RemoveAt(0);
            }
        }

        void OnDestroy() { alive.Remove(this); }

        void Update() {
            float t = Time.time - born;
            if (t > 9f) transform.position += Vector3.down * 0.6f * Time.deltaTime;
            if (t > 13f) Object.Destroy(gameObject);
        }
    }
}
