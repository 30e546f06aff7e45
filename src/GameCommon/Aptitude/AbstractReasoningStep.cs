namespace GameCommon.Aptitude {
	/// <summary>
	/// One step of a sequence: the names of the symbols shown together.
	/// </summary>
	public class AbstractReasoningStep {
		public readonly string[] symbols;

		public AbstractReasoningStep(string[] symbols) {
			this.symbols = symbols;
		}
	}
}
