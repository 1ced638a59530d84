// Stand-in for the Unity engine (UnityEngine): WWW, which reads file:// addresses and http:// for real in the background (GET, or POST with a body).
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : CustomYieldInstruction, IDisposable
	{
		private static readonly HttpClient s_http = new HttpClient();
		private readonly Task m_task;
		private byte[] m_bytes;
		private string m_error;
		private AssetBundle m_bundle;
		private Texture2D m_texture;

		public WWW(string url) : this(url, (byte[])null)
		{
		}

		public WWW(string url, byte[] postData)
		{
			this.url = url;
			m_task = Task.Run(() => Fetch(url, postData));
		}

		public string url { get; private set; }

		private async Task Fetch(string address, byte[] postData)
		{
			try
			{
				// A file address is read from the path after "file://", as the player does, so
				// "file:///" + "/abs/path" (four slashes) reads /abs/path.
				if (address.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					m_bytes = File.ReadAllBytes(Uri.UnescapeDataString(address.Substring("file://".Length)));
					return;
				}
				Uri uri = new Uri(address);
				if (uri.IsFile)
				{
					m_bytes = File.ReadAllBytes(uri.LocalPath);
					return;
				}
				HttpResponseMessage response;
				if (postData != null)
				{
					ByteArrayContent content = new ByteArrayContent(postData);
					content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
					response = await s_http.PostAsync(uri, content).ConfigureAwait(false);
				}
				else
				{
					response = await s_http.GetAsync(uri).ConfigureAwait(false);
				}
				byte[] body = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				if (!response.IsSuccessStatusCode)
				{
					m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
				m_bytes = body;
			}
			catch (Exception ex)
			{
				m_error = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
				m_bytes = new byte[0];
			}
		}

		public bool isDone
		{
			get { return m_task.IsCompleted; }
		}

		public override bool keepWaiting
		{
			get { return !isDone; }
		}

		public float progress
		{
			get { return isDone ? 1f : 0f; }
		}

		public string error
		{
			get { return isDone ? m_error : null; }
		}

		public byte[] bytes
		{
			get { return isDone && m_bytes != null ? m_bytes : new byte[0]; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}

		public AssetBundle assetBundle
		{
			get
			{
				if (m_bundle == null && isDone && m_error == null)
				{
					m_bundle = AssetBundle.CreateFromMemoryImmediate(bytes);
				}
				return m_bundle;
			}
		}

		public Texture2D texture
		{
			get
			{
				// The first texture is kept and returned again, even one made before the fetch
				// ended and so never loaded. Unity makes a new Texture2D on each read.
				if (m_texture == null)
				{
					m_texture = new Texture2D(2, 2);
					if (isDone)
					{
						m_texture.LoadImage(bytes);
					}
				}
				return m_texture;
			}
		}

		public static string EscapeURL(string s)
		{
			return EscapeURL(s, Encoding.UTF8);
		}

		// Form-style escaping: spaces become '+', other reserved bytes %xx (lower-case hex).
		public static string EscapeURL(string s, Encoding e)
		{
			if (s == null)
			{
				return null;
			}
			StringBuilder sb = new StringBuilder();
			foreach (byte b in e.GetBytes(s))
			{
				char c = (char)b;
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*')
				{
					sb.Append(c);
				}
				else if (c == ' ')
				{
					sb.Append('+');
				}
				else
				{
					sb.Append('%').Append(b.ToString("x2"));
				}
			}
			return sb.ToString();
		}

		public static string UnEscapeURL(string s)
		{
			return s == null ? null : Uri.UnescapeDataString(s.Replace('+', ' '));
		}

		/// <summary>
		/// Empty in this stub, so a running fetch goes on. Unity's Dispose aborts the download.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
