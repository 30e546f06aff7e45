// Stand-in for Unity's UnityEngine.Ping (real ICMP echo through System.Net.NetworkInformation.Ping).
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace UnityEngine {

	/// <summary>Sends one echo at construction; isDone and time are set on a later frame.</summary>
	public sealed class Ping {
		public string ip { get; }
		public bool isDone { get; private set; }
		/// <summary>Round trip in milliseconds; -1 until done and on failure.</summary>
		public int time { get; private set; } = -1;

		public Ping(string address) {
			ip = address;
			EngineHost.BeginPending();
			Task.Run(async () => {
				int result = -1;
				try {
					using (var ping = new System.Net.NetworkInformation.Ping()) {
						PingReply reply = await ping.SendPingAsync(address);
						if (reply.Status == IPStatus.Success) result = (int) reply.RoundtripTime;
					}
				} catch (System.Exception) {
				}
				EngineHost.Post(() => {
					time = result;
					isDone = true;
				});
				EngineHost.EndPending();
			});
		}
	}
}
