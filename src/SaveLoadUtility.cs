using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;


public class SaveLoadUtility {
	/// <summary>
	/// Keys must not contain a newline: the key list is one newline-joined string, so such a key
	/// would split into two entries.
	/// </summary>
	public static readonly char[] kKeyStorageSeparator = new char[]{'\n'}; 
	public const string kKeyStorageKey = "__KEYS__";

	public static string GetSavePath(string key) {
		// The path depends only on the key, not the save group, so a key names the same file in
		// every group and must be a valid file name.
		return Path.Combine (Application.persistentDataPath, key);
	}

	/** Semi-cheap check if a save game key exists in player prefs */
	public static bool KeyExists(string key, string saveGroupId = "") {
		// The group id is appended to kKeyStorageKey, so each group keeps its own key list; "" is
		// the default group.
		string internalKeyStorageGroupKey = string.Format ("{0}{1}", kKeyStorageKey, saveGroupId);
		string keys = PlayerPrefs.GetString (internalKeyStorageGroupKey, string.Empty);
		if (string.IsNullOrEmpty (keys)) {
			return false;
		}
		string[] keyArray = keys.Split (kKeyStorageSeparator, StringSplitOptions.RemoveEmptyEntries);
		int count = keyArray.Length;
		for (int i = 0; i < count; ++i) {
			if (keyArray [i].Equals (key)) {
				return true;
			}
		}
		return false;
	}

	/** Returns all keys current stored in playerprefs (pulled from our special cached key)
	 * Calling at the start of the game to eagerly cache/load all persistent data may
	 * save speed overall in loading
	 */ 
	public static string[] GetAllKeys(string saveGroupId = "") {
		string internalKeyStorageGroupKey = string.Format ("{0}{1}", kKeyStorageKey, saveGroupId);
		string keys = PlayerPrefs.GetString (internalKeyStorageGroupKey, string.Empty);
		if (string.IsNullOrEmpty (keys)) {
			// Returns null rather than an empty array when the group has no keys.
			return null;
		}
		return keys.Split (kKeyStorageSeparator, StringSplitOptions.RemoveEmptyEntries);
	}

	/** Stores the provided key in a player prefs string
	 * your special list of keys
	 */
	private static void StoreKey(string key, string saveGroupId = "") {
		string internalKeyStorageGroupKey = string.Format ("{0}{1}", kKeyStorageKey, saveGroupId);
		string keys = PlayerPrefs.GetString (internalKeyStorageGroupKey, string.Empty);
		if (string.IsNullOrEmpty (keys)) {
			keys = key;
		} else {
			string[] keyArray = keys.Split (kKeyStorageSeparator, StringSplitOptions.RemoveEmptyEntries);
			bool containsKey = false;
			int count = keyArray.Length;
			for (int i = 0; i < count; ++i) {
				if (keyArray [i].Equals (key)) {
					containsKey = true;
					break;
				}
			}
			//If our key didn't already exist, add it
			if (!containsKey) {
				// Appending only absent keys keeps the list free of duplicates.
				keys = string.Format ("{0}\n{1}", keys, key);
			}
		}
		PlayerPrefs.SetString (internalKeyStorageGroupKey, keys);
		PlayerPrefs.Save ();
	}

	public static void RemoveStoredKey(string key, string saveGroupId = "") {
		string internalKeyStorageGroupKey = string.Format ("{0}{1}", kKeyStorageKey, saveGroupId);
		string keys = PlayerPrefs.GetString (internalKeyStorageGroupKey, string.Empty);
		if (string.IsNullOrEmpty (keys)) {
			return;
		} 
		List<string> keyList = new List<string>(keys.Split (kKeyStorageSeparator, StringSplitOptions.RemoveEmptyEntries));
		// Remove drops only the first match, which is every match because StoreKey keeps keys
		// unique.
		keyList.Remove (key);
		// Removing the last key stores an empty string, which every reader treats as no keys.
		keys = string.Join("\n",keyList.ToArray());

		PlayerPrefs.SetString (internalKeyStorageGroupKey, keys);
		PlayerPrefs.Save ();
	}


