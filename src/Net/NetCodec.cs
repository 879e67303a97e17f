using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace WWFlyers.Net
{
    /// <summary>
    /// Turns a message into a datagram and back: the type byte, then the fields in the order its
    /// layout gives, written with a BinaryWriter. Layout letters: b byte, B bool, h ushort, i int,
    /// f float, s string, v Vector3, q Quaternion; after a '*' the remaining fields repeat, as a
    /// list of rows with a count in front.
    /// </summary>
    public static class NetCodec
    {
        static readonly string TallyLayout = new string('i', 15);

        /// <summary>Indexed by (int)Msg.</summary>
        static readonly string[] Layouts =
        {
            "s",                        // Hello: name (also the client's keepalive)
            "iB",                       // Welcome: your human id, dedicated server
            "*sBBbb",                   // Lobby: name, host, spectate, team, role
            "bbBb",                     // Choice: team, plane, spectate, role
            "",                         // Enter
            "vqBh",                     // PlaneState: position, rotation, firing, the plane's netId
            "ff",                       // GunAim: yaw, pitch
            "",                         // GunFire
            "",                         // Bomb
            "*hbbbvqfsi",               // Snapshot: netId, kind, team, art, position, rotation, health, name, record id
            "bffbiiffhi" + TallyLayout + "*isbBiii",
                                        // Match: state, time left, next battle, winner, allies and central score,
                                        // your respawn and out-of-bounds countdowns, your unit's netId and record id,
                                        // the loss tallies [team,kind]; rows: id, name, team, human, score, kills, deaths
            "vbBb",                     // Boom: position, kind, crash, team
            "vvbh",                     // Launch: position, velocity, kind, owner netId
            "vvfh",                     // Shot: from, velocity, width, shooter netId
            "sb",                       // Feed: text, team
            "si",                       // Scored: label, points
            "sbs",                      // Chat: from, kind, text
            "",                         // Bye
        };

        /// <summary>Fields in layout order; for a repeating layout the last one is a list of rows.</summary>
        public static byte[] Encode(Msg type, params object[] fields)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write((byte)type);
            string layout = Layouts[(int)type];
            int star = layout.IndexOf('*');
            string head = star < 0 ? layout : layout.Substring(0, star);
            for (int i = 0; i < head.Length; i++) Write(w, head[i], fields[i]);
            if (star >= 0)
            {
                var rows = (ICollection<object[]>)fields[head.Length];
                w.Write(rows.Count);
                foreach (var row in rows)
                    for (int i = star + 1; i < layout.Length; i++) Write(w, layout[i], row[i - star - 1]);
            }
            return ms.ToArray();
        }

        /// <summary>The message's fields as Encode took them; throws on a short or unknown datagram.</summary>
        public static object[] Decode(byte[] data, out Msg type)
        {
            var r = new BinaryReader(new MemoryStream(data));
            type = (Msg)r.ReadByte();
            if ((int)type >= Layouts.Length) throw new InvalidDataException("unknown message " + (int)type);
            string layout = Layouts[(int)type];
            int star = layout.IndexOf('*');
            string head = star < 0 ? layout : layout.Substring(0, star);
            var fields = new object[head.Length + (star < 0 ? 0 : 1)];
            for (int i = 0; i < head.Length; i++) fields[i] = Read(r, head[i]);
            if (star >= 0)
            {
                int n = r.ReadInt32();
                var rows = new List<object[]>();
                for (int k = 0; k < n; k++)
                {
                    var row = new object[layout.Length - star - 1];
                    for (int i = 0; i < row.Length; i++) row[i] = Read(r, layout[star + 1 + i]);
                    rows.Add(row);
                }
                fields[head.Length] = rows;
            }
            return fields;
        }

        static void Write(BinaryWriter w, char c, object o)
        {
            switch (c)
            {
                case 'b': w.Write(Convert.ToByte(o)); break;
                case 'B': w.Write(Convert.ToBoolean(o)); break;
                case 'h': w.Write(Convert.ToUInt16(o)); break;
                case 'i': w.Write(Convert.ToInt32(o)); break;
                case 'f': w.Write(Convert.ToSingle(o)); break;
                case 's': w.Write((string)o ?? ""); break;
                case 'v': var v = (Vector3)o; w.Write(v.x); w.Write(v.y); w.Write(v.z); break;
                default: var q = (Quaternion)o; w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); break;
            }
        }

        static object Read(BinaryReader r, char c)
        {
            switch (c)
            {
                case 'b': return r.ReadByte();
                case 'B': return r.ReadBoolean();
                case 'h': return r.ReadUInt16();
                case 'i': return r.ReadInt32();
                case 'f': return r.ReadSingle();
                case 's': return r.ReadString();
                case 'v': return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                default: return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
            }
        }
    }
}
