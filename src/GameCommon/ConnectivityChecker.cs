using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using BestHTTP;
using UnityEngine;
using UnityEngine.Events;
using Ping = UnityEngine.Ping;

namespace GameCommon
{
	/// <summary>
	/// Runs a one-off network diagnostic. Each check reports its own dictionary through
	/// OnDataEvent, and per-host keys embed the host name, so listeners may receive several events
	/// per run.
	/// </summary>
	public class ConnectivityChecker : MonoBehaviour
	{
		/// <summary>
		/// Hosts the checks target; settings so runs and tests can point them elsewhere.
		/// </summary>
		public static string CAPTIVE_PORTAL_TEST_URI = "https://studio.example/";
		public static string DNS_TEST_HOST = "google.co.uk";
		public static string[] PING_TEST_HOSTS = { "8.8.8.8", "google.co.uk", "metrics.studio.example" };
		private const float TIMEOUT = 5f;
		private const float POLL_INTERVAL = 0.1f; // Granularity of polling for control flow checking, *NOT* network requests

		[Serializable]
		public class DataEvent : UnityEvent<Dictionary<string, object>> {}

		public DataEvent OnDataEvent = new DataEvent();

		private IEnumerator currentCoroutine = null;

		public void StartChecks()
		{
			// Ignores calls while a run is in progress. The handle is cleared only when
			// CheckRoutine finishes, so overlapping runs cannot start.
			if (currentCoroutine != null) return;
			currentCoroutine = CheckRoutine();
			StartCoroutine(currentCoroutine);
		}

		private IEnumerator CheckRoutine()
		{
			// Run checks that don't end in post requests in parallel
			var checks = new List<Coroutine> {
				StartCoroutine(CheckConnectionType()),
				StartCoroutine(DnsResolutionCheck(DNS_TEST_HOST)),
			};
			foreach (string host in PING_TEST_HOSTS) {
				checks.Add(StartCoroutine(PingCheck(host)));
			}
			var parallelChecks = CoroutineUtils.WhileAny(checks.ToArray());
			// Stepping the combined iterator here keeps this routine waiting on it, so the captive
			// portal check starts only afterwards.
			while (parallelChecks.MoveNext()) {
				yield return parallelChecks.Current;
			}
			// Run the captive portal check separately after the others
			yield return StartCoroutine(CaptivePortalCheck());
			currentCoroutine = null;
		}

		private IEnumerator CheckConnectionType()
		{
			var dataToReturn = new Dictionary<string, object> {
				{ "conn_type", Application.internetReachability },
			};
			OnDataEvent.Invoke(dataToReturn);
			yield break;
		}
		private IEnumerator DnsResolutionCheck(string hostName)
		{
			DNSResolutionInfo info = null;
			var stopwatch = new Stopwatch();
			stopwatch.Start();
			var itr = ResolveHostname(hostName, i => info = i);
			while (itr.MoveNext()) yield return itr.Current;
			stopwatch.Stop();
			var dataToReturn = new Dictionary<string, object> {
				{ $"dns_{hostName}_result", info != null ? info.status : DNSResult.DoneFailed },
				{ $"dns_{hostName}_elapsed", (int)stopwatch.ElapsedMilliseconds },
			};
			OnDataEvent.Invoke(dataToReturn);
		}

		private IEnumerator PingCheck(string ipOrHostname)
		{
			var dnsInfo = new DNSResolutionInfo(DNSResult.DoneFailed, null);
			long pingTripTime = 0;
			// -1 is what gets reported when DNS failed and no ping was sent, or the ping got no
			// reply.
			IPStatus pingReplyStatus = (IPStatus)(-1);
			var stopwatch = new Stopwatch();
			stopwatch.Start();
			var itr = ResolveHostname(ipOrHostname, i => dnsInfo = i);
			while (itr.MoveNext()) yield return itr.Current;
			if (dnsInfo.status == DNSResult.DoneOk) {
				// Only the first resolved address is pinged.
				var ping = new Ping(dnsInfo.ips[0].ToString());
				var timedOut = false;
				while (!ping.isDone && !timedOut) {
					yield return new WaitForSeconds(POLL_INTERVAL);
					// The stopwatch started before DNS resolution, so lookup time uses up the same
					// 5 s budget. A 4 s lookup leaves about 1 s for the ping.
					if (stopwatch.ElapsedMilliseconds / 1000f > TIMEOUT) {
						pingReplyStatus = IPStatus.TimedOut;
						timedOut = true;
					}
				}
				if (!timedOut && ping.time >= 0) {
					pingReplyStatus = IPStatus.Success; // Time == -1 on failed ping, so _always_ returns -1 in the editor
				}
				pingTripTime = ping.time;
			}
			stopwatch.Stop();
			var dataToReturn = new Dictionary<string, object> {
				{ $"ping_{ipOrHostname}_dns", dnsInfo.status },
				{ $"ping_{ipOrHostname}_result", pingReplyStatus },
				{ $"ping_{ipOrHostname}_time", (int)pingTripTime },
				{ $"ping_{ipOrHostname}_elapsed", (int)stopwatch.ElapsedMilliseconds },
			};
			OnDataEvent.Invoke(dataToReturn);
		}

