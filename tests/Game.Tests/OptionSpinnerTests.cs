using System;
using System.Linq;
using GameCommon.Dialogs;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests {
	public class OptionSpinnerTests {
		private readonly OptionSpinner spinner;

		/// <summary>
		/// A vertical spinner over options a, b, c (labels A, B, C): a 300 high viewport holding the
		/// container, and a 100 high inactive template with a Text.
		/// </summary>
		public OptionSpinnerTests() {
			EngineHost.Reset();
			var root = new GameObject("spinner", typeof(RectTransform));
			root.SetActive(false);
			spinner = root.AddComponent<OptionSpinner>();
			spinner.viewport = Rect("viewport", root.transform, 300f);
			spinner.optionContainer = Rect("options", spinner.viewport, 100f);
			spinner.optionTemplate = Rect("template", root.transform, 100f);
			spinner.optionTemplate.gameObject.AddComponent<Text>();
			spinner.optionTemplate.gameObject.SetActive(false);
			spinner.optionDefs = new[] { "a", "b", "c" }.Select(v => new OptionSpinner.OptionDef { label = v.ToUpper(), value = v }).ToList();
			root.SetActive(true);
		}

		[Fact]
		public void CentreShowsTheSelectionBetweenWrappedNeighbours() {
			Assert.Equal("B|C|A|B|C", Labels());
			Assert.Equal("a", spinner.selectedValue);
		}

		[Fact]
		public void NextAndPreviousWrapAtOnceThenRecentre() {
			spinner.PreviousOption();
			Assert.Equal("c", spinner.selectedValue);
			Assert.Equal("A|B|C|A|B", Labels());
			Assert.True(Math.Abs(spinner.optionContainer.localPosition.y) > 10f);

			EngineHost.RunSeconds(1f);
			Assert.Equal("c", spinner.selectedValue);
			Assert.InRange(spinner.optionContainer.localPosition.y, -1.01f, 1.01f);

			spinner.NextOption();
			spinner.NextOption();
			Assert.Equal("b", spinner.selectedValue);

			spinner.interactable = false;
			spinner.NextOption();
			spinner.PreviousOption();
			Assert.Equal("b", spinner.selectedValue);
		}

		[Fact]
		public void SelectsByValueOrIndexAndRejectsUnknownOnes() {
			spinner.selectedValue = "c";
			Assert.Equal(2, spinner.selectedIndex);
			Assert.Equal("A|B|C|A|B", Labels());
			spinner.selectedIndex = 1;
			Assert.Equal("b", spinner.selectedValue);

			Assert.Throws<ArgumentException>(() => spinner.selectedValue = "d");
			Assert.Throws<ArgumentException>(() => spinner.selectedIndex = 3);
			Assert.Throws<ArgumentException>(() => spinner.selectedIndex = -1);
		}

		[Fact]
		public void OptionEditsShowOnRefreshWhichSelectsTheFirst() {
			spinner.optionDefs.Add(new OptionSpinner.OptionDef { label = "D", value = "d" });
			spinner.PreviousOption();
			Assert.Equal("c", spinner.selectedValue);

			spinner.RefreshOptions();
			Assert.Equal("a", spinner.selectedValue);
			spinner.PreviousOption();
			Assert.Equal("d", spinner.selectedValue);

			spinner.optionDefs.Clear();
			spinner.RefreshOptions();
			Assert.Equal(string.Empty, spinner.selectedValue);
			Assert.Equal(string.Join("|", Enumerable.Repeat("No options", 5)), Labels());
		}

		private string Labels() {
			return string.Join("|", spinner.optionContainer.GetComponentsInChildren<Text>().Select(t => t.text));
		}

		private static RectTransform Rect(string name, Transform parent, float height) {
			var rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
			rect.parent = parent;
			rect.sizeDelta = new Vector2(200f, height);
			return rect;
		}
	}
}
