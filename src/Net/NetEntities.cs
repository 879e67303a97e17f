using UnityEngine;

namespace WWFlyers.Net
{
    /// <summary>Network ids for everything that can be hit, so server and clients name the same unit.</summary>
    public static class NetEntities
    {
        static ushort next;

        /// <summary>Gives the unit the next free id (0 is never used: it means "none").</summary>
        public static void Assign(Damageable d)
        {
            if (++next == 0) next = 1;
            d.netId = next;
        }
    }
}
