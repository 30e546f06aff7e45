// Stand-in for Unity's real-time frames during a DNS look-up: .NET's own name-resolution events count as pending network work (plain C#).
using System.Diagnostics.Tracing;
using System.Threading.Tasks;

namespace UnityEngine {

	/// <summary>
	/// Each System.Net.Dns look-up in the process (the game calls Dns itself) is pending from its
	/// start until shortly after it stops, so its completion callback has run before frames speed up.
	/// </summary>
	internal sealed class DnsLookups : EventListener {
		protected override void OnEventSourceCreated(EventSource source) {
			if (source.Name == "System.Net.NameResolution") EnableEvents(source, EventLevel.Informational);
		}

		protected override void OnEventWritten(EventWrittenEventArgs e) {
			if (e.EventName == "ResolutionStart") {
				EngineHost.BeginPending();
			} else if (e.EventName == "ResolutionStop") {
				Task.Delay((int)(2 * EngineHost.FrameDelta * 1000)).ContinueWith(_ => EngineHost.EndPending());
			}
		}
	}
}
