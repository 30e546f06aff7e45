/*
 * Turns one JSON item into an AbstractReasoningSequence. Create reads id and missing_index as ints
 * and passes values and choices through ReadSteps, which builds one step per inner array.
 */
using LitJson;

namespace GameCommon.Aptitude {
	/// <summary>
	/// Reads {"id", "values": [[symbol...]...], "missing_index", "choices": [[symbol...]...]}.
	/// </summary>
	public class AbstractReasoningSequenceFactory : IAptitudeItemFactory<AbstractReasoningSequence> {
		public AbstractReasoningSequence Create(JsonData item) {
			return new AbstractReasoningSequence((int)item["id"], ReadSteps(item["values"]), (int)item["missing_index"], ReadSteps(item["choices"]));
		}

		private static AbstractReasoningStep[] ReadSteps(JsonData steps) {
			var result = new AbstractReasoningStep[steps.Count];
			for (int i = 0; i < steps.Count; i++) {
				// Each step keeps its array's strings in order; an empty inner array gives a step
				// with no symbols.
				var symbols = new string[steps[i].Count];
				for (int j = 0; j < symbols.Length; j++) {
					symbols[j] = (string)steps[i][j];
				}
				result[i] = new AbstractReasoningStep(symbols);
			}
			return result;
		}
	}
}
