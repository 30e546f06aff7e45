using Xunit;

namespace Game.Tests {
	public class TitleScreenTests {
		[Fact]
		public void UnknownNameIsRefused() {
			using (var server = new TestServer()) {
				server.Load("TitleScreen");
				string screen = server.Play("click Play", "click OK", "type Username nobody", "click Submit");
				Assert.Contains("Username not recognized", screen);
			}
		}
	}
}
