using LitJson;

namespace GameCommon {
	public static class JsonUtils {
		/// <summary>
		/// An empty JSON object ({}).
		/// </summary>
		public static JsonData MakeObject() {
			var data = new JsonData();
			data.SetJsonType(JsonType.Object);
			return data;
		}

		/// <summary>
		/// An empty JSON array ([]).
		/// </summary>
		public static JsonData MakeArray() {
			var data = new JsonData();
			data.SetJsonType(JsonType.Array);
			return data;
		}
	}
}
