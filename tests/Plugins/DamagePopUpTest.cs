using UnityEngine;
using Xunit;

namespace Game.Tests.Plugins
{
	/// <summary>A damage or cure number pops up through HOTween tweens chained on OnComplete.</summary>
	[Collection("Engine")]
	public class DamagePopUpTest
	{
		[Fact]
		public void PopUpGrowsBackFadesOutAndRises()
		{
			Engine.Reset();
			var go = new GameObject("PopUp");
			go.SetActive(false);
			var sprite = go.AddComponent<UISprite>();
			sprite.width = 64;
			sprite.height = 32;
			var popUp = go.AddComponent<UIDamageCurePopUp>();
			popUp.duration = 1f;
			popUp.width = 40;
			popUp.height = 20;
			go.SetActive(true);

			Assert.Equal(0.8f, sprite.alpha);
			int widest = 0, tallest = 0;
			for (int i = 0; i < 40; i++)
			{
				Engine.Frame(1f / 30f);
				widest = Mathf.Max(widest, sprite.width);
				tallest = Mathf.Max(tallest, sprite.height);
			}
			Assert.Equal(96, widest);
			Assert.Equal(48, tallest);
			Assert.Equal(64, sprite.width);
			Assert.Equal(32, sprite.height);
			Assert.Equal(0f, sprite.alpha);
			Assert.Equal(new Vector3(0, 80, 0), go.transform.localPosition);
		}
	}
}
