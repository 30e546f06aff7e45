using LitJson;

namespace GameCommon.Aptitude {
	/// <summary>
	/// Builds an item from one entry of the server's get_items "items" list.
	/// </summary>
	public interface IAptitudeItemFactory<TItem> {
		TItem Create(JsonData item);
	}
}
