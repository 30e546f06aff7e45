/*
 * Create copies each "options" entry as a string into a list, keeping its order, and passes that
 * list with the id, stem_id and question fields to a new NumericalReasoningChartQuestion.
 */
using System.Collections.Generic;
using LitJson;

namespace GameCommon.Aptitude {
	/// <summary>
	/// Reads {"id", "stem_id", "question", "options": [text...]}.
	/// </summary>
	public class NumericalReasoningChartQuestionFactory : IAptitudeItemFactory<NumericalReasoningChartQuestion> {
		public NumericalReasoningChartQuestion Create(JsonData item) {
			var options = new List<string>();
			for (int i = 0; i < item["options"].Count; i++) {
				options.Add((string)item["options"][i]);
			}
			return new NumericalReasoningChartQuestion((int)item["id"], (int)item["stem_id"], (string)item["question"], options);
		}
	}
}
