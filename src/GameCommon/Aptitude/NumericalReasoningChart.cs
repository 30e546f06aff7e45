namespace GameCommon.Aptitude {
	/// <summary>
	/// A precursory item of the analysis level: the chart (stem) an item uses and where its image is.
	/// </summary>
	public class NumericalReasoningChart {
		public readonly int itemId;
		public readonly int stemId;
		public readonly string imageUrl;

		public NumericalReasoningChart(int itemId, int stemId, string imageUrl) {
			this.itemId = itemId;
			this.stemId = stemId;
			this.imageUrl = imageUrl;
		}
	}
}
