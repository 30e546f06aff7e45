namespace GameCommon {
	/// <summary>
	/// A built error report; each IErrorReportSender works with its own subclass.
	/// </summary>
	public abstract class ErrorReport {
	}
}
