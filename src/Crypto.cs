using System;
using System.IO;
using System.IO.Compression;
using System.Text;

/// <summary>
/// Byte and text helpers for the save, settings and report formats: hashes, Base64, Base58, the
/// save block checksum and compression.
/// </summary>
public static class Crypto
{
	public const string base58 = "123456789ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz";

	public static string MD5(string text)
	{
		byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text));
		return Convert.ToHexString(hash).ToLowerInvariant();
	}

	/// <summary>
	/// Fixed-length Base58: the value's digits, most significant first, padded with the zero digit.
	/// </summary>
	public static string ToBase58(int value, int length)
	{
		char[] digits = new char[length];
		long v = (uint)value;
		for (int i = length - 1; i >= 0; i--)
		{
			digits[i] = base58[(int)(v % 58)];
			v /= 58;
		}
		return new string(digits);
	}

	public static string Base64Encode(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

	public static string Base64Encode(byte[] data) => Convert.ToBase64String(data);

	public static string Base64Decode(string text) => Encoding.UTF8.GetString(Convert.FromBase64String(text));

	public static string BytesToString(byte[] data) => Encoding.UTF8.GetString(data);

	public static int Checksum(byte[] data)
	{
		// Adler-32 of the block.
		uint a = 1, b = 0;
		foreach (byte d in data)
		{
			a = (a + d) % 65521;
			b = (b + a) % 65521;
		}
		return (int)((b << 16) | a);
	}

	public static byte[] Zip(string text)
	{
		using (MemoryStream output = new MemoryStream())
		{
			using (GZipStream zip = new GZipStream(output, CompressionLevel.Optimal))
			{
				byte[] raw = Encoding.UTF8.GetBytes(text);
				zip.Write(raw, 0, raw.Length);
			}
			return output.ToArray();
		}
	}

	public static string Unzip(byte[] data)
	{
		using (GZipStream zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
		using (StreamReader reader = new StreamReader(zip, Encoding.UTF8))
		{
			return reader.ReadToEnd();
		}
	}

	public static byte[] CopyBytes(byte[] data, int offset) => CopyBytes(data, offset, data.Length - offset);

	public static byte[] CopyBytes(byte[] data, int offset, int length)
	{
		byte[] copy = new byte[length];
		Array.Copy(data, offset, copy, 0, length);
		return copy;
	}

	public static byte[] MergeBytes(byte[][] blocks)
	{
		using (MemoryStream output = new MemoryStream())
		{
			foreach (byte[] block in blocks) output.Write(block, 0, block.Length);
			return output.ToArray();
		}
	}

	/// <summary>
	/// True when the first length bytes of data equal those of prefix.
	/// </summary>
	public static bool CompareBytes(byte[] data, byte[] prefix, int length)
	{
		if (data.Length < length || prefix.Length < length) return false;
		for (int i = 0; i < length; i++) if (data[i] != prefix[i]) return false;
		return true;
	}
}
