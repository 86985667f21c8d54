/*
 * Shows one carousel cell. UpdateWidget stores the Feature and starts loading its banner image
 * from a generated URL. loadOver turns true once SetWebTexture finishes, and MyRoomBanner polls it
 * before it starts scrolling. A press pauses the parent carousel and releasing resumes it.
 */
using UnityEngine;
using System.Collections;
using App.Model.Master;
using App.Util;

namespace App.View.Quest
{
	public class MyRoomBannerChild : ListViewBase
	{
		public bool loadOver {
			get {
				return _loadOver;
			}
		}

		public Feature feature {
			get {
				return _feature;
			}
		}

		[SerializeField]
		private UITexture image;

		private Feature _feature;
		private MyRoomBanner banner;
		private bool _loadOver = false;
		
		public override void UpdateWidget (App.Model.ModelBase model)
		{
			base.UpdateWidget (model);
			this._feature = model as Feature;
			CoroutineWrapper.BeginCoroutine (
				ShowBanner (),
				this
			);
		}

		private MyRoomBanner GetMyRoomBanner ()
		{
			if (banner == null) {
				// The parent carousel is looked up on the first press and cached after that.
				banner = NGUITools.FindInParents<MyRoomBanner> (gameObject);
			}
			return banner;
		}

		public void OnPress (bool isPressed)
		{
			GetMyRoomBanner ().isStop = isPressed;
		}
		
		private IEnumerator ShowBanner ()
		{
			string path = Sy.SyApi.GenerateImageUrl ("feature", feature.id.ToString (), feature.bannerImage);
			yield return image.SetWebTexture (path, image.width, image.height);
			// Set only after the texture request completes; nothing resets it to false for a later
			// feature.
			_loadOver = true;
		}
	}
}
