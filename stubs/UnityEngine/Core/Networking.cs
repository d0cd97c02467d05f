// Stand-in for the Unity engine: UnityWebRequest, handed to .NET's HttpClient (with no network it ends with a connection error), and WWWForm.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
	}
}

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		internal byte[] data = Array.Empty<byte>();
		public string text => Encoding.UTF8.GetString(data);
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal UnityWebRequest request;
		public UnityWebRequest webRequest => request;
		public override bool isDone => request.isDone;
	}

	public class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

		static readonly HttpClient http = new HttpClient();
		readonly HttpRequestMessage message;
		Task task;

		public UnityWebRequest(string url, string method)
		{
			message = new HttpRequestMessage(new HttpMethod(method), url);
		}

		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			UnityWebRequest r = new UnityWebRequest(uri, "POST");
			r.message.Content = new FormUrlEncodedContent(formData.fields);
			return r;
		}

		public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
		public Result result { get; private set; }
		public string error { get; private set; }
		public long responseCode { get; private set; }
		public bool isDone => task != null && task.IsCompleted;

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			// A second call returns another operation for the same send and raises no error,
			// unlike Unity, which throws because a request can be sent only once.
			if (task == null) task = Send();
			return new UnityWebRequestAsyncOperation { request = this };
		}

		async Task Send()
		{
			try
			{
				using (HttpResponseMessage response = await http.SendAsync(message))
				{
					responseCode = (long)response.StatusCode;
					downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
					result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
					if (result != Result.Success) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				result = Result.ConnectionError;
				error = e.InnerException?.Message ?? e.Message;
			}
		}

		public void Dispose() => message.Dispose();
	}
}
