using UnityEngine;
using Xunit;

namespace Game.Tests.Sweep
{
	[Collection("Engine")]
	public class WidgetSizeTest
	{
		[Fact]
		public void AnimatedWidthAndFillReachTheirValuesOnceTheDurationHasRun()
		{
			Engine.Reset();
			var sprite = new GameObject("Gauge").AddComponent<UISprite>();
			sprite.width = 200;
			sprite.fillAmount = 1f;

			sprite.SetWidth(100, 0.3f, true);
			sprite.SetFillAmount(0.25f, 0.3f, true);
			Assert.Equal(200, sprite.GetWidth());
			for (int i = 0; i < 15; i++)
			{
				Engine.Frame(1f / 30f);
			}

			Assert.Equal(100, sprite.GetWidth());
			Assert.Equal(0.25f, sprite.fillAmount, 3);
		}

		[Fact]
		public void WithoutAnimationTheSizeIsSetAtOnce()
		{
			Engine.Reset();
			var sprite = new GameObject("Icon").AddComponent<UISprite>();

			sprite.SetHeight(48, 0.3f, false);

			Assert.Equal(48, sprite.GetHeight());
		}
	}
}
