/*
 * Stores the player's settings and progress as PlayerPrefs strings that pass through StrUtil.Enc
 * on write and StrUtil.Dec on read. A missing key reaches Dec as an empty string together with the
 * property's default. The purchased-upgrades list is cached and callers change it in place. Save
 * writes that list back. ToBytes and FromBytes copy the stored strings of the known keys as they
 * are, without decoding them.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using roar.Util;

//======================================//
// Class  : Registry
// The player's settings and progress, kept in PlayerPrefs, each value encoded by StrUtil.
//======================================//
public static class Registry
{
	public enum ControlSchema
	{
		Touch,
		TiltZTilt
	}

	/// <summary>
	/// Only these keys go into ToBytes and are accepted by FromBytes.
	/// </summary>
	private static readonly string[] Keys = { "coin", "distance", "wins", "sound", "camera", "transmission", "car", "schema", "challenge", "upgrades" };
	private static List<string> _purchasedUpgrades;
	private static string _upgradesLoaded;

	private static int GetInt(string key, int defVal) { return StrUtil.Dec(PlayerPrefs.GetString(key, string.Empty), defVal); }
	private static void SetInt(string key, int value) { PlayerPrefs.SetString(key, StrUtil.Enc(value)); }
	private static string GetText(string key, string defVal) { return StrUtil.Dec(PlayerPrefs.GetString(key, string.Empty), defVal); }
	private static void SetText(string key, string value) { PlayerPrefs.SetString(key, StrUtil.Enc(value)); }

	public static int Coin { get { return GetInt("coin", 0); } set { SetInt("coin", value); } }
	public static int TotalDistance { get { return GetInt("distance", 0); } set { SetInt("distance", value); } }
	public static int WinCount { get { return GetInt("wins", 0); } set { SetInt("wins", value); } }

	public static float SoundVolume
	{
		// A volume of 1 is the default.
		get { return StrUtil.Dec(PlayerPrefs.GetString("sound", string.Empty), 1f); }
		set { PlayerPrefs.SetString("sound", StrUtil.Enc(value)); }
	}

	public static GameManager.FreeCameraOption CameraOption
	{
		// Ride is the default camera option.
		get { return (GameManager.FreeCameraOption)GetInt("camera", (int)GameManager.FreeCameraOption.Ride); }
		set { SetInt("camera", (int)value); }
	}

	public static ControlSchema CurControlSchema
	{
		get { return (ControlSchema)GetInt("schema", (int)ControlSchema.Touch); }
		set { SetInt("schema", (int)value); }
	}

	public static string Transmission { get { return GetText("transmission", "AUTO"); } set { SetText("transmission", value); } }
	public static string SelectedCar { get { return GetText("car", string.Empty); } set { SetText("car", value); } }

	// the highest index of the challenges cleared, -1 for none
	public static int GetCurrentChallenge() { return GetInt("challenge", -1); }
	public static void SetCurrentChallenge(int index) { SetInt("challenge", index); }

	// kept in memory until Save
	public static List<string> GetPurchasedUpgrades()
	{
		string stored = PlayerPrefs.GetString("upgrades", string.Empty);
		// Re-decodes on the first call or when the stored string no longer matches the one last
		// loaded, such as after FromBytes replaced it. Otherwise the same list is returned, with
		// any unsaved changes.
		if (null == _purchasedUpgrades || stored != _upgradesLoaded)
		{
			_upgradesLoaded = stored;
			_purchasedUpgrades = StrUtil.DecStrList(stored);
		}
		return _purchasedUpgrades;
	}

	public static void Save()
	{
		string upgrades = StrUtil.Enc(GetPurchasedUpgrades());
		PlayerPrefs.SetString("upgrades", upgrades);
		// Records what was written, so the next GetPurchasedUpgrades keeps the cached list instead
		// of decoding it again.
		_upgradesLoaded = upgrades;
		PlayerPrefs.Save();
	}

	// the stored values, as they are kept, for the cloud save
	public static byte[] ToBytes()
	{
		// Saves first so in-memory upgrade changes are in the stored strings copied below.
		Save();
		StringBuilder sb = new StringBuilder();
		foreach (string key in Keys)
		{
			// Each present key becomes one line "key<TAB>stored value".
			if (PlayerPrefs.HasKey(key)) { sb.Append(key).Append('\t').Append(PlayerPrefs.GetString(key)).Append('\n'); }
		}
		return Encoding.UTF8.GetBytes(sb.ToString());
	}

	public static void FromBytes(byte[] data)
	{
		foreach (string line in Encoding.UTF8.GetString(data).Split('\n'))
		{
			string[] kv = line.Split('\t');
			// Only lines that split into exactly key and value, with a known key, are written; the
			// empty piece after the last newline and unknown keys are skipped.
			if (kv.Length == 2 && System.Array.IndexOf(Keys, kv[0]) >= 0) { PlayerPrefs.SetString(kv[0], kv[1]); }
		}
		PlayerPrefs.Save();
	}
}
