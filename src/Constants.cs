/*
 * Holds per-map tables keyed by map name, covering objective text, perk availability strings,
 * camera mode flags and a per-map zombie float, and persists the weapon configuration. Weapon data
 * is written with BinaryFormatter, Base64-encoded and kept in PlayerPrefs. Loading reverses this
 * through a binder that limits which types may be created. A loaded object whose version differs
 * from the default, or that cannot be decoded, is replaced by saving the default and reading it
 * back, so the caller receives a copy of the default instead.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System;
using System.IO;

public class Constants : MonoBehaviour {

	/// <summary>
	/// Every persisted class must derive from this, because the loader casts both the loaded and
	/// default objects to it to compare ver() results.
	/// </summary>
	[Serializable]
	public class ParentClass{
		public virtual int ver(){
			return 0;
		}
	}
		
	
	public static Dictionary<string, string> objectives = new Dictionary<string, string>{
		{"map_tutor_0", "Learn how to control and shoot. TAP THIS WINDOW TO BEGIN!"},
		{"map_tutor_1", "Learn how to control and shoot. TAP THIS WINDOW TO BEGIN!"},
		{"map_template_0", "Level template 1."},
		{"map_template_1", "Level template 2."},
		{"map_template_2", "Level template 3."},
		{"map1_0", "You need to clean up the sector and make your way to the base of survivors. Kill all undead."},
		{"map1_1", "Protect the base!\nYou must restrain zombie attacks and defend the base. Do not waste ammunition in vain."},
		{"map1_2", "Zombies captured the settlement. You need to get them out of there. Kill everyone."},
		{"map2_0", "Zombie came to the village and ate everyone. You need to get revenge."},
		{"map2_1", "This village desperately resisted, but was also destroyed. Clean up the village and kill everyone."},
		{"map2_2", "The remnants of the survivors were hiding here, but the critters got to them. Clean up the base, reach the copter and fly away."},
		{"map3_0", "We are approaching the place where the infection started. Start a sweep of the area."},
		{"map3_1", "It is the old road to the secret lab. Cleanse it from zombies."},
		{"map3_2", "Kill everyone."},
	};

	//Structure: "1;0;0;...;1;0;0" -- available or not perks in map.
	public static Dictionary<string, string> perksAvail = new Dictionary<string, string>{
		{"map_tutor_0", "1;1;1;1;1;1"},
		{"map_tutor_1", "1;1;1;1;1;1"},
		{"map1_0", "0;0;1;0;1;0"},
		{"map1_1", "0;1;0;0;1;0"},
		{"map1_2", "1;0;0;1;0;1"},
		{"map2_0", "0;0;1;0;1;0"},
		{"map2_1", "0;1;0;1;0;1"},
		{"map2_2", "1;0;1;0;1;0"},
		{"map3_0", "0;1;0;1;0;0"},
		{"map3_1", "1;0;1;0;1;0"},
		{"map3_2", "0;1;0;1;0;1"},
		{"map_survive_0", "1;1;1;1;1;1"},

		{"all_perks", "1;1;1;1;1;1"},
	};

	//Camera fpsView controll
	public static Dictionary<string, bool> fpsCam = new Dictionary<string, bool>{
		{"map_tutor_0", false},
		{"map_tutor_1", true},
		{"map_template_0", false},
		{"map_template_1", false},
		{"map_template_2", false},
		{"map1_0", false},
		{"map1_1", true},
		{"map1_2", false},
		{"map2_0", false},
		{"map2_1", false},
		{"map2_2", false},
		{"map3_0", false},
		{"map3_1", true},
		{"map3_2", false},
		{"map_survive_0", false},
	};

	/// <summary>
	/// Map templates have no entry here, so indexing with those keys throws KeyNotFoundException.
	/// </summary>
	public static Dictionary<string, float> fastZombies = new Dictionary<string, float>{
		{"map_tutor_0", 0},
		{"map_tutor_1", 0},
		{"map1_0", 0f},
		{"map1_1", 0.4f},
		{"map1_2", 0.2f},
		{"map2_0", 0.2f},
		{"map2_1", 0.6f},
		{"map2_2", 0.4f},
		{"map3_0", 0.3f},
		{"map3_1", 1f},
		{"map3_2", 0.5f},
		{"map_survive_0", 0.3f},
	};

	[Serializable]
	public class WeaponsClass:ParentClass{
		/// <summary>
		/// Raising this number makes stored data mismatch the default instance's ver(), which makes
		/// the loader replace the stored copy with defaults.
		/// </summary>
		private int version = 3; //it rewrites defined data in classes at update actions
		[Serializable]
		public struct WPStruct{
			public int slot;
			public bool avail;
			public bool en;
			public int price;
			public string name;

			public WPStruct(int sl, bool av, bool e, int pr, string nam){
				slot = sl;
				avail = av;
				en = e;
				price = pr;
				name = nam;
			}
		}
		
		/// <summary>
		/// The inline numbers are array indices; only the pistol starts available and enabled, at
		/// price 0.
		/// </summary>
		public WPStruct[] wConf = 
			new WPStruct[]{
			new WPStruct(2, false, false, 1000, "sniper"),   // 0
			new WPStruct(1, false, false, 2000, "minigun"),  // 1
			new WPStruct(2, false, false, 3000, "flamer"),   // 2
			new WPStruct(2, false, false, 4000, "shotgun"),  // 3
			new WPStruct(1, false, false, 5000, "rifle"),   // 4
			new WPStruct(1, false, false, 6000, "pp90"),     // 5
			new WPStruct(0, false, false, 7000, "revolver"), // 6
			new WPStruct(0, true, true, 0, "pistole"),       // 7
			new WPStruct(0, false, false, 20, "desert"),     // 8
			new WPStruct(0, false, false, 50, "trusty44")    // 9
			};
		
		public override int ver() {
			return version;
		}
	}

	// Only lets the saved weapon data types (and primitives) be read back.
	private sealed class SavedClassBinder : SerializationBinder{
		/// <summary>
		/// Resolves each type name read from the stream and returns it only if it is allowed;
		/// anything else ends the read with an exception.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName){
			// Passing false makes an unknown name yield null rather than throw, and null then
			// falls through to the exception below.
			Type type = Type.GetType(typeName + ", " + assemblyName, false);
			Type check = type;
			// Arrays are checked by their element type, so WPStruct[] passes because WPStruct is
			// declared inside WeaponsClass.
			while (check != null && check.IsArray)
				check = check.GetElementType();
			if (check != null && (check.IsPrimitive || check == typeof(string)
				|| check.DeclaringType == typeof(Constants) || check.DeclaringType == typeof(WeaponsClass)))
				return type;
			// LoadClassFromString catches this and resets the saved data to defaults.
			throw new SerializationException("Unexpected type in saved data: " + typeName);
		}
	}

	/// <summary>
	/// In the Windows editor a separate PlayerPrefs key is used, so editor runs and builds keep
	/// separate weapon data.
	/// </summary>
	public static WeaponsClass LoadWeaponsClass(WeaponsClass defInstance){
		string pref_name = "weaponsClass";
		if (Application.platform == RuntimePlatform.WindowsEditor)
			pref_name = "weaponsClassEditor";

		return (WeaponsClass)LoadClass(pref_name, defInstance);
	}

	/// <summary>
	/// Parses a Base64 string supplied by the caller; if it is short, bad or of another version,
	/// defaults are written to PlayerPrefs under the weapons key and returned.
	/// </summary>
	public static WeaponsClass LoadWeaponsClassFromString(string raw, WeaponsClass defInstance){
		string pref_name = "weaponsClass";
		if (Application.platform == RuntimePlatform.WindowsEditor)
			pref_name = "weaponsClassEditor";

		return (WeaponsClass)LoadClassFromString(raw, pref_name, defInstance);
	}
	
	public static void SaveWeaponsClass(WeaponsClass weapons){
		string pref_name = "weaponsClass";
		if (Application.platform == RuntimePlatform.WindowsEditor)
			pref_name = "weaponsClassEditor";
		
		SaveClass(pref_name, weapons);
	}

	/// <summary>
	/// Returns the same Base64 encoding SaveClass stores, without writing anything.
	/// </summary>
	public static string getWeaponsB64(WeaponsClass weapons){
		return SaveClassToString(weapons);
	}

	private static string GetClassString(string name){
		string load = PlayerPrefs.GetString(name, string.Empty);

		return load;
	}

	private static object LoadClass(string name, object defClassInstance, int flush = 0){
		string load = PlayerPrefs.GetString(name, string.Empty);
		return LoadClassFromString(load, name, defClassInstance, flush);
	}

	/// <summary>
	/// Flush above 0 forces a reset: defaults are saved under name and then read back.
	/// </summary>
	private static object LoadClassFromString(string raw, string name, object defClassInstance, int flush = 0){
		string raw_class = raw;
		
		BinaryFormatter bf = new BinaryFormatter();
		bf.Binder = new SavedClassBinder();
		
		//First or corrup of error clear...
		if(flush > 0 || raw_class.Length < 10){
			// A stored string under 10 characters, including an absent one, counts as first run or
			// corruption.
			SaveClass(name, defClassInstance);
			Debug.Log("Class FLUSHED, name: " + name + " flushCMD: " + flush + " strlen: " + raw_class.Length);
			// Rereads from PlayerPrefs, so the object deserialized next is a fresh copy of the
			// defaults, not defInstance itself.
			raw_class = PlayerPrefs.GetString(name, string.Empty);
		}

		object loaded;
		try{
			// Text that is not Base64 at all is corrupt data too, so it is decoded inside the try.
			byte[] raw_buf = Convert.FromBase64String(raw_class);
			Stream stream = new MemoryStream();
			stream.Write(raw_buf, 0, raw_buf.Length);
			// The stream must be rewound after writing, or Deserialize would start at its end.
			stream.Seek(0, 0);
			loaded = (object)bf.Deserialize(stream);
			// A different version, such as stored 2 against default 3, goes through LoadClass with
			// flush 1, which saves and returns defaults.
			var lver = ((ParentClass)loaded).ver();
			var dver = ((ParentClass)defClassInstance).ver();
			if(lver!=dver){
				Debug.Log("Class different version, name: " + name + " reloading...");
				loaded = LoadClass(name, defClassInstance, 1);
			}
		}catch(Exception){
			Debug.Log("Class load ERROR, name: " + name);
			// Retries with flush 1, which overwrites the key with defaults before decoding again.
			loaded = LoadClassFromString(raw, name, defClassInstance, 1);
		}

		return (object)loaded;
	}
	
	/// <summary>
	/// Writes without the binder, serializing the object to bytes and storing their Base64 text
	/// under name, replacing any earlier value.
	/// </summary>
	private static void SaveClass(string name, object obj){
		BinaryFormatter bf = new BinaryFormatter();
		Stream mem_stream = new MemoryStream();
		
		bf.Serialize(mem_stream, obj);
		mem_stream.Seek(0, 0);
		// Reads the whole stream back into one array sized from its length.
		byte[] buf = new byte[mem_stream.Length];
		mem_stream.Read(buf, 0, (int)mem_stream.Length);
		string new_class_str = Convert.ToBase64String(buf);

		PlayerPrefs.SetString(name, new_class_str);
	}

	private static string SaveClassToString(object obj){
		BinaryFormatter bf = new BinaryFormatter();
		Stream mem_stream = new MemoryStream();
		
		bf.Serialize(mem_stream, obj);
		mem_stream.Seek(0, 0);
		byte[] buf = new byte[mem_stream.Length];
		mem_stream.Read(buf, 0, (int)mem_stream.Length);
		string new_class_str = Convert.ToBase64String(buf);

		return new_class_str;
	}
}//Constants
