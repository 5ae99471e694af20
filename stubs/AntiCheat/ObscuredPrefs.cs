// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredPrefs: PlayerPrefs whose values are saved encoded (ints XOR a key, strings XOR'd and base64), so the saved file doesn't show them plainly.
using System;
using System.Text;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public static class ObscuredPrefs
	{
		const int CryptoKey = 0x5A3C96;

		public static void SetInt(string key, int value)
		{
			PlayerPrefs.SetInt(key, value ^ CryptoKey);
		}

		public static int GetInt(string key, int defaultValue)
		{
			return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key, 0) ^ CryptoKey : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			PlayerPrefs.SetString(key, Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(value))));
		}

		public static string GetString(string key, string defaultValue)
		{
			return PlayerPrefs.HasKey(key) ? Encoding.UTF8.GetString(Xor(Convert.FromBase64String(PlayerPrefs.GetString(key, "")))) : defaultValue;
		}

		public static void DeleteAll()
		{
			PlayerPrefs.DeleteAll();
		}

		public static void Save()
		{
			PlayerPrefs.Save();
		}

		static byte[] Xor(byte[] data)
		{
			for (int i = 0; i < data.Length; i++)
				data[i] ^= (byte)(CryptoKey >> (8 * (i % 3)));
			return data;
		}
	}
}
