// Stand-in for the Unity engine: WWW, a real HTTP request made through .NET, and the asset bundle and cache calls that
// go with it. Downloaded bundles hold no scenes here: the scenes are not written.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// Sends a GET, or a POST when a form or body is given, through one shared HttpClient; a WWW
	/// counts as done when that task ends, and coroutines yield on it until then.
	/// </summary>
	public sealed class WWWForm
	{
		readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value)); }

		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		public byte[] data { get { return new FormUrlEncodedContent(m_Fields).ReadAsByteArrayAsync().Result; } }

		internal HttpContent Content() { return new FormUrlEncodedContent(m_Fields); }
	}

	public sealed class WWW : YieldInstruction, IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		readonly Task m_Task;
		byte[] m_Bytes = new byte[0];
		string m_Error;

		public WWW(string url) : this(url, (WWWForm)null) { }

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			m_Task = Fetch(form == null ? null : form.Content());
		}

		public WWW(string url, byte[] postData) : this(url, postData, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			HttpContent content = postData == null ? null : new ByteArrayContent(postData);
			if (content != null && headers != null)
			{
				foreach (KeyValuePair<string, string> h in headers) content.Headers.TryAddWithoutValidation(h.Key, h.Value);
			}
			m_Task = Fetch(content);
		}

		async Task Fetch(HttpContent content)
		{
			try
			{
				var uri = new Uri(url);
				using (HttpResponseMessage response = content == null ? await s_Client.GetAsync(uri) : await s_Client.PostAsync(uri, content))
				{
					m_Bytes = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				m_Error = e is AggregateException a && a.InnerException != null ? a.InnerException.Message : e.Message;
			}
		}

		public string url { get; private set; }
		public bool isDone { get { return m_Task.IsCompleted; } }
		/// <summary>
		/// Jumps from 0 to 1 here, where Unity reports partial progress during the download.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public float uploadProgress { get { return isDone ? 1f : 0f; } }

		/// <summary>Null on success, as in Unity; otherwise what went wrong.</summary>
		public string error { get { return isDone ? m_Error : null; } }

		public byte[] bytes { get { return isDone ? m_Bytes : new byte[0]; } }
		public string text { get { return isDone ? Encoding.UTF8.GetString(m_Bytes) : ""; } }

		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }

		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s); }

		/// <summary>
		/// Does nothing here, while Unity's aborts an unfinished download.
		/// </summary>
		public void Dispose() { }

		internal override bool EngineKeepWaiting { get { return !isDone; } }
	}

	public sealed class AssetBundle : Object
	{
		/// <summary>Reads a bundle; its data is not a bundle the stand-in can read unless it has some, so empty data gives none.</summary>
		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
		{
			return new AssetBundleCreateRequest { m_IsDone = true, assetBundle = binary == null || binary.Length == 0 ? null : new AssetBundle() };
		}

		public void Unload(bool unloadAllLoadedObjects) { DestroyImmediate(this); }
	}

	public sealed class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}

	public static class Caching
	{
		public static bool CleanCache() { return true; }
	}
}
