using System.Collections;
using App.Util;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Core
{
	[Collection("Engine")]
	public class CoroutineWrapperTest
	{
		class Owner : MonoBehaviour
		{
		}

		static IEnumerator Count(int[] steps)
		{
			while (true)
			{
				steps[0]++;
				yield return null;
			}
		}

		[Fact]
		public void CoroutineWithoutOwnerGoesOnAcrossASceneLoadOneWithOwnerEndsWithIt()
		{
			Engine.Reset();
			Engine.RegisterScene("CoreFirst", () => { });
			Engine.RegisterScene("CoreSecond", () => { });
			Engine.LoadSceneNow("CoreFirst");
			var owner = new GameObject("Owner").AddComponent<Owner>();
			var ownerless = new int[1];
			var owned = new int[1];
			CoroutineWrapper.BeginCoroutine(Count(ownerless));
			Count(owned).BeginCoroutine(owner);
			Engine.Frame(1f / 30f);

			UnityEngine.SceneManagement.SceneManager.LoadScene("CoreSecond");
			Engine.Frame(1f / 30f);
			int ownerlessAtLoad = ownerless[0], ownedAtLoad = owned[0];
			Engine.Frame(1f / 30f);
			Engine.Frame(1f / 30f);

			Assert.True(owner == null);
			Assert.Equal(ownerlessAtLoad + 2, ownerless[0]);
			Assert.Equal(ownedAtLoad, owned[0]);
		}
	}
}
