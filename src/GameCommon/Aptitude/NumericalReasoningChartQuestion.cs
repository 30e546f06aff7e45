using System.Collections.Generic;

namespace GameCommon.Aptitude {
	/// <summary>
	/// An analysis item: a question about the chart stemId, answered by picking one of options.
	/// </summary>
	public class NumericalReasoningChartQuestion {
		public int id;
		public int stemId;
		public string questionText;
		public List<string> options;

		public NumericalReasoningChartQuestion(int id, int stemId, string questionText, List<string> options) {
			this.id = id;
			this.stemId = stemId;
			this.questionText = questionText;
			this.options = options;
		}
	}
}
