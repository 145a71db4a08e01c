/*
 * Enumerates value kinds: signed and unsigned integers, floats, vectors, strings, quaternions,
 * byte arrays, a queue type and null.
 */
namespace Hunter.Pun {
    public enum DataType {
        Boolean,
        Byte,
        Short,
        Int,
        Long,
        uShort,
        uInt,
        uLong,
        Float,
        Double,
        Vector2,
        Vector3,
        String,
        Quaternion,
        ByteArray,
        PhotonSteamQueue,
        Null,
    }
}
