// Stand-in for Unity's UnityEngine.UI.Text (plain C#, no rendering).

namespace UnityEngine.UI {

	public class Text : MaskableGraphic {
		public string text { get; set; } = "";
		public int fontSize { get; set; } = 14;
		public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
	}
}