		private IEnumerator CaptivePortalCheck()
		{
			var result = CaptivePortalResult.Error;
			int statusCode = 0;
			bool done = false;
			var stopwatch = new Stopwatch();
			// We cannot disable redirection so we have to create our own check
			var captivePortalRequest = new HTTPRequest(new Uri(CAPTIVE_PORTAL_TEST_URI), HTTPMethods.Get, (request, response) => {
				// Use the URL of the final PortalRequest to check redirect uri
				// The response will be NULL if the captive portal's hijacking the request
				if (request.State == HTTPRequestStates.Error) {
					result = CaptivePortalResult.Error;
				} else if (request.State == HTTPRequestStates.ConnectionTimedOut) {
					result = CaptivePortalResult.ConnectionTimedOut;
				} else if (request.State == HTTPRequestStates.TimedOut) {
					result = CaptivePortalResult.TimedOut;
				} else if (request.RedirectUri != null && request.RedirectUri.AbsoluteUri != CAPTIVE_PORTAL_TEST_URI) {
					result = CaptivePortalResult.DoneRedirected;
				} else if (response == null) {
					result = CaptivePortalResult.Error;
				} else {
					result = CaptivePortalResult.DoneOk;
				}
				// 0 means no response was received.
				statusCode = response != null ? response.StatusCode : 0;
				done = true;
			});
			captivePortalRequest.Timeout = TimeSpan.FromSeconds(TIMEOUT);
			captivePortalRequest.SetHeader("Accept", "*/*");
			stopwatch.Start();
			captivePortalRequest.Send();
			while (!done) yield return new WaitForSeconds(POLL_INTERVAL);
			captivePortalRequest.Dispose();
			stopwatch.Stop();
			var dataToReturn = new Dictionary<string, object> {
				{ "capt_ptl_result", result },
				{ "capt_ptl_stat_code", statusCode },
				{ "capt_ptl_elapsed", (int)stopwatch.ElapsedMilliseconds },
			};
			OnDataEvent.Invoke(dataToReturn);
		}

		private IEnumerator ResolveHostname(string hostname, Action<DNSResolutionInfo> onFinish)
		{
			bool completed = false;
			IPAddress[] addresses = null;
			try {
				// The lookup can throw before it starts. That path leaves addresses null, which is
				// reported as DoneFailed.
				Dns.BeginGetHostEntry(hostname, (result) => {
					try {
						addresses = Dns.EndGetHostEntry(result).AddressList;
					} catch (SocketException) {
						addresses = null;
					}
					completed = true;
				}, null);
			} catch (SocketException) {
				completed = true;
			}
			// Handle timeouts - DNS requests with a non-success response seem to take a second or so to ping
			// Worst case we return an error and a bad time for this
			float timeCounter = 0;
			// The timeout counts poll steps, about 50, not real time. WaitForSeconds can
			// overshoot, so the real wait can exceed 5 s.
			while (!completed) {
				yield return new WaitForSeconds(POLL_INTERVAL);
				timeCounter += POLL_INTERVAL;
				if (timeCounter > TIMEOUT) break;
			}
			// A callback that arrives after the timeout is ignored. An empty address list counts
			// as a failure.
			var dnsResult = completed ? (addresses != null && addresses.Length > 0 ? DNSResult.DoneOk : DNSResult.DoneFailed) : DNSResult.TimedOut;
			onFinish(new DNSResolutionInfo(dnsResult, addresses));
		}

		public enum DNSResult
		{
			DoneOk, DoneFailed, TimedOut
		}

		public enum CaptivePortalResult
		{
			DoneOk, DoneRedirected, TimedOut, ConnectionTimedOut, Error
		}

		private class DNSResolutionInfo
		{
			public readonly DNSResult status;
			public readonly IPAddress[] ips;

			public DNSResolutionInfo(DNSResult status, IPAddress[] ips)
			{
				this.status = status;
				this.ips = ips;
			}
		}
	}
}
