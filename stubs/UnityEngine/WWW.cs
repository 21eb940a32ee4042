// Stand-in for UnityEngine.WWW and WWWForm: real HTTP on a background task, to this machine only.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		static readonly HttpClient s_http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		volatile bool m_done;
		string m_error;
		byte[] m_bytes = new byte[0];

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			// Only this machine answers (the host's game server), and the Facebook stand-in's site while it has an account;
			// anything else fails at once, like a phone that is offline.
			if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || !uri.IsLoopback)
			{
				m_error = Facebook.Unity.FB.AnswersUrl(uri) ? null : "Cannot resolve destination host";
				m_done = true;
			}
			else
				Task.Run(() => Fetch(uri, postData, headers));
		}

		public string url { get; }
		public bool isDone => m_done;
		// Frames run faster than real time here: a coroutine waiting on a request gives it up to 5 s of real time in one frame.
		internal bool WaitDone() => m_done || System.Threading.SpinWait.SpinUntil(() => m_done, 5000);
		public string error => m_done ? m_error : null;
		public byte[] bytes => m_done ? m_bytes : new byte[0];
		public string text => new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF');

		public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

		async Task Fetch(Uri uri, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				using var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
				if (postData != null) request.Content = new ByteArrayContent(postData);
				if (headers != null)
					foreach (var h in headers)
					{
						if (request.Content != null && h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
							request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
						else
							request.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				using HttpResponseMessage response = await s_http.SendAsync(request);
				m_bytes = await response.Content.ReadAsByteArrayAsync();
				if (!response.IsSuccessStatusCode) m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (TaskCanceledException) { m_error = "Request timeout"; }
			catch (Exception e) { m_error = e is HttpRequestException ? e.Message : "Cannot connect to destination host"; }
			finally { m_done = true; }
		}
	}

	public class WWWForm
	{
		readonly StringBuilder m_data = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (m_data.Length > 0) m_data.Append('&');
			m_data.Append(WWW.EscapeURL(fieldName)).Append('=').Append(WWW.EscapeURL(value ?? ""));
		}

		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

		public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" };
		public byte[] data => Encoding.UTF8.GetBytes(m_data.ToString());
	}
}
