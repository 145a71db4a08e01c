// Stand-in for Photon3Unity3D (ExitGames.Client.Photon): the property Hashtable, custom-type
// registration and the Protocol byte serializer. No network peer; rooms run in this process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ExitGames.Client.Photon
{
    /// <summary>Property table; a missing key reads as null.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(int capacity) : base(capacity) { }

        public new object this[object key]
        {
            get { object value; TryGetValue(key, out value); return value; }
            set { base[key] = value; }
        }
    }

    public enum SerializationProtocol
    {
        GpBinaryV16,
        GpBinaryV18
    }

    public delegate short SerializeStreamMethod(StreamBuffer outStream, object customObject);
    public delegate object DeserializeStreamMethod(StreamBuffer inStream, short length);

    public class StreamBuffer
    {
        private readonly MemoryStream stream;

        public StreamBuffer(int size = 0) { stream = new MemoryStream(size); }

        public void Write(byte[] buffer, int offset, int count) { stream.Write(buffer, offset, count); }
        public int Read(byte[] buffer, int offset, int count) { return stream.Read(buffer, offset, count); }
    }

    public class PhotonPeer
    {
        internal class CustomType
        {
            public Type Type;
            public byte Code;
            public SerializeStreamMethod Serialize;
            public DeserializeStreamMethod Deserialize;
        }

        internal static readonly Dictionary<Type, CustomType> CustomTypes = new Dictionary<Type, CustomType>();

        public int DisconnectTimeout = 10000;

        /// <summary>Registers a custom type; false if the type or its code is already taken.</summary>
        public static bool RegisterType(Type customType, byte code, SerializeStreamMethod serializeMethod, DeserializeStreamMethod constructor)
        {
            if (CustomTypes.ContainsKey(customType)) return false;
            foreach (var t in CustomTypes.Values)
                if (t.Code == code) return false;
            CustomTypes[customType] = new CustomType { Type = customType, Code = code, Serialize = serializeMethod, Deserialize = constructor };
            return true;
        }
    }

    /// <summary>Byte serializer for the basic types Photon sends (null, bool, byte, short, int, long, float, double, string, byte[], arrays, Hashtable).</summary>
    public static class Protocol
    {
        /// <summary>
        /// Numbers and string lengths use BinaryWriter's little-endian layout. Photon's own
        /// protocol writes numbers big-endian, so these bytes do not match its wire format, though
        /// the one-byte type tags look alike.
        /// </summary>
        public static byte[] Serialize(object obj)
        {
            var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms, Encoding.UTF8)) Write(w, obj);
            return ms.ToArray();
        }

        /// <summary>Reads one value from the start of the buffer; bytes after it are ignored.</summary>
        public static object Deserialize(byte[] serializedData)
        {
            using (var r = new BinaryReader(new MemoryStream(serializedData), Encoding.UTF8)) return Read(r);
        }

        private static void Write(BinaryWriter w, object obj)
        {
            switch (obj)
            {
                case null: w.Write((byte)'*'); break;
                case bool b: w.Write((byte)'o'); w.Write(b); break;
                case byte b: w.Write((byte)'b'); w.Write(b); break;
                case short s: w.Write((byte)'k'); w.Write(s); break;
                case int i: w.Write((byte)'i'); w.Write(i); break;
                case long l: w.Write((byte)'l'); w.Write(l); break;
                case float f: w.Write((byte)'f'); w.Write(f); break;
                case double d: w.Write((byte)'d'); w.Write(d); break;
                case string s: w.Write((byte)'s'); w.Write(s); break;
                case byte[] bytes: w.Write((byte)'x'); w.Write(bytes.Length); w.Write(bytes); break;
                case Hashtable h:
                    w.Write((byte)'h'); w.Write(h.Count);
                    foreach (var kv in h) { Write(w, kv.Key); Write(w, kv.Value); }
                    break;
                // Every array other than byte[] gets the same tag and is read back as object[], so
                // an int[] returns as object[]. Photon's serializer keeps typed arrays typed.
                case Array a:
                    w.Write((byte)'z'); w.Write(a.Length);
                    foreach (var e in a) Write(w, e);
                    break;
                default:
                    // Types registered with PhotonPeer.RegisterType are never looked up here, so
                    // such an object throws. Photon writes a registered type with its registered
                    // serialize method.
                    throw new NotSupportedException("Protocol cannot serialize " + obj.GetType());
            }
        }

        private static object Read(BinaryReader r)
        {
            char code = (char)r.ReadByte();
            switch (code)
            {
                case '*': return null;
                case 'o': return r.ReadBoolean();
                case 'b': return r.ReadByte();
                case 'k': return r.ReadInt16();
                case 'i': return r.ReadInt32();
                case 'l': return r.ReadInt64();
                case 'f': return r.ReadSingle();
                case 'd': return r.ReadDouble();
                case 's': return r.ReadString();
                case 'x': return r.ReadBytes(r.ReadInt32());
                case 'h':
                    {
                        int n = r.ReadInt32();
                        var h = new Hashtable(n);
                        for (int i = 0; i < n; i++) { var k = Read(r); h[k] = Read(r); }
                        return h;
                    }
                case 'z':
                    {
                        var a = new object[r.ReadInt32()];
                        for (int i = 0; i < a.Length; i++) a[i] = Read(r);
                        return a;
                    }
                default:
                    throw new InvalidDataException("Protocol: unknown type code " + (int)code);
            }
        }
    }
}
