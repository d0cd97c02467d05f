/*
 * Builds short string IDs. Enum and asset IDs are derived deterministically from an MD5 of their
 * input, while GetUID mixes randomness, time, the device and a call counter.
 */
using UnityEngine;

public class UniqueId : MonoBehaviour
{
	static int counter = 0;

	public static string GetEnumUID(string enumType, int enumValue)
	{
		string md5 = Crypto.MD5(enumType+enumValue.ToString());
		string hash = "E";
		// Each 4-digit hex slice of the digest is a value from 0 to 65535, encoded as three base58
		// digits; enum IDs take five slices after "E", and asset IDs take six after the prefix.
		for(int i=0;i<5;i++){
			string split = md5.Substring(i*4, 4);
			hash = hash + Crypto.ToBase58(System.Convert.ToInt32(split, 16), 3);
		}
		return hash;
	}

	public static string GetAssetUID(string asset, string prefix="")
	{
		string md5 = Crypto.MD5(asset);
		string hash = String.Sub(prefix, 0, 2);
		for(int i=0;i<6;i++){
			string split = md5.Substring(i*4, 4);
			hash = hash + Crypto.ToBase58(System.Convert.ToInt32(split, 16), 3);
		}
		return hash;
	}

	public static string GetUID(string prefix="")
	{
		counter++;
		string id = String.Sub(prefix, 0, 3);
		while(id.Length < 7) id = id + Crypto.base58[UnityEngine.Random.Range(0, 58)].ToString();
		id = id + Crypto.ToBase58(Game.GetUnixTime(), 6);
		id = id + SystemInfo.deviceUniqueIdentifier.Substring(0, 4);
		id = id + Crypto.ToBase58(counter,3).Substring(0,3);
		return id;
	}
}
