/*
 * Works out how many bits each value takes when packed, from the value's type, an integer range
 * and a step size, and adds those counts up with GetSize. The constructor picks the type from the
 * runtime type of a sample value and then derives bitSize from the range. ResetMin and ResetMax
 * change the range afterwards and rerun the same derivation through the virtual
 * ScaleReCalculcateBit. CompressPhotonStreamQueueInfo counts two leading entries once and
 * multiplies the rest by arrayCount. CompressVectorInfo keeps a separate range and step for each
 * component and sums their bits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Hunter.Pun {
    /// <summary>
    /// 压缩数据信息
    /// </summary>
    [System.Serializable]
    public class CompressInfo {
        /// <summary>
        /// 类型
        /// </summary>
        public DataType dataType {
            get;
            protected set;
        }

        /// <summary>
        /// 最小值
        /// </summary>
        public int min {
            get;
            protected set;
        }

        /// <summary>
        /// 最大值
        /// </summary>
        public int max {
            get;
            protected set;
        }

        /// <summary>
        /// 精度
        /// </summary>
        public float accuracy {
            get;
            protected set;
        }

        /// <summary>
        /// 占用位数
        /// </summary>
        public virtual int bitSize {
            // Virtual so that GetSize and other readers get the computed total of
            // CompressPhotonStreamQueueInfo rather than a stored value.
            get;
            protected set;
        }

        /// <summary>
        /// 默认值
        /// </summary>
        public object defaultValue;

        /// <summary>
        /// Leaves every property at its zero value (range 0..0, bitSize 0, defaultValue null); the
        /// subclasses start from here and set their own fields.
        /// </summary>
        public CompressInfo() {

        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="value">默认值</param>
        public CompressInfo(object value) : this(value, int.MinValue, int.MaxValue, 1f) {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="value">默认值</param>
        /// <param name="max_byte_size"> 最大占用字节 </param>
        public CompressInfo(object value, int max_byte_size) : this(value, 0, 0, 1f) {
            // Replaces the range-based result of the chained constructor with a fixed byte budget,
            // so a max_byte_size of 4 gives 32 bits. For numeric types, a later ResetMin or
            // ResetMax recomputes from the 0..0 range and replaces this value.
            this.bitSize = max_byte_size * 8;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="value">默认值</param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        /// <param name="accuracy">精度（精确到小数点第几位）</param>
        public CompressInfo(object value, int min = int.MinValue, int max = int.MaxValue, float accuracy = 1) {
            // Only the runtime type of value picks the branch. Its contents matter just for
            // strings and byte arrays, whose current length fixes the size. Each branch stores a
            // zero-like default, not value itself.
            if (value != null) {
                if (value is bool) {
                    dataType = DataType.Boolean;
                    defaultValue = false;
                } else if (value is byte) {
                    dataType = DataType.Byte;
                    defaultValue = 0;
                } else if (value is short) {
                    dataType = DataType.Short;
                    defaultValue = 0;
                } else if (value is int) {
                    dataType = DataType.Int;
                    defaultValue = 0;
                } else if (value is long) {
                    dataType = DataType.Long;
                    defaultValue = 0;
                } else if (value is ushort) {
                    dataType = DataType.uShort;
                    defaultValue = 0;
                } else if (value is uint) {
                    dataType = DataType.uInt;
                    defaultValue = 0;
                } else if (value is ulong) {
                    dataType = DataType.uLong;
                    defaultValue = 0;
                } else if (value is float) {
                    dataType = DataType.Float;
                    defaultValue = 0;
                } else if (value is double) {
                    dataType = DataType.Double;
                    defaultValue = 0;
                } else if (value is Vector2) {
                    dataType = DataType.Vector2;
                    defaultValue = Vector2.zero;
                } else if (value is Vector3) {
                    dataType = DataType.Vector3;
                    defaultValue = Vector3.zero;
                } else if (value is string) {
                    dataType = DataType.String;
                    defaultValue = "";
                } else if (value is Quaternion) {
                    dataType = DataType.Quaternion;
                    defaultValue = Quaternion.identity;
                } else if (value is byte[]) {
                    dataType = DataType.ByteArray;
                    defaultValue = new byte[0];
                } else if (value is DataType) {
                    dataType = (DataType)value;
                    defaultValue = value;
                } else {
                    dataType = DataType.Int;
                    defaultValue = 0;
                    Debug.LogError("This type doesn't support!");
                }
            } else {
                // A null sample gives the Null type, which takes no bits and leaves defaultValue
                // null.
                dataType = DataType.Null;
            }
            this.min = min;
            this.max = max;
            this.accuracy = accuracy;

            // Same derivation as ScaleReCalculcateBit, except that this one also sizes strings and
            // byte arrays; a change to one switch needs the same change in the other.
            switch (dataType) {
                case DataType.Boolean:
                    // sizeof(bool) is 1, so a boolean takes one bit.
                    bitSize = sizeof(bool);
                    break;
                case DataType.Byte:
                    bitSize = 8;
                    break;
                case DataType.Short:
                case DataType.Int:
                case DataType.uShort:
                case DataType.uInt: {
                    // len counts the whole values in the inclusive range, and widening to long
                    // first keeps max - min from overflowing int. Example: min 0, max 100 gives
                    // len 101 and ceil(log2 101) = 7 bits. max equal to min gives len 1 and 0
                    // bits; len is 0 only when max is one below min, which is forced to 1 bit.
                    long len = (long)max - (long)min;
                    if (len != long.MaxValue) {
                        len++;
                    }
                    if (len == 0) {
                        bitSize = 1;
                    } else {
                        bitSize = Mathf.CeilToInt(Mathf.Log((float)len, 2));
                    }
                }
                break;
                case DataType.Float: {
                    long len = (long)max - (long)min;
                    if (len != long.MaxValue) {
                        len++;
                    }
                    // accuracy is used as a step size: the range is split into len / accuracy
                    // steps. Example: min -10, max 10, accuracy 0.5 gives len 21, 42 steps and
                    // ceil(log2 42) = 6 bits.
                    var scale_value = Mathf.Ceil(len / this.accuracy);
                    if (scale_value == 0) {
                        bitSize = 1;
                    } else {
                        bitSize = Mathf.CeilToInt(Mathf.Log(scale_value, 2));
                    }

                }
                break;
                case DataType.Vector2: {
                    long len = (long)max - (long)min;
                    if (len != long.MaxValue) {
                        len++;
                    }
                    var scale_value = Mathf.Ceil(len / this.accuracy);
                    if (scale_value == 0) {
                        bitSize = 1;
                    } else {
                        // Every component gets the same count, so the example above gives 12 bits
                        // for a Vector2.
                        bitSize = (Mathf.CeilToInt(Mathf.Log(scale_value, 2))) * 2;
                    }
                }
                break;
                case DataType.Vector3: {
                    long len = (long)max - (long)min;
                    if (len != long.MaxValue) {
                        len++;
                    }
                    var scale_value = Mathf.Ceil(len / this.accuracy);
                    if (scale_value == 0) {
                        bitSize = 1;
                    } else {
                        // Three components, so the same range and step give 18 bits.
                        bitSize = (Mathf.CeilToInt(Mathf.Log(scale_value, 2))) * 3;
                    }
                }
                break;
                case DataType.Quaternion: {
                    long len = (long)max - (long)min;
                    if (len != long.MaxValue) {
                        len++;
                    }
                    var scale_value = Mathf.Ceil(len / this.accuracy);
                    if (scale_value == 0) {
                        bitSize = 1;
                    } else {
                        // Four components (x, y, z, w), so the same range and step give 24 bits.
                        bitSize = (Mathf.CeilToInt(Mathf.Log(scale_value, 2))) * 4;
                    }
                }
                break;
                case DataType.Long:
                case DataType.uLong:
                case DataType.Double:
                    // These types are always counted at full 64-bit width; min, max and accuracy
                    // do not apply.
                    bitSize = 64;
                    break;
                case DataType.String:
                    // Eight bits per character plus eight more, taken from the sample's length at
                    // construction, so "abc" gives 32 bits.
                    bitSize = ((string)value).Length * 8 + 8;
                    break;
                case DataType.ByteArray:
                    // Eight bits per byte plus eight more, so a 10-byte sample gives 88 bits.
                    bitSize = ((byte[])value).Length * 8 + 8;
                    break;
                case DataType.Null:
                    bitSize = 0;
                    break;
                default:
                    bitSize = 0;
                    break;
            }
        }

        /// <summary>
        /// 重新设置数据范围
        /// </summary>
        public void ResetMin(int new_min) {
            // Each call recomputes bitSize at once, so the two ends of the range can be changed in
            // either order.
            this.min = new_min;
            ScaleReCalculcateBit();
        }

        /// <summary>
        /// 重新设置数据范围
        /// </summary>
        public void ResetMax(int new_max) {
            this.max = new_max;
            ScaleReCalculcateBit();
        }

        /// <summary>
        /// Virtual so that CompressVectorInfo can recompute its per-component sizes in place of
        /// this single-range rule.
        /// </summary>
        protected virtual void ScaleReCalculcateBit() {
            switch (dataType) {
                case DataType.Boolean:
                    bitSize = sizeof(bool);
                    break;
                case DataType.Byte:
                    bitSize = 8;
                    break;
                case DataType.Short:
                case DataType.Int:
                case DataType.uShort:
                case DataType.uInt: {
                    long len = (long)max - (long)min;
                    if (len != long.MaxValue) {
                        len++;
                    }
                    if (len == 0) {
                        bitSize = 1;
                    } else {
                        bitSize = Mathf.CeilToInt(Mathf.Log((float)len, 2));
                    }
                }
                break;
                case DataType.Float: {
                    long len = (long)max - (long)min;
                    if (len != long.MaxValue) {
                        len++;
                    }
                    var scale_value = Mathf.Ceil(len / this.accuracy);
                    if (scale_value == 0) {
                        bitSize = 1;
                    } else {
                        bitSize = Mathf.CeilToInt(Mathf.Log(scale_value, 2));
                    }

                }
                break;
                case DataType.Vector2: {
                    long len = (long)max - (long)min;
                    if (len != long.MaxValue) {
                        len++;
                    }
                    var scale_value = Mathf.Ceil(len / this.accuracy);
                    if (scale_value == 0) {
                        bitSize = 1;
                    } else {
                        bitSize = (Mathf.CeilToInt(Mathf.Log(scale_value, 2))) * 2;
                    }
                }
                break;
                case DataType.Vector3: {
                    long len = (long)max - (long)min;
                    if (len != long.MaxValue) {
                        len++;
                    }
                    var scale_value = Mathf.Ceil(len / this.accuracy);
                    if (scale_value == 0) {
                        bitSize = 1;
                    } else {
                        bitSize = (Mathf.CeilToInt(Mathf.Log(scale_value, 2))) * 3;
                    }
                }
                break;
                case DataType.Quaternion: {
                    long len = (long)max - (long)min;
                    if (len != long.MaxValue) {
                        len++;
                    }
                    var scale_value = Mathf.Ceil(len / this.accuracy);
                    if (scale_value == 0) {
                        bitSize = 1;
                    } else {
                        bitSize = (Mathf.CeilToInt(Mathf.Log(scale_value, 2))) * 4;
                    }
                }
                break;
                case DataType.Long:
                case DataType.uLong:
                case DataType.Double:
                    bitSize = 64;
                    break;
                case DataType.Null:
                    bitSize = 0;
                    break;
                // Strings and byte arrays keep the size taken from the sample at construction,
                // since no range affects them.
                case DataType.String:
                case DataType.ByteArray:
                    break;

                default:
                    bitSize = 0;
                    break;
            }
        }

        /// <summary>
        /// 压缩数据占用位数
        /// </summary>
        /// <param name="compress_list">压缩数据信息集合</param>
        public static int GetSize(List<CompressInfo> compress_list) {
            // Reads each entry through the virtual bitSize, so a CompressPhotonStreamQueueInfo
            // entry adds its computed total. An empty list gives 0.
            int count = 0;
            for (int i = 0; i < compress_list.Count; i++) {
                count = count + compress_list[i].bitSize;
            }
            return count;
        }
    }

    /// <summary>
    /// PhotonViewQueue 压缩包
    /// </summary>
    [Serializable]
    public class CompressPhotonStreamQueueInfo : CompressInfo {
        /// <summary>
        /// 数组数量
        /// </summary>
        public int arrayCount;

        /// <summary>
        /// 需要调用对象的压缩类型集合
        /// </summary>
        public List<CompressInfo> objectCompressList {
            get;
            protected set;
        }

        /// <summary>
        /// 占用位数
        /// </summary>
        public override int bitSize {
            // The first two entries of objectCompressList are counted once, and the rest form one
            // array element repeated arrayCount times. Example: entries of 8, 16, 7 and 10 bits
            // with arrayCount 3 give 24 + 17 × 3 = 75. The list needs at least two entries, or
            // this getter throws.
            get {
                int alwaysRetain = objectCompressList[0].bitSize + objectCompressList[1].bitSize;
                int arrayObjectSize = CompressInfo.GetSize(objectCompressList) - alwaysRetain;
                return (alwaysRetain) + arrayObjectSize * arrayCount;
            }
        }

        /// <summary>
        /// Starts with an empty list, so bitSize can't be read until at least two entries are
        /// added.
        /// </summary>
        public CompressPhotonStreamQueueInfo() {
            objectCompressList = new List<CompressInfo>();
            dataType = DataType.PhotonSteamQueue;
        }
    }

    /// <summary>
    /// 长度不固定的数据压缩
    /// </summary>
    [System.Serializable]
    public class CompressVectorInfo : CompressInfo {

        /// <summary>
        /// 最小值
        /// </summary>
        public int[] mins {
            get;
            protected set;
        }

        /// <summary>
        /// 最大值
        /// </summary>
        public int[] maxs {
            get;
            protected set;
        }

        /// <summary>
        /// 精度
        /// </summary>
        public float[] accuracys {
            get;
            protected set;
        }

        /// <summary>
        /// 每个成员的数据占用
        /// </summary>
        public int[] bit_sizes {
            get;
            protected set;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="value">默认值</param>
        /// <param name="parameters">依次为每个成员的最小值、最大值、精度</param>
        public CompressVectorInfo(object value, params object[] parameters) {
            // A count that is not a multiple of three logs an error and returns with the arrays
            // unset, bitSize 0 and dataType at its zero value.
            if (parameters.Length % 3 != 0) {
                Debug.LogError("Parameters Error");
                return;
            }
            if (value != null) {
                if (value is Vector2) {
                    dataType = DataType.Vector2;
                    defaultValue = Vector2.zero;
                } else if (value is Vector3) {
                    dataType = DataType.Vector3;
                    defaultValue = Vector3.zero;
                } else if (value is Quaternion) {
                    dataType = DataType.Quaternion;
                    defaultValue = Quaternion.identity;
                } else {
                    dataType = DataType.Int;
                    defaultValue = 0;
                    Debug.LogError("This type doesn't support in this method! This ctor only for vector,Quaternion");
                }
            } else {
                dataType = DataType.Null;
            }
            // Parameters come in triples of min, max and accuracy, one triple per component. The
            // casts below unbox, so min and max must be boxed ints and accuracy a boxed float; 0.5
            // passed as a double throws InvalidCastException.
            int field_count = parameters.Length / 3;
            mins = new int[field_count];
            maxs = new int[field_count];
            accuracys = new float[field_count];
            bit_sizes = new int[field_count];
            int j = 0;
            // j moves on to the next component only after that component's accuracy, the third
            // value of its triple, is stored.
            for (int i = 0; i < parameters.Length; i++) {
                //min
                if (i % 3 == 0) {
                    mins[j] = (int)parameters[i];
                    continue;
                }
                //max
                if (i % 3 == 1) {
                    maxs[j] = (int)parameters[i];
                    continue;
                }
                //accuracy
                accuracys[j++] = (float)parameters[i];
            }
            switch (dataType) {
                case DataType.Vector2:
                case DataType.Vector3:
                case DataType.Quaternion:
                    // Unlike the base class, each component has its own range and step and the
                    // bits are summed. Example: a Vector3 with (0, 100, 1), (0, 10, 0.5f) and (-5,
                    // 5, 1) gives 7, 5 and 4 bits, so bit_sizes is [7, 5, 4] and bitSize is 16.
                    // The loop uses as many triples as were given, whatever the vector type.
                    for (int k = 0; k < field_count; k++) {
                        var min = mins[k];
                        var max = maxs[k];
                        float acc = accuracys[k];
                        long len = (long)max - (long)min;
                        if (len != long.MaxValue) {
                            len++;
                        }
                        var scale_value = Mathf.Ceil(len / acc);
                        int count = 0;
                        if (scale_value == 0) {
                            count = 1;
                        } else {
                            count = Mathf.CeilToInt(Mathf.Log(scale_value, 2));
                        }
                        this.bitSize += count;
                        bit_sizes[k] = count;
                    }
                    break;
                default:
                    // Null and unsupported samples take no bits.
                    this.bitSize = 0;
                    break;
            }
        }

        /// <summary>
        /// 重新设置数据范围
        /// </summary>
        public void ResetMinX(int new_min) {
            // Only the first component's range changes, but the sizes of all components are
            // recomputed.
            this.mins[0] = new_min;
            ScaleReCalculcateBit();
        }

        /// <summary>
        /// 重新设置数据范围
        /// </summary>
        public void ResetMaxX(int new_max) {
            this.maxs[0] = new_max;
            ScaleReCalculcateBit();
        }

        protected override void ScaleReCalculcateBit() {
            int field_count = mins.Length;
            // Reset first, because the loop adds to bitSize rather than assigning it.
            this.bitSize = 0;
            switch (dataType) {
                case DataType.Vector2:
                case DataType.Vector3:
                case DataType.Quaternion:
                    for (int k = 0; k < field_count; k++) {
                        var min = mins[k];
                        var max = maxs[k];
                        float acc = accuracys[k];
                        long len = (long)max - (long)min;
                        if (len != long.MaxValue) {
                            len++;
                        }
                        var scale_value = Mathf.Ceil(len / acc);
                        int count = 0;
                        if (scale_value == 0) {
                            count = 1;
                        } else {
                            count = Mathf.CeilToInt(Mathf.Log(scale_value, 2));
                        }
                        this.bitSize += count;
                        bit_sizes[k] = count;
                    }
                    break;

                default:
                    this.bitSize = 0;
                    break;
            }
        }
    }
}
