namespace GameCommon {
	/// <summary>
	/// Why sending an error report failed.
	/// </summary>
	public enum ErrorReportFailure {
		/// <summary>No response: no connection, or the request failed locally.</summary>
		LOCAL_SYSTEM_ERROR,
		/// <summary>The server refused the report (4xx).</summary>
		REJECTED,
		/// <summary>The server failed (5xx).</summary>
		REMOTE_SYSTEM_ERROR,
		/// <summary>Any other non-2xx response.</summary>
		UNKNOWN
	}
}
