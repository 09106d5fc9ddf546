using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace Framework
{
	/// <summary>
	/// Saved game data as files under Application.persistentDataPath: numbered slots and the
	/// SaveDataType stores. [Serializable] classes save by their fields, ISerializable ones through
	/// their own GetObjectData, and other classes by their public members.
	/// </summary>
	public static class SaveSystem
	{
		private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
		{
			ContractResolver = new DefaultContractResolver { IgnoreSerializableAttribute = false }
		};

		public static bool SaveSlotUsed(int slot)
		{
			return File.Exists(SlotPath(slot));
		}

		/// <summary>
		/// The data saved in the slot; null when the slot is empty or its file unreadable.
		/// </summary>
		public static T LoadGameData<T>(int slot) where T : class
		{
			return Load<T>(SlotPath(slot));
		}

		public static T LoadGameData<T>(SaveDataType type) where T : class
		{
			return Load<T>(TypePath(type));
		}

		public static void SaveGameData<T>(int slot, T data)
		{
			Save(SlotPath(slot), data);
		}

		public static void SaveGameData<T>(SaveDataType type, T data)
		{
			Save(TypePath(type), data);
		}

		public static void ClearGameData(int slot)
		{
			File.Delete(SlotPath(slot));
		}

		private static string SlotPath(int slot)
		{
			return Path.Combine(Application.persistentDataPath, "save" + slot + ".json");
		}

		private static string TypePath(SaveDataType type)
		{
			return Path.Combine(Application.persistentDataPath, type.ToString().ToLowerInvariant() + ".json");
		}

		private static T Load<T>(string path) where T : class
		{
			if (!File.Exists(path))
			{
				return null;
			}
			try
			{
				return JsonConvert.DeserializeObject<T>(File.ReadAllText(path), _settings);
			}
			catch (Exception e)
			{
				DebugUtils.LogError("Could not read " + path + ": " + e.Message);
				return null;
			}
		}

		private static void Save<T>(string path, T data)
		{
			// Written beside the old file and moved over it, so a failed write keeps the last save.
			string temporary = path + ".tmp";
			File.WriteAllText(temporary, JsonConvert.SerializeObject(data, _settings));
			File.Move(temporary, path, true);
		}
	}
}
