// Small working replacement for the BestHTTP client library: real requests with System.Net.Http, callbacks on the main thread.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
	public enum HTTPMethods { Get, Head, Post, Put, Delete, Patch }

	public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public static class HTTPManager
	{
		/// <summary>
		/// Never read in this stub, so nothing caps connections to one server, unlike BestHTTP,
		/// which limits concurrent connections per server to this number.
		/// </summary>
		public static byte MaxConnectionPerServer = 4;
		public static TimeSpan ConnectTimeout = TimeSpan.FromSeconds(20);
		public static TimeSpan RequestTimeout = TimeSpan.FromSeconds(60);
	}

	public class HTTPResponse
	{
		public int StatusCode { get; internal set; }
		public byte[] Data { get; internal set; }
		public string DataAsText { get { return Data == null ? null : Encoding.UTF8.GetString(Data); } }
	}

	public class HTTPRequest
	{
		private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
		private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		private readonly OnRequestFinishedDelegate callback;

		public Uri Uri { get; private set; }
		public HTTPMethods MethodType { get; private set; }
		public HTTPRequestStates State { get; private set; }
		public Exception Exception { get; private set; }

		public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
		{
			Uri = uri;
			MethodType = methodType;
			this.callback = callback;
		}

		public void AddHeader(string name, string value)
		{
			headers.Add(new KeyValuePair<string, string>(name, value));
		}

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}

		public HTTPRequest Send()
		{
			State = HTTPRequestStates.Queued;
			TimeSpan connectTimeout = HTTPManager.ConnectTimeout;
			TimeSpan requestTimeout = HTTPManager.RequestTimeout;
			Task.Run(() => Run(connectTimeout, requestTimeout));
			return this;
		}

		private async Task Run(TimeSpan connectTimeout, TimeSpan requestTimeout)
		{
			HTTPRequestStates state;
			HTTPResponse response = null;
			Exception error = null;
			// Each request makes and disposes its own handler and client, so no connection is
			// reused, unlike BestHTTP, which keeps connections alive for later requests to the
			// same server.
			using (SocketsHttpHandler handler = new SocketsHttpHandler { ConnectTimeout = connectTimeout })
			using (HttpClient client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan })
			using (CancellationTokenSource timeout = new CancellationTokenSource(requestTimeout))
			using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri))
			{
				foreach (KeyValuePair<string, string> header in headers)
					message.Headers.TryAddWithoutValidation(header.Key, header.Value);
				if (MethodType == HTTPMethods.Post || fields.Count > 0)
					message.Content = new FormUrlEncodedContent(fields);
				try
				{
					using (HttpResponseMessage reply = await client.SendAsync(message, timeout.Token))
					{
						response = new HTTPResponse { StatusCode = (int)reply.StatusCode, Data = await reply.Content.ReadAsByteArrayAsync(timeout.Token) };
					}
					state = HTTPRequestStates.Finished;
				}
				catch (OperationCanceledException ex) when (ex.InnerException is TimeoutException)
				{
					state = HTTPRequestStates.ConnectionTimedOut;
				}
				catch (OperationCanceledException) when (timeout.IsCancellationRequested)
				{
					state = HTTPRequestStates.TimedOut;
				}
				catch (Exception ex)
				{
					state = HTTPRequestStates.Error;
					error = ex;
				}
			}
			Engine.Post(() => {
				State = state;
				Exception = error;
				try
				{
					if (callback != null)
						callback(this, response);
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
				}
			});
		}
	}
}
