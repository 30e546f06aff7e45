// Stand-in for the BestHTTP library's HTTPRequest/HTTPResponse (real HTTP through HttpClient, redirects followed).
using System;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace BestHTTP {

	public enum HTTPMethods { Get, Head, Post, Put, Delete, Patch }

	public enum HTTPRequestStates { Initial, Queued, Processing, Finished, Error, Aborted, ConnectionTimedOut, TimedOut }

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public class HTTPResponse {
		public int StatusCode { get; internal set; }
	}

	/// <summary>
	/// Sends off the main thread; the callback runs on the main thread via EngineHost.Post with
	/// State set, and a null response unless State is Finished.
	/// </summary>
	public class HTTPRequest : IDisposable {
		readonly HttpRequestMessage message;
		readonly OnRequestFinishedDelegate callback;

		public Uri Uri { get; }
		public HTTPRequestStates State { get; private set; } = HTTPRequestStates.Initial;
		/// <summary>Final address after redirects; null when not redirected.</summary>
		public Uri RedirectUri { get; private set; }
		public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);

		public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback) {
			Uri = uri;
			this.callback = callback;
			message = new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), uri);
		}

		public void SetHeader(string name, string value) {
			message.Headers.Remove(name);
			message.Headers.TryAddWithoutValidation(name, value);
		}

		public HTTPRequest Send() {
			State = HTTPRequestStates.Processing;
			EngineHost.BeginPending();
			Task.Run(Run);
			return this;
		}

		public void Dispose() {
			message.Dispose();
		}

		async Task Run() {
			var state = HTTPRequestStates.Error;
			HTTPResponse result = null;
			Uri finalUri = null;
			using (var cts = new CancellationTokenSource(Timeout)) {
				try {
					using (HttpResponseMessage response = await UnityWebRequest.client.SendAsync(message, cts.Token)) {
						await response.Content.ReadAsByteArrayAsync(cts.Token);
						result = new HTTPResponse { StatusCode = (int) response.StatusCode };
						finalUri = response.RequestMessage.RequestUri;
						state = HTTPRequestStates.Finished;
					}
				} catch (OperationCanceledException) {
					state = HTTPRequestStates.TimedOut;
				} catch (HttpRequestException e) {
					var socketError = e.InnerException as SocketException;
					if (socketError != null && socketError.SocketErrorCode == SocketError.TimedOut) state = HTTPRequestStates.ConnectionTimedOut;
				}
			}
			EngineHost.Post(() => {
				State = state;
				if (finalUri != null && finalUri != Uri) RedirectUri = finalUri;
				callback(this, result);
			});
			EngineHost.EndPending();
		}
	}
}
