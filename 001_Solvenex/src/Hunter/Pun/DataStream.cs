/*
 * Packs values into a bit-level buffer and unpacks them again. CompressInfo descriptors give each
 * value a data type, a range, an accuracy step and a bit width. On the write side, integers and
 * floats are clamped to [min, max] and shifted so that min becomes zero. Floats are also divided
 * by their accuracy step, and each result is written with only its configured number of bits;
 * vectors and quaternions are split into per-component floats. The read side reverses this through
 * a single Read entry point that dispatches on the descriptor's data type, and because no type
 * tags are stored, values must be read in exactly the order and with the same descriptors used
 * when writing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


namespace Hunter.Pun
{
    /// <summary>
    /// Each instance owns one BitWriter and one BitReader, created once in the constructor and then
    /// re-primed through ReSetWriter and ReSetReader rather than replaced, so one object can encode
    /// outgoing data and decode incoming data separately.
    /// </summary>
    public class DataStream
    {
        BitWriter bitWriter;
        BitReader bitReader;
        public DataStream()
        {
            bitWriter = new BitWriter();
            bitReader = new BitReader();
        }
        /// <summary>
        /// Call before a new batch of writes; bit_size goes straight to the writer and can be
        /// computed with GetBitSize over the descriptors about to be written.
        /// </summary>
        public void ReSetWriter(int bit_size)
        {
            bitWriter.ReInit(bit_size);

        }
        /// <summary>
        /// Hands a received buffer to the reader; call it before the Read calls that decode that
        /// buffer.
        /// </summary>
        public void ReSetReader(byte[] data)
        {
            bitReader.ReInit(data);
        }

        #region Write File

        /// <summary>
        /// calculate multiple data bit size
        /// </summary>
        /// <param name="compressInfoList"></param>
        /// <returns>bit size</returns>
        public static int GetBitSize(List<CompressInfo> compressInfoList)
        {

            // Sums each descriptor's declared bitSize, so an empty list gives 0; for a vector type
            // the whole-vector bitSize is counted once, which the shared-descriptor write path
            // then divides among the components.
            int size = 0;
            for (int i = 0; i < compressInfoList.Count; i++)
            {
                CompressInfo info = compressInfoList[i];
                size += info.bitSize;
            }
            return size;
        }

        void Write(bool data)
        {
            bitWriter.Write(data);

        }
        /// <summary>
        /// Clamps to [min, max] and stores the offset from min, so the stored value is never
        /// negative. Example: min -10, max 100, data 150 is clamped to 100 and written as 110 in
        /// info.bitSize bits; ReadInt then adds min back and returns 100.
        /// </summary>
        void Write(int data, CompressInfo info)
        {
            if (data < info.min)
            {
                data = info.min;
            }
            else if (data > info.max)
            {
                data = info.max;
            }
            int needWriteData = data - info.min;
            bitWriter.Write<int>(needWriteData, info.bitSize);
        }
        /// <summary>
        /// Long, ulong and double skip clamping and the min offset and go to the writer with the
        /// descriptor unused; ReadLong, ReadULong and ReadDouble read them back as a fixed 64 bits.
        /// </summary>
        void Write(long data, CompressInfo info)
        {

            bitWriter.Write(data);
        }

        void Write(ulong data, CompressInfo info)
        {

            bitWriter.Write(data);
        }

        /// <summary>
        /// Quantises a float by clamping, subtracting min, dividing by accuracy and rounding up.
        /// Example: min 0, accuracy 0.01, data 1.234 gives 123.4, ceiled to 124, which ReadFloat
        /// turns back into 1.24, so a decoded value can sit up to one step above the input.
        /// </summary>
        void Write(float data, CompressInfo info)
        {
            if (data < info.min)
            {
                data = info.min;
            }
            else if (data > info.max)
            {
                data = info.max;
            }

            int needWriteData = Mathf.CeilToInt((data - info.min) / info.accuracy);
            // The descriptor's bitSize covers the whole value, so for one component of a vector or
            // quaternion the width is split by integer division. For example, a Vector3 with
            // bitSize 48 spends 16 bits per axis, and one with bitSize 50 also gets 16; ReadFloat
            // must apply the same split.
            if (info.dataType == DataType.Float)
            {
                bitWriter.Write<int>(needWriteData, info.bitSize);
            }
            else if (info.dataType == DataType.Vector2)
            {
                bitWriter.Write<int>(needWriteData, info.bitSize / 2);
            }
            else if (info.dataType == DataType.Vector3)
            {
                bitWriter.Write<int>(needWriteData, info.bitSize / 3);
            }
            else if (info.dataType == DataType.Quaternion)
            {
                bitWriter.Write<int>(needWriteData, info.bitSize / 4);
            }
            else
            {
                bitWriter.Write<int>(needWriteData, info.bitSize);
            }
        }

        /// <summary>
        /// Per-axis variant used with CompressVectorInfo, where each component carries its own min,
        /// max, accuracy and width instead of sharing one descriptor; the rounding is the same
        /// ceiling as above.
        /// </summary>
        void Write(float data, int min, int max, float accuracy, int bit_size)
        {
            if (data < min)
            {
                data = min;
            }
            else if (data > max)
            {
                data = max;
            }

            int needWriteData = Mathf.CeilToInt((data - min) / accuracy);

            bitWriter.Write<int>(needWriteData, bit_size);
        }

        void Write(double data, CompressInfo info)
        {
            bitWriter.Write(data);
        }

        void Write(Vector2 data, CompressInfo info)
        {
            // With CompressVectorInfo, each axis uses the entry at its index in the per-axis
            // arrays, which therefore need at least two entries here; otherwise both axes share
            // the descriptor and its split width.
            if (info is CompressVectorInfo compressVectorInfo)
            {
                Write(data.x, compressVectorInfo.mins[0], compressVectorInfo.maxs[0], compressVectorInfo.accuracys[0], compressVectorInfo.bit_sizes[0]);
                Write(data.y, compressVectorInfo.mins[1], compressVectorInfo.maxs[1], compressVectorInfo.accuracys[1], compressVectorInfo.bit_sizes[1]);
            }
            else
            {
                Write(data.x, info);
                Write(data.y, info);
            }
        }
        void Write(Vector3 data, CompressInfo info)
        {
            // Same pattern as Vector2, but the per-axis arrays need at least three entries, and
            // components go out in x, y, z order, which ReadVector3 must follow.
            if (info is CompressVectorInfo compressVectorInfo)
            {
                Write(data.x, compressVectorInfo.mins[0], compressVectorInfo.maxs[0], compressVectorInfo.accuracys[0], compressVectorInfo.bit_sizes[0]);
                Write(data.y, compressVectorInfo.mins[1], compressVectorInfo.maxs[1], compressVectorInfo.accuracys[1], compressVectorInfo.bit_sizes[1]);
                Write(data.z, compressVectorInfo.mins[2], compressVectorInfo.maxs[2], compressVectorInfo.accuracys[2], compressVectorInfo.bit_sizes[2]);
            }
            else
            {
                Write(data.x, info);
                Write(data.y, info);
                Write(data.z, info);
            }
        }
        //string 类型压缩目前并不好处理
        void Write(string data, CompressInfo info)
        {
            // The count goes first so ReadString can size its buffer before reading the body.
            bitWriter.Write<int>(data.Length, 8);//8位长度,255字符串最大长度
            bitWriter.Write(data, info);
        }

        void Write(Quaternion data, CompressInfo info)
        {
            // Components are written x, y, z, w, the same order ReadQuaternion restores them; with
            // CompressVectorInfo the per-axis arrays need four entries.
            if (info is CompressVectorInfo compressVectorInfo)
            {

                Write(data.x, compressVectorInfo.mins[0], compressVectorInfo.maxs[0], compressVectorInfo.accuracys[0], compressVectorInfo.bit_sizes[0]);
                Write(data.y, compressVectorInfo.mins[1], compressVectorInfo.maxs[1], compressVectorInfo.accuracys[1], compressVectorInfo.bit_sizes[1]);
                Write(data.z, compressVectorInfo.mins[2], compressVectorInfo.maxs[2], compressVectorInfo.accuracys[2], compressVectorInfo.bit_sizes[2]);
                Write(data.w, compressVectorInfo.mins[3], compressVectorInfo.maxs[3], compressVectorInfo.accuracys[3], compressVectorInfo.bit_sizes[3]);
            }
            else
            {
                Write(data.x, info);
                Write(data.y, info);
                Write(data.z, info);
                Write(data.w, info);
            }
        }
        void Write(byte[] data, CompressInfo info)
        {
            // Mirrors the string layout, so ReadByteArray can read one count byte and then that
            // many whole bytes.
            bitWriter.Write<int>(data.Length, 8);//8位长度,255字符串最大长度
            bitWriter.Write(data, info);
        }
        #endregion

        public byte[] GetWriteData(int bite_size)
        {

            // Call after every Write for the message; bite_size is forwarded unchanged to the
            // writer's GetData.
            return bitWriter.GetData(bite_size);
        }


        #region Read File

        //只能一个一个读取
        public object Read(CompressInfo info)
        {
            // An exception raised while decoding is logged and replaced by the descriptor's
            // defaultValue, so the caller gets an object back instead of the exception.
            try
            {
                switch (info.dataType)
                {
                    case DataType.Boolean:
                        return ReadBool();
                    case DataType.Byte:
                        return ReadByte();
                    case DataType.Short:
                        return ReadShort(info);
                    case DataType.uShort:
                        return ReadUShort(info);
                    case DataType.Int:
                        return ReadInt(info);
                    case DataType.uInt:
                        return ReadUInt(info);
                    case DataType.Long:
                        return ReadLong(info);
                    case DataType.uLong:
                        return ReadULong(info);
                    case DataType.Float:
                        return ReadFloat(info);
                    case DataType.Double:
                        return ReadDouble(info);
                    case DataType.Vector2:
                        return ReadVector2(info);
                    case DataType.Vector3:
                        return ReadVector3(info);
                    case DataType.Quaternion:
                        return ReadQuaternion(info);
                    case DataType.String:
                        return ReadString(info);
                    case DataType.ByteArray:
                        return ReadByteArray(info);
                    // PhotonSteamQueue and Null consume no bits and yield null, so they do not
                    // shift the position of later values.
                    case DataType.PhotonSteamQueue:

                        return null;

                    case DataType.Null:
                        return null;
                }

            }
            catch (Exception e)
            {
                //读到错误的出口处
                Debug.LogError("Read data error " + e);
                return info.defaultValue;
            }

            // Reached only for a data type with no case above; it logs, returns defaultValue and
            // consumes no bits.
            Debug.LogError("This type doesn't support!");
            return info.defaultValue;

        }

        object ReadBool()
        {

            // The single bit lands in a one-byte buffer, and BitConverter.ToBoolean treats any
            // nonzero byte as true.
            byte[] temp = new byte[1];
            bitReader.Read(1, temp);
            return BitConverter.ToBoolean(temp, 0);
        }

        object ReadByte()
        {
            byte[] temp = new byte[1];
            // A byte is read as a fixed 8 bits, with no range offset; ReadString and ReadByteArray
            // reuse this for their length prefix.
            bitReader.Read(8, temp);
            return temp[0];
        }
        object ReadShort(CompressInfo info)
        {
            // Short and unsigned values are read from info.bitSize bits into a 4-byte buffer, then
            // min is added back to undo the offset taken when writing.
            byte[] temp = new byte[4];

            bitReader.Read(info.bitSize, temp);
            return BitConverter.ToInt16(temp, 0) + info.min;
        }
        object ReadUShort(CompressInfo info)
        {
            byte[] temp = new byte[4];

            bitReader.Read(info.bitSize, temp);
            return BitConverter.ToUInt16(temp, 0) + info.min;
        }

        object ReadInt(CompressInfo info)
        {
            byte[] tempBytes = new byte[4];
            // The 4-byte buffer fits widths up to 32 bits; the integer found there is the offset
            // written by Write(int), so adding min restores the clamped value.
            bitReader.Read(info.bitSize, tempBytes);
            return BitConverter.ToInt32(tempBytes, 0) + info.min;
        }
        object ReadUInt(CompressInfo info)
        {
            byte[] tempBytes = new byte[4];

            bitReader.Read(info.bitSize, tempBytes);
            return BitConverter.ToUInt32(tempBytes, 0) + info.min;
        }

        object ReadLong(CompressInfo info)
        {
            byte[] tempBytes = new byte[8];
            bitReader.Read(64, tempBytes);
            return BitConverter.ToInt64(tempBytes, 0);
        }

        object ReadULong(CompressInfo info)
        {
            byte[] tempBytes = new byte[8];
            bitReader.Read(64, tempBytes);
            return BitConverter.ToUInt64(tempBytes, 0);
        }


        object ReadFloat(CompressInfo info)
        {

            // Uses the same width split by data type as the float writer. If the two ever differ,
            // the value and every value after it are read from the wrong bit position.
            int bit_size = 0;
            if (info.dataType == DataType.Float)
            {
                bit_size = info.bitSize;
            }
            else if (info.dataType == DataType.Vector2)
            {
                bit_size = info.bitSize / 2;
            }
            else if (info.dataType == DataType.Vector3)
            {
                bit_size = info.bitSize / 3;
            }
            else if (info.dataType == DataType.Quaternion)
            {
                bit_size = info.bitSize / 4;
            }
            else
            {
                bit_size = info.bitSize;
            }
            byte[] tempBytes = new byte[4];
            bitReader.Read(bit_size, tempBytes);
            int data = BitConverter.ToInt32(tempBytes, 0);
            // Reverses the quantisation as min plus offset times accuracy, e.g. 0 + 124 × 0.01 =
            // 1.24.
            return info.min + data * info.accuracy;
        }

        /// <summary>
        /// Per-axis counterpart of the explicit-range write overload; max is accepted but not used
        /// when decoding.
        /// </summary>
        object ReadFloat(int min, int max, float accuracy, int bit_size)
        {

            byte[] tempBytes = new byte[4];
            bitReader.Read(bit_size, tempBytes);
            int data = BitConverter.ToInt32(tempBytes, 0);
            return min + data * accuracy;
        }
        object ReadDouble(CompressInfo info)
        {
            byte[] tempBytes = new byte[8];
            bitReader.Read(64, tempBytes);
            return BitConverter.ToDouble(tempBytes, 0);
        }

        object ReadVector2(CompressInfo info)
        {
            // Starts from zero, but both components are overwritten; each cast to float unboxes
            // the object returned by ReadFloat.
            Vector2 result = Vector2.zero;
            if (info is CompressVectorInfo compressVectorInfo)
            {
                result.x = (float)ReadFloat(compressVectorInfo.mins[0], compressVectorInfo.maxs[0], compressVectorInfo.accuracys[0], compressVectorInfo.bit_sizes[0]);
                result.y = (float)ReadFloat(compressVectorInfo.mins[1], compressVectorInfo.maxs[1], compressVectorInfo.accuracys[1], compressVectorInfo.bit_sizes[1]);
            }
            else
            {
                result.x = (float)ReadFloat(info);
                result.y = (float)ReadFloat(info);
            }
            return result;

        }


        object ReadVector3(CompressInfo info)
        {

            // As with Vector2, the starting zero is fully overwritten, reading x, y, z in the
            // order they were written.
            Vector3 result = Vector3.zero;
            if (info is CompressVectorInfo compressVectorInfo)
            {
                result.x = (float)ReadFloat(compressVectorInfo.mins[0], compressVectorInfo.maxs[0], compressVectorInfo.accuracys[0], compressVectorInfo.bit_sizes[0]);
                result.y = (float)ReadFloat(compressVectorInfo.mins[1], compressVectorInfo.maxs[1], compressVectorInfo.accuracys[1], compressVectorInfo.bit_sizes[1]);
                result.z = (float)ReadFloat(compressVectorInfo.mins[2], compressVectorInfo.maxs[2], compressVectorInfo.accuracys[2], compressVectorInfo.bit_sizes[2]);
            }
            else
            {
                result.x = (float)ReadFloat(info);
                result.y = (float)ReadFloat(info);
                result.z = (float)ReadFloat(info);
            }
            return result;

        }


        object ReadQuaternion(CompressInfo info)
        {
            // Identity is only a starting value, since all four components are read and assigned
            // directly.
            Quaternion result = Quaternion.identity;
            if (info is CompressVectorInfo compressVectorInfo)
            {
                result.x = (float)ReadFloat(compressVectorInfo.mins[0], compressVectorInfo.maxs[0], compressVectorInfo.accuracys[0], compressVectorInfo.bit_sizes[0]);
                result.y = (float)ReadFloat(compressVectorInfo.mins[1], compressVectorInfo.maxs[1], compressVectorInfo.accuracys[1], compressVectorInfo.bit_sizes[1]);
                result.z = (float)ReadFloat(compressVectorInfo.mins[2], compressVectorInfo.maxs[2], compressVectorInfo.accuracys[2], compressVectorInfo.bit_sizes[2]);
                result.w = (float)ReadFloat(compressVectorInfo.mins[3], compressVectorInfo.maxs[3], compressVectorInfo.accuracys[3], compressVectorInfo.bit_sizes[3]);
            }
            else
            {
                result.x = (float)ReadFloat(info);
                result.y = (float)ReadFloat(info);
                result.z = (float)ReadFloat(info);
                result.w = (float)ReadFloat(info);
            }

            return result;
        }

        object ReadString(CompressInfo info)
        {
            // The length is one byte read through ReadByte, so at most 255 bytes follow; length ×
            // 8 bits then fill the buffer, and a zero length yields an empty string.
            byte length = (byte)ReadByte();
            byte[] temp = new byte[length];
            bitReader.Read(length * 8, temp);
            // Encoding.Default decides how the bytes map to characters.
            return Encoding.Default.GetString(temp);

        }
        object ReadByteArray(CompressInfo info)
        {
            // Same prefix-then-body layout as ReadString, returning the raw bytes; a zero length
            // returns an empty array.
            byte length = (byte)ReadByte();
            byte[] temp = new byte[length];
            bitReader.Read(length * 8, temp);
            return temp;
        }
        #endregion


        /// <summary>
        /// Rounds a bit count up to whole bytes, e.g. 13 bits gives 1 + 1 = 2, and 16 bits gives
        /// exactly 2.
        /// </summary>
        int Bit2Byte(int bit_size)
        {
            return bit_size / 8 + (bit_size % 8 > 0 ? 1 : 0);
        }
    }
}
