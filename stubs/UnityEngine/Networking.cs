// Stand-in for the Unity engine's UnityEngine.Networking: UnityWebRequest over HTTP (System.Net.Http),
// finished in the background and awaited by a coroutine through the operation SendWebRequest returns.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal Task task;

		public bool isDone
		{
			get { return task == null || task.IsCompleted; }
		}
	}
}

namespace UnityEngine.Networking
{
	public sealed class UnityWebRequestAsyncOperation : AsyncOperation
	{
	}

	public class UploadHandlerRaw
	{
		internal readonly byte[] data;

		public UploadHandlerRaw(byte[] data)
		{
			this.data = data;
		}
	}

	public class DownloadHandlerBuffer
	{
		public byte[] data { get; internal set; }
	}

	public class UnityWebRequest : IDisposable
	{
		private static readonly HttpClient client = new HttpClient();
		private readonly HttpRequestMessage message;

		public UnityWebRequest(string url, string method)
		{
			message = new HttpRequestMessage(new HttpMethod(method), url);
		}

		public UploadHandlerRaw uploadHandler { get; set; }
		public DownloadHandlerBuffer downloadHandler { get; set; }
		public int timeout { get; set; }
		public long responseCode { get; private set; }
		public string error { get; private set; }

		public bool isNetworkError
		{
			get { return error != null && responseCode == 0; }
		}

		public bool isHttpError
		{
			get { return responseCode >= 400; }
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (uploadHandler != null)
			{
				message.Content = new ByteArrayContent(uploadHandler.data);
				message.Content.Headers.TryAddWithoutValidation("Content-Type", "application/octet-stream");
			}
			return new UnityWebRequestAsyncOperation { task = Send() };
		}

		private async Task Send()
		{
			try
			{
				// A timeout of 0 gives 100 seconds here, unlike Unity, where a timeout of 0 means
				// the request never times out.
				using (var cancel = new System.Threading.CancellationTokenSource(timeout > 0 ? TimeSpan.FromSeconds(timeout) : TimeSpan.FromSeconds(100)))
				{
					HttpResponseMessage response = await client.SendAsync(message, cancel.Token);
					responseCode = (long)response.StatusCode;
					byte[] body = await response.Content.ReadAsByteArrayAsync();
					if (downloadHandler != null)
					{
						downloadHandler.data = body;
					}
					if (!response.IsSuccessStatusCode)
					{
						error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				error = e is OperationCanceledException ? "Request timeout" : "Cannot connect to destination host";
			}
		}

		public void Dispose()
		{
			message.Dispose();
		}
	}
}
