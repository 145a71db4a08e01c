// Stand-in for CodeStage Anti-Cheat Toolkit ObscuredTypes: values kept XOR-ed with the key that was
// current when they were stored; SetNewCryptoKey changes the key for values stored afterwards.
namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredInt
    {
        private static int cryptoKey = 444444;
        private int key;
        private int hidden;

        public ObscuredInt(int value) { key = cryptoKey; hidden = value ^ key; }

        public static void SetNewCryptoKey(int newKey) { cryptoKey = newKey; }

        /// <summary>
        /// The stored value is decoded with no tamper check; in Anti-Cheat Toolkit, reading an
        /// obscured value can report a mismatch to ObscuredCheatingDetector when that detector is
        /// running.
        /// </summary>
        private int Value => hidden ^ key;

        public static implicit operator ObscuredInt(int value) => new ObscuredInt(value);
        public static implicit operator int(ObscuredInt value) => value.Value;
        public static ObscuredInt operator ++(ObscuredInt value) => new ObscuredInt(value.Value + 1);
        public static ObscuredInt operator --(ObscuredInt value) => new ObscuredInt(value.Value - 1);

        public override string ToString() => Value.ToString();
        public override bool Equals(object obj) => obj is ObscuredInt o ? o.Value == Value : obj is int i && i == Value;
        public override int GetHashCode() => Value.GetHashCode();
    }

    public struct ObscuredFloat
    {
        private static int cryptoKey = 230887;
        private int key;
        private int hidden;

        public ObscuredFloat(float value) { key = cryptoKey; hidden = System.BitConverter.SingleToInt32Bits(value) ^ key; }

        public static void SetNewCryptoKey(int newKey) { cryptoKey = newKey; }

        private float Value => System.BitConverter.Int32BitsToSingle(hidden ^ key);

        public static implicit operator ObscuredFloat(float value) => new ObscuredFloat(value);
        public static implicit operator float(ObscuredFloat value) => value.Value;
        public static ObscuredFloat operator ++(ObscuredFloat value) => new ObscuredFloat(value.Value + 1f);
        public static ObscuredFloat operator --(ObscuredFloat value) => new ObscuredFloat(value.Value - 1f);

        public override string ToString() => Value.ToString();
        public override bool Equals(object obj) => obj is ObscuredFloat o ? o.Value.Equals(Value) : obj is float f && f.Equals(Value);
        public override int GetHashCode() => Value.GetHashCode();
    }

    public struct ObscuredBool
    {
        private static byte cryptoKey = 215;
        private byte key;
        private byte hidden;

        public ObscuredBool(bool value) { key = cryptoKey; hidden = (byte)((value ? 1 : 0) ^ key); }

        public static void SetNewCryptoKey(byte newKey) { cryptoKey = newKey; }

        private bool Value => ((hidden ^ key) & 1) == 1;

        public static implicit operator ObscuredBool(bool value) => new ObscuredBool(value);
        public static implicit operator bool(ObscuredBool value) => value.Value;

        public override string ToString() => Value.ToString();
        public override bool Equals(object obj) => obj is ObscuredBool o ? o.Value == Value : obj is bool b && b == Value;
        public override int GetHashCode() => Value.GetHashCode();
    }
}
