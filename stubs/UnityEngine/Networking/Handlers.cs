// Stand-in for Unity's UnityEngine.Networking upload/download handlers (plain C#, in-memory buffers).
using System;
using System.Text;

namespace UnityEngine.Networking {

	public abstract class UploadHandler : IDisposable {
		public byte[] data { get; protected set; }
		/// <summary>Content-Type sent with the body; application/octet-stream when null.</summary>
		public string contentType { get; set; }

		public void Dispose() {}
	}

	public class UploadHandlerRaw : UploadHandler {
		public UploadHandlerRaw(byte[] data) {
			this.data = data;
		}
	}

	public abstract class DownloadHandler : IDisposable {
		/// <summary>Response body; null until the request is done.</summary>
		public byte[] data { get; internal set; }
		/// <summary>Body as UTF-8 text.</summary>
		public string text {
			get { return data == null ? null : Encoding.UTF8.GetString(data); }
		}

		public void Dispose() {}
	}

	public class DownloadHandlerBuffer : DownloadHandler {}
}
