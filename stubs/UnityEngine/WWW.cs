// Stand-in for UnityEngine.WWW: a real HTTP request (GET, or POST with a body) with a 5 s time-out; error is set when it fails or the status isn't 2xx.
// Only this machine is reached: a host elsewhere (e.g. the remote settings sheet) fails at once, as it would with no network.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

		readonly Task request;
		byte[] body = new byte[0];
		string failure;

		public WWW(string url) : this(url, null) { }

		public WWW(string url, byte[] postData)
		{
			this.url = url;
			request = Task.Run(() => Send(postData));
		}

		async Task Send(byte[] postData)
		{
			try
			{
				if (!new Uri(url).IsLoopback)
				{
					failure = "No network outside this machine: " + url;
					return;
				}
				HttpRequestMessage message = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null) message.Content = new ByteArrayContent(postData);
				using (HttpResponseMessage response = await client.SendAsync(message))
				{
					body = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				failure = e is TaskCanceledException ? "Request timeout" : e.Message;
			}
		}

		readonly string url;
		public string error { get { return request.IsCompleted ? failure : null; } }
		byte[] bytes { get { return request.IsCompleted ? body : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public Texture2D texture { get { return new Texture2D(); } }

		// A coroutine that yields this WWW waits here until the reply (or the time-out) is in.
		internal bool WaitUntilDone()
		{
			request.Wait();
			return true;
		}
	}
}
