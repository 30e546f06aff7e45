namespace GameCommon.Aptitude {
	/// <summary>
	/// A sticky notes item: a sequence of steps with one missing, and the steps to choose from.
	/// </summary>
	public class AbstractReasoningSequence {
		public readonly int id;
		public readonly AbstractReasoningStep[] values;
		public readonly int missingIndex;
		public readonly AbstractReasoningStep[] choices;

		public AbstractReasoningSequence(int id, AbstractReasoningStep[] values, int missingIndex, AbstractReasoningStep[] choices) {
			this.id = id;
			this.values = values;
			this.missingIndex = missingIndex;
			this.choices = choices;
		}
	}
}
