/*
 * Makes two message types sendable through Photon under the one-byte type codes 'I' and 'C'. Each
 * serializer turns the message into an object with the message's own Serialize, encodes that with
 * Protocol.Serialize, writes the bytes and returns their count. Each deserializer reads bytes from
 * the stream, decodes them with Protocol.Deserialize and passes the object to the message's
 * Deserialize. Register has to run before either type is sent or received, because Photon looks up
 * these handlers by type and code.
 */
using UnityEngine;
using ExitGames.Client.Photon;
using ND;

namespace ND
{
    internal static class CustomTypesND
    {
        internal static void Register()
        {
            PhotonPeer.RegisterType(typeof(Solvenex.UIInputEventMessage), (byte)'I', SerializeUIInputEventMeassage, DeserializeUIInputEventMeassage);
            PhotonPeer.RegisterType(typeof(Solvenex.UICallMethodEventMessage), (byte)'C', SerializeUICallMethodEventMessage, DeserializeUICallMethodEventMessage);
        }

        /// <summary>
        /// Shared buffer that the input-message deserializer reads into, always filling all 76
        /// bytes. Both methods also use it as their lock object.
        /// </summary>
        public static readonly byte[] memUIInputEventMeassage = new byte[76];
        static short SerializeUIInputEventMeassage(StreamBuffer outStream, object customobject)
        {
            Solvenex.UIInputEventMessage temp = (Solvenex.UIInputEventMessage)customobject;
            lock (memUIInputEventMeassage)
            {
                byte[] bytes = CustomTypesND.memUIInputEventMeassage;
                // The local is repointed at the array that Protocol.Serialize returns, so the
                // shared buffer itself is not written here and serves only as the lock.
                bytes = Protocol.Serialize(temp.Serialize());

                outStream.Write(bytes, 0, bytes.Length);
                // Photon takes this count as the size of the custom-type payload, and the
                // receiving side gets it back as the length argument.
                return (short)bytes.Length;
            }
        }

        static object DeserializeUIInputEventMeassage(StreamBuffer inStream, short length)
        {
            Solvenex.UIInputEventMessage result = new Solvenex.UIInputEventMessage();
            lock (memUIInputEventMeassage)
            {
                // Reads a fixed 76 bytes whatever the length argument says, so only an encoded
                // input message of exactly that size decodes correctly.
                inStream.Read(memUIInputEventMeassage, 0, 76);
                object obj = Protocol.Deserialize(memUIInputEventMeassage);
                result.Deserialize(obj);
            }
            return result;
        }

        public static readonly byte[] memUICallMethodEventMessage = new byte[129];
        static short SerializeUICallMethodEventMessage(StreamBuffer outStream, object customobject)
        {
            Solvenex.UICallMethodEventMessage temp = (Solvenex.UICallMethodEventMessage)customobject;
            lock (memUICallMethodEventMessage)
            {
                byte[] bytes = CustomTypesND.memUICallMethodEventMessage;
                bytes = Protocol.Serialize(temp.Serialize());
                outStream.Write(bytes, 0, bytes.Length);
                return (short)bytes.Length;
            }
        }

        static object DeserializeUICallMethodEventMessage(StreamBuffer inStream, short length)
        {
            Solvenex.UICallMethodEventMessage result = new Solvenex.UICallMethodEventMessage();
            lock (memUICallMethodEventMessage)
            {
                // Reads exactly the number of bytes given by the length argument, so the
                // serialized message may be of any size.
                byte[] bytes = new byte[length];
                inStream.Read(bytes, 0, length);
                object obj = Protocol.Deserialize(bytes);
                result.Deserialize(obj);
            }
            return result;
        }
    }
}
