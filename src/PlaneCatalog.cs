/*
 * Holds each side's fixed list of aircraft and exposes the live instance through I. PlaneFactory
 * builds both the preview art and the flyable plane from one entry, copying maxSpeed, agility,
 * health and bombs onto the plane's components.
 */
using UnityEngine;

namespace WWFlyers
{
    /// <summary>The aircraft each side can fly, in the order the select page lists them.</summary>
    public class PlaneCatalog : MonoBehaviour
    {
        public static PlaneCatalog I { get; private set; }

        void Awake() { I = this; }

        /// <summary>
        /// The skins are 0 to 5 across both lists, one for each of PlaneFactory's six colours.
        /// </summary>
        public PlaneDef[] allies =
        {
            new PlaneDef { name = "Sopwith Camel", maxSpeed = 51.4f, agility = 1.35f, health = 70f, bombs = 4, skin = 0,
                blurb = "The rotary engine's torque whips it round to the right. Hard to fly, deadly in a turn." },
            new PlaneDef { name = "SPAD S.XIII", maxSpeed = 60.6f, agility = 0.95f, health = 110f, bombs = 2, skin = 1,
                blurb = "Fast and rugged, a diver more than a turner: it leaves any fight it cannot win." },
            new PlaneDef { name = "S.E.5a", maxSpeed = 61.7f, agility = 1.05f, health = 95f, bombs = 4, skin = 2,
                blurb = "Steady and forgiving, with a Vickers and a Lewis gun: the easiest gun platform to aim." },
        };

        /// <summary>
        /// maxSpeed is in m/s and also sets the stall, at 0.42 of it: the Albatros's 48.6 stalls
        /// near 20.4 m/s.
        /// </summary>
        public PlaneDef[] central =
        {
            new PlaneDef { name = "Fokker Dr.I", maxSpeed = 51.4f, agility = 1.4f, health = 65f, bombs = 2, skin = 3,
                blurb = "The Red Baron's triplane climbs like a lift and turns on a coin, but is slow on the level." },
            new PlaneDef { name = "Fokker D.VII", maxSpeed = 55.6f, agility = 1.15f, health = 100f, bombs = 2, skin = 4,
                blurb = "So good the Armistice named it: every one was to be handed over. Holds its climb at any height." },
            new PlaneDef { name = "Albatros D.III", maxSpeed = 48.6f, agility = 1f, health = 80f, bombs = 4, skin = 5,
                blurb = "Shark-bodied and twin-gunned, it ruled Bloody April 1917. Dive it gently: the lower wing can twist." },
        };

        /// <summary>The planes of a side (any side but Central gets the Allied list).</summary>
        public PlaneDef[] ForTeam(Team t) => t == Team.Central ? central : allies;
    }
}
