using UnityEngine;

namespace WWFlyers.Net
{
    /// <summary>
    /// One-off happenings the server tells its clients about: deaths and blasts, launched
    /// ordnance, gun tracers. Nothing is sent without a session, or by a client.
    /// </summary>
    public static class NetEvents
    {
        public static void Shot(Vector3 from, Vector3 velocity, float width, ushort shooterNetId)
        {
            NetSession.I?.Broadcast(Msg.Shot, shooterNetId, from, velocity, width, shooterNetId);
        }

        /// <summary>Kind 0 bomb, 1 tank shell, 2 artillery shell, 3 grenade. A bomb's pilot already shows
        /// its own; a gunner's shell goes back to it too, so its camera can ride it.</summary>
        public static void Launch(Vector3 pos, Vector3 velocity, byte kind, ushort ownerNetId)
        {
            NetSession.I?.Broadcast(Msg.Launch, kind == 0 ? ownerNetId : (ushort)0, pos, velocity, kind, ownerNetId);
        }

        /// <summary>Kind below 100 is a (byte)TargetKind death, 100 bomb, 101 AA shell, 102 tank shell, 103 grenade.</summary>
        public static void Boom(Vector3 pos, byte kind, bool crash, byte team)
        {
            NetSession.I?.Broadcast(Msg.Boom, 0, pos, kind, crash, team);
        }
    }
}
