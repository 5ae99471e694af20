// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredInt: an int kept XOR-encrypted in memory, used as a plain int through its conversions.
namespace CodeStage.AntiCheat.ObscuredTypes
{
	public struct ObscuredInt
	{
		const int CryptoKey = 444444;
		readonly int hiddenValue;
		readonly bool inited; // false in a default (never assigned) field, which reads as 0

		ObscuredInt(int value)
		{
			hiddenValue = value ^ CryptoKey;
			inited = true;
		}

		int Decrypt() => inited ? hiddenValue ^ CryptoKey : 0;

		public static implicit operator ObscuredInt(int value) => new ObscuredInt(value);

		public static implicit operator int(ObscuredInt value) => value.Decrypt();

		public static ObscuredInt operator ++(ObscuredInt value) => new ObscuredInt(value.Decrypt() + 1);

		public override string ToString() => Decrypt().ToString();

		public string ToString(string format) => Decrypt().ToString(format);
	}
}
