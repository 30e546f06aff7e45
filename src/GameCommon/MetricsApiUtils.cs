using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameCommon.Aptitude;
using GameMetricsApi;
using UnityEngine;
using UnityEngine.Networking;

namespace GameCommon {
	/// <summary>
	/// Helpers for reading, reporting and logging metrics server responses.
	/// </summary>
	public static class MetricsApiUtils {
		/// <summary>
		/// The "code" of the server's reply, or null when the reply has no integer code.
		/// </summary>
		public static int? GetApiCode(INetworkResponse response) {
			var data = response == null ? null : response.serverResponse;
			if (data == null || !data.IsObject || !data.ContainsKey("code") || data["code"] == null || !data["code"].IsInt) {
				return null;
			}
			return (int)data["code"];
		}

		/// <summary>
		/// A short code for the player to quote: each response's API code, or "H" and the HTTP
		/// status when it has none, joined with "-" (e.g. "1011-H500").
		/// </summary>
		public static string FormatErrorCode(params INetworkResponse[] responses) {
			return string.Join("-", responses.Select(response => {
				if (response == null) {
					return "N";
				}
				int? code = GetApiCode(response);
				return code.HasValue ? code.Value.ToString() : "H" + response.httpStatusCode;
			}).ToArray());
		}

		public static string FormatLogError(string message, INetworkResponse response) {
			return message + ": " + DescribeResponse(response);
		}

		public static string FormatLogError(string message, Dictionary<string, INetworkResponse> responses) {
			return message + ": " + string.Join("; ", responses.Select(pair => pair.Key + " " + DescribeResponse(pair.Value)).ToArray());
		}

		private static string DescribeResponse(INetworkResponse response) {
			if (response == null) {
				return "no response";
			}
			return string.Format("status {0}, body {1}", response.httpStatusCode,
				response.serverResponse == null ? "(none)" : response.serverResponse.ToJson());
		}

		/// <summary>
		/// Downloads the chart's image and calls back with Success and its bytes, ConnectivityError
		/// when no response arrived, or CriticalServerError on any other non-2xx status.
		/// </summary>
		public static IEnumerator DownloadAptitudeImageFromURL(IAPI api, NumericalReasoningChart chart, Action<AptitudeImageResponse> callback) {
			using (var request = UnityWebRequest.Get(chart.imageUrl)) {
				yield return request.SendWebRequest();

				if (request.responseCode == 0) {
					callback(new AptitudeImageResponse(BaseAptitudeResponse.Type.ConnectivityError));
				} else if (request.responseCode < 200 || request.responseCode >= 300) {
					Debug.LogError(string.Format("Image download from {0} failed with status {1}", chart.imageUrl, request.responseCode));
					callback(new AptitudeImageResponse(BaseAptitudeResponse.Type.CriticalServerError));
				} else {
					callback(new AptitudeImageResponse(BaseAptitudeResponse.Type.Success, request.downloadHandler.data));
				}
			}
		}
	}
}
