using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace GameCommon {
	/// <summary>
	/// Builds, sends and stores error reports.
	/// </summary>
	public interface IErrorReportSender {
		/// <summary>Attaches the user to every report built afterwards.</summary>
		void SetUserContext(string userId, string username);

		void ClearUserContext();

		ErrorReport Build(string message, string stacktrace);

		/// <summary>Builds a report and sends it; onFailure is called if it was not accepted.</summary>
		IEnumerator Send(string message, string stacktrace, Action<ErrorReportFailure, string> onFailure);

		IEnumerator Send(ErrorReport report, Action<ErrorReportFailure, string> onFailure);

		/// <summary>Reads back reports written with WriteToStream.</summary>
		IEnumerator<ErrorReport> ReadFromStream(Stream stream);

		void WriteToStream(ErrorReport report, Stream stream);
	}
}