	/** Store data in a binary file and store its key in playerprefs */
	public static void SaveData<T>(string key, T data, string saveGroupId = "") where T : class {
		BinaryFormatter binFormatter = new BinaryFormatter();
		string savePath = GetSavePath (key);
		using (MemoryStream stream = new MemoryStream ()) {
			//File was deleted mid load, or something else happened? (the previous save is only replaced once the data is written)
			try {
				binFormatter.Serialize (stream, data);
			} catch ( Exception e ) {
				Debug.LogWarning (e);
				return;
			}
			File.WriteAllBytes (savePath, stream.ToArray ());
		}
		// The key is stored only after the file is written; if WriteAllBytes throws, no key is
		// recorded.
		StoreKey (key, saveGroupId);
	}

	/** Loads previously saved game data for a given key, type is checked before returning */
	public static bool LoadData<T>(string key, out T data) where T : class {
		data = null;
		string savePath = GetSavePath (key);
		if (!File.Exists (savePath)) {
			return false;
		}
		BinaryFormatter binFormatter = new BinaryFormatter();
		// The binder throws on any type outside IsSaveDataType, which the catch below turns into a
		// false return.
		binFormatter.Binder = new SaveDataBinder ();
		using ( FileStream stream = new FileStream( savePath, FileMode.Open ) ) {
			//File was deleted mid load, or something else happened?
			try {
				data = binFormatter.Deserialize (stream) as T;
				return data != null;
			} catch ( Exception e ) {
				Debug.LogWarning (e);
			}
		}
		return false;
	}

	/** Load all saved data at once,
	 * Could get costly to run every tick!
	 */
	public static List<T> LoadAllData<T>(string saveGroupId = "") where T : class {
		List<T> loadedDatas = new List<T> ();
		string[] keys = GetAllKeys (saveGroupId);
		T tempData;
		if (keys != null) {
			int count = keys.Length;
			for (int i = 0; i < count; ++i) {
				// Keys whose file is missing or unreadable are skipped without an error.
				if (LoadData<T>(keys [i], out tempData) && null != tempData) {
					loadedDatas.Add (tempData);
				}
			}
		}
		return loadedDatas;
	}

	public static void DeleteSave(string key, string saveGroupId = "") {
		//Remove key save
		RemoveStoredKey (key, saveGroupId);

		//Remove data save
		try {
			// The key is removed before the file, so the key list never names a file this call
			// deleted.
			File.Delete (GetSavePath (key));
		} catch (System.Exception e) {
			Debug.LogWarning (e);
		}
	}

	///Can be called in the editor to clear user data
	public static void DeleteAllKeys(string saveGroupId = "") {
		var keys = GetAllKeys (saveGroupId);
		if (keys != null) {
			int count = keys.Length;
			//Gobble up all the file data saves
			for (int i = 0; i < count; ++i) {
				// Each DeleteSave rewrites and saves the key list once.
				DeleteSave (keys [i], saveGroupId);
			}
		}



		//Finally, remove the PlayerPref key storage as well
		PlayerPrefs.DeleteKey (string.Format ("{0}{1}", kKeyStorageKey, saveGroupId));
	}

	/** Lets a save file name only the game's own data types and the plain values, arrays and lists that hold them */
	private class SaveDataBinder : SerializationBinder {
		public override Type BindToType(string assemblyName, string typeName) {
			// Type.GetType returns null for a name it cannot resolve, and IsSaveDataType rejects
			// null.
			Type type = Type.GetType (string.Format ("{0}, {1}", typeName, assemblyName));
			if (!IsSaveDataType (type)) {
				throw new SerializationException (string.Format ("Not save data: {0}", typeName));
			}
			return type;
		}

		private static bool IsSaveDataType(Type type) {
			if (type == null) {
				return false;
			}
			if (type.IsArray) {
				return IsSaveDataType (type.GetElementType ());
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition () == typeof(List<>)) {
				return IsSaveDataType (type.GetGenericArguments () [0]);
			}
			// Everything in this assembly passes, including its enums and nested classes; types
			// from other assemblies, such as Unity's Vector3, are rejected.
			return type.IsPrimitive || type == typeof(string) || type.Assembly == typeof(SaveLoadUtility).Assembly;
		}
	}

}
