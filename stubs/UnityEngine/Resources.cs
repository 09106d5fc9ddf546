// Stand-in for the Unity engine: Resources, loading text assets from the Resources folder beside the assemblies.
using System;
using System.Collections.Generic;
using System.IO;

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
			if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				asset = new TextAsset { m_Bytes = File.ReadAllBytes(file) };
			}
			if (asset == null) return null;
			asset.name = Path.GetFileNameWithoutExtension(file);
			s_Cache[key] = asset;
			return asset;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			foreach (KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>(s_Cache))
			{
				if (pair.Value == null) s_Cache.Remove(pair.Key);
			}
			return new AsyncOperation { m_IsDone = true };
		}

		public static void UnloadAsset(Object assetToUnload) { }
	}
}
