// Stand-in for the Unity engine: Resources, loading text assets and ScriptableObject assets (a .json file whose
// members fill the asset's serialized fields) from the Resources folder beside the assemblies. Prefabs, materials
// and other art are not there, so loading them gives null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal byte[] m_Bytes = new byte[0];

		public TextAsset() { }

		public string text { get { return System.Text.Encoding.UTF8.GetString(m_Bytes).TrimStart('\uFEFF'); } }

		public byte[] bytes { get { return m_Bytes; } }

		public override string ToString() { return text; }
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = type.Name;
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

		static readonly JsonSerializerSettings s_AssetSettings = new JsonSerializerSettings { ContractResolver = new SerializedFieldsResolver() };

		/// <summary>Reads and writes the fields Unity serializes (public or [SerializeField]), and nothing else.</summary>
		sealed class SerializedFieldsResolver : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				var fields = new List<MemberInfo>();
				for (Type t = objectType; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (Object.IsSerialized(f)) fields.Add(f);
					}
				}
				return fields;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);
				property.Readable = property.Writable = true;
				return property;
			}
		}

		internal static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		static string FindFile(string path)
		{
			string dir = Path.Combine(Folder, Path.GetDirectoryName(path) ?? "");
			if (!Directory.Exists(dir)) return null;
			string file = Path.GetFileName(path);
			foreach (string candidate in Directory.GetFiles(dir))
			{
				if (Path.GetFileNameWithoutExtension(candidate) == file) return candidate;
			}
			return null;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + ":" + path;
			if (s_Cache.TryGetValue(key, out Object cached) && cached != null) return cached;
			string file = FindFile(path);
			if (file == null) return null;
			Object asset = null;
			// When the asked type is Object or TextAsset, any file found, a .json one too, comes
			// back as a TextAsset, while Unity would return the asset as its real type.
			if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				asset = new TextAsset { m_Bytes = File.ReadAllBytes(file) };
			}
			else if (typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance) && file.EndsWith(".json"))
			{
				asset = ScriptableObject.CreateInstance(systemTypeInstance);
				JsonConvert.PopulateObject(File.ReadAllText(file), asset, s_AssetSettings);
			}
			if (asset == null) return null;
			asset.name = Path.GetFileNameWithoutExtension(file);
			s_Cache[key] = asset;
			return asset;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// The operation is finished on return, and the only cleanup is dropping cache entries
			// that compare equal to null.
			foreach (KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>(s_Cache))
			{
				if (pair.Value == null) s_Cache.Remove(pair.Key);
			}
			return new AsyncOperation { m_IsDone = true };
		}

		/// <summary>
		/// The body is empty, so the asset stays loaded and cached, unlike Unity, which frees it
		/// from memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
	}
}
