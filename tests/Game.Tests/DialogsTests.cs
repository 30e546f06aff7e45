using Xunit;

namespace Game.Tests {
	public class DialogsTests {
		[Fact]
		public void EachDialogInTurnLogsItsAnswer() {
			using (var server = new TestServer()) {
				server.Load("Dialogs");
				server.Play("type Name Ann");
				Assert.DoesNotContain("[Submit]", server.Play("type Name"));
				Assert.Contains("[Submit]", server.Play("type Name Ann"));
				server.Play("click Submit", "click Coffee", "click Confirm");

				// Red, Green, Blue: up from Red wraps to Blue; No returns to the spinner, down wraps to Red.
				Assert.Contains("Blue", server.Play("key UpArrow"));
				Assert.Contains("You picked Blue", server.Play("click OK"));
				string screen = server.Play("click No", "key DownArrow");
				Assert.Contains("Red", screen);
				Assert.Contains("[OK]", screen);
				server.Play("click OK", "click Yes", "key LeftShift Space", "key Escape", "click OK");

				Assert.Equal(new[] {
					"InputDialog: Ann", "BinaryChoiceDialog: 1", "OptionSpinnerDialog: red",
					"PressKeysToContinueDialog: continued", "YesNoDialog: no", "MessageDialog: OK",
				}, server.logs.FindAll(line => line.Contains("Dialog: ")));

				// Shown again, it takes a new choice and its confirm button works.
				var example = UnityEngine.Object.FindObjectOfType<DialogsExample>();
				int? side = null;
				example.StartCoroutine(example.binaryChoiceDialog.DisplayChoice(answer => side = answer));
				Assert.DoesNotContain("Confirm", server.Play("wait 1"));
				server.Play("click Tea", "click Confirm");
				Assert.Equal(0, side);
			}
		}
	}
}
