// Stand-in for the Unity engine (headless, for running the game's scripts here): WWW and WWWForm,
// real HTTP through HttpClient. An address that cannot be reached ends with error set.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}
	}

	// The request starts at construction; a coroutine that yields it waits until isDone.
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool done;
		string failure;
		byte[] data = new byte[0];

		public WWW(string url)
		{
			Start(url, null);
		}

		// POST, form-url-encoded.
		public WWW(string url, WWWForm form)
		{
			Start(url, new FormUrlEncodedContent(form.fields));
		}

		public bool isDone
		{
			get { return done; }
		}

		public string error
		{
			get { return done ? failure : null; }
		}

		public byte[] bytes
		{
			get { return done ? data : new byte[0]; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}

		// Images are not decoded here: the texture stays blank.
		public void LoadImageIntoTexture(Texture2D tex)
		{
		}

		public void Dispose()
		{
			cancel.Cancel();
		}

		void Start(string url, HttpContent content)
		{
			Task.Run(async () =>
			{
				try
				{
					using (HttpResponseMessage response = content == null
						? await client.GetAsync(url, cancel.Token)
						: await client.PostAsync(url, content, cancel.Token))
					{
						if (response.IsSuccessStatusCode)
						{
							data = await response.Content.ReadAsByteArrayAsync(cancel.Token);
						}
						else
						{
							failure = (int)response.StatusCode + " " + response.ReasonPhrase;
						}
					}
				}
				catch (Exception e)
				{
					failure = e.Message;
				}
				done = true;
			});
		}
	}
}
