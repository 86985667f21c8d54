using System.Collections.Generic;
using App.Util;
using App.Util.Scenario;
using Xunit;

namespace Game.Tests.Scenario
{
	/// <summary>
	/// The rules of the markup engine (AdventureMarkupLanguageBase) that every story and tutorial
	/// script rests on, through the real script classes and their command lists.
	/// </summary>
	public class MarkupEngineTest
	{
		/// <summary>Updates a frame at a time until the script reports its end.</summary>
		static void PlayToEnd(AdventureMarkupLanguageBase script)
		{
			for (int frame = 0; script.Update(1f / 30f); frame++)
			{
				Assert.True(frame < 1000, "the script never ended");
			}
		}

		[Fact]
		public void TagsRunTheirCommandsWithTheirArgumentsAndShortCommandsShapeTheText()
		{
			var script = new ScenarioScript(null);
			var shakes = new List<(float, float)>();
			script.OnScreenShake = (shake, time) => shakes.Add((shake, time));
			var pages = new List<string>();
			script.OnNextPage = name => pages.Add(script.GetLog(1));

			// The tag name is matched in any case, arguments are split on any whitespace, and
			// line breaks and tabs after a command are layout, not text.
			script.SetScript("A<ScreenShake\t3  0.5>\n\tB</screenshake>//C/<D/rE/pF");
			PlayToEnd(script);

			Assert.Equal(new[] { (3f, 0.5f), (0f, 0f) }, shakes);
			Assert.Equal(new[] { "AB/C<D\nE" }, pages);
			Assert.Equal("F", script.CurrentText);
		}

		[Fact]
		public void TextWaitsOnTheClockOnASleepAndOnAKeyAndAKeyPressSkipsTheDelay()
		{
			var script = new TutorialScript(null);
			script.SetScript("AB<sleep 0.5>C/kD");

			Assert.True(script.Update(0.05f));
			Assert.Equal("A", script.CurrentText);
			// 0.12 s is two characters' time; the tag ends the frame's output.
			script.Update(0.12f);
			Assert.Equal("AB", script.CurrentText);
			Assert.True(script.Update(0.3f));
			Assert.Equal("AB", script.CurrentText);
			script.Update(0.3f);
			Assert.Equal("ABC", script.CurrentText);
			Assert.True(script.IsKeyWait);
			Assert.True(script.Update(10f));
			Assert.Equal("ABC", script.CurrentText);
			script.OnKeyPress();
			Assert.False(script.Update(0.05f));
			Assert.Equal("ABCD", script.CurrentText);

			// A press while text is still coming shows the rest up to the next wait at once.
			script.SetScript("XYZ/kW");
			script.OnKeyPress();
			script.Update(0f);
			Assert.Equal("XYZ", script.CurrentText);
			Assert.True(script.IsKeyWait);
		}

		[Fact]
		public void AnUnknownCommandIsDroppedAndTheTextGoesOn()
		{
			var script = new ScenarioScript(null);
			var tellers = new List<string>();
			script.OnUpdateTeller = tellers.Add;

			// teller is a tutorial command: a story script's list does not hold it.
			script.SetScript("A<nosuch 1 2>B</nosuch>/xC<>D<teller Guide>E");
			PlayToEnd(script);

			Assert.Equal("ABCDE", script.CurrentText);
			Assert.Empty(tellers);
		}
	}
}
