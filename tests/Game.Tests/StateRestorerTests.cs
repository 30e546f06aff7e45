using GameCommon;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests {
	public class StateRestorerTests {
		[Fact]
		public void RestoresLastInFirstOutToTheEarliestValueOnce() {
			int value = 1;
			var restorer = new StateRestorer();
			restorer.Save(() => value, v => value = v, 2);
			Assert.Equal(2, value);
			restorer.Save(() => value, v => value = v, 3);

			restorer.Restore();
			Assert.Equal(1, value);

			value = 5;
			restorer.Restore();
			Assert.Equal(5, value);
		}

		[Fact]
		public void ObjectSaversRestoreWhatTheyChanged() {
			EngineHost.Reset();
			var text = new GameObject("label").AddComponent<Text>();
			var button = new GameObject("button").AddComponent<Button>();
			text.text = "a";
			text.color = new Color(0.1f, 0.2f, 0.3f, 1f);
			var restorer = new StateRestorer();

			restorer.SaveText(text, "b");
			restorer.SaveAlpha(text, 0.25f);
			restorer.SaveEnabled(text, false);
			restorer.SaveActive(text, false);
			restorer.SaveInteractable(button, false);
			Assert.Equal(new Color(0.1f, 0.2f, 0.3f, 0.25f), text.color);
			Assert.False(text.gameObject.activeSelf);

			restorer.Restore();
			Assert.Equal("a", text.text);
			Assert.Equal(new Color(0.1f, 0.2f, 0.3f, 1f), text.color);
			Assert.True(text.enabled);
			Assert.True(text.gameObject.activeSelf);
			Assert.True(button.interactable);
		}
	}
}
