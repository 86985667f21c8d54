/*
 * Plays a tutorial script over the screen in a message or narration window. LoadScript enters the
 * camera mask's tutorial mode, loads the scenario/data resource, takes the text asset under the
 * tutorial folder, creates both windows with Init, builds a TutorialScript whose callbacks write
 * into whichever window is current, and activates the object. Update then advances the script
 * every frame; when it reports the end, the script is disposed and, once tutorial mode has ended,
 * the windows are destroyed, the object deactivated and the end callback called. evTouch forwards
 * touches to the script.
 */
using UnityEngine;
using System;
using Sy.Util;
using App;
using App.Util;
using App.Model;
using App.Model.Master;
using App.View;
using App.View.Common;
using App.View.Actor;
using App.Controller;
using App.Controller.Quest;


namespace App.View.Tutorial
{
	public class TutorialMessageWindow : MonoBehaviour
	{
		public const string MESSAGE = "message";
		public const string NARRATION = "narration";

		[SerializeField]
		TutorialMessageWindowView originalMessageWindow;
		[SerializeField]
		TutorialMessageWindowView originalNarrationWindow;

		App.Util.TutorialScript script;
		Action endCallback;
		TutorialMessageWindowView messageWindow;
		TutorialMessageWindowView narrationWindow;
		TutorialMessageWindowView currentWindow;

		/// <summary>
		/// タッチの有効化設定
		/// </summary>
		public bool TouchEnabled
		{
			set
			{
				// Setting this has an effect only once a script is loaded with its OnTouchEnabled
				// callback, which toggles this object's collider; before that it does nothing.
				if (script != null && script.OnTouchEnabled != null)
				{
					script.OnTouchEnabled(value);
				}
			}
		}

		#region MonoBehaviour methods

		void Update()
		{
			if (script == null)
				return;

			// A false return ends the tutorial; script is cleared at once so Update and evTouch
			// stop using it during teardown.
			if (!script.Update(Time.deltaTime))
			{
				script.Dispose();
				script = null;

				// The windows are destroyed and the callback run only inside EndTutorialMode's
				// completion callback, after their focus entries are removed.
				CameraMask.EndTutorialMode(() =>
					{
						CameraMask.RemoveFocusObject("msgwnd");
						CameraMask.RemoveFocusObject("narewnd");

						Destroy(messageWindow.gameObject);
						Destroy(narrationWindow.gameObject);

						messageWindow = null;
						narrationWindow = null;

						gameObject.SetActive(false);

						if (endCallback != null)
						{
							endCallback();
						}
					});
			}
		}

		#endregion

		#region public methods

		public void LoadScript(string textFileName, Action callback = null)
		{
			CameraMask.StartTutorialMode(() =>
			{
				// endCallback is set only after tutorial mode has started; a second LoadScript
				// replaces the previous callback.
				endCallback = callback;

				Sy.Util.SyResources.LoadRequest("scenario/data", (SyResources.Handle handle) =>
				{

					textFileName = BattleServer.Shared.Util.Util.PathCombine("tutorial", textFileName);

					Vector3 pos = gameObject.transform.position;
					// Only z changes: the window takes the depth of the camera mask's touch
					// collider and keeps its x and y.
					pos.z = CameraMask.touchCollider.gameObject.transform.position.z;
					gameObject.transform.position = pos;

					TextAsset asset = handle.GetObject<TextAsset>(textFileName);
					// With no asset found the method stops here: no windows are created, script
					// stays null and the object is not activated.
					if (asset == null)
					{

						BattleServer.Shared.UnityWrap.DebugWrap.LogError("LoadScript Error: [" + textFileName + "] is not found.");
						return;
					}

					// Init runs before the callbacks are wired because they write into
					// currentWindow, which Init sets.
					Init();

					script = new TutorialScript(this.gameObject);
					script.OnUpdateText = delegate(string text)
					{
						// The text gets a fixed NGUI color tag prepended; the name text below uses
						// the same one.
						currentWindow.messageText.text = "[2d1e0a]" + text;
					};
					script.OnUpdateTeller = delegate(string text)
					{
						currentWindow.nameText.text = "[2d1e0a]" + text;
					};
					script.OnKeyWait = delegate(bool enabled)
					{
						currentWindow.keyWaitCursor.SetActive(enabled);
					};
					script.OnWindowVisible = delegate(bool visible, string type)
					{
						WindowVisible(visible, type);
					};
					script.OnTouchEnabled = delegate(bool enabled)
					{
						gameObject.GetComponent<Collider>().enabled = enabled;
					};
					script.OnWindowFlip = delegate(bool enabled)
					{
						currentWindow.windowFrame.flip = enabled ? UIBasicSprite.Flip.Horizontally : UIBasicSprite.Flip.Nothing;
					};

					script.SetScript(asset.text);

					this.gameObject.SetActive(true);
				});
			});
		}

		public void evTouch()
		{
			if (script == null)
				return;

			script.OnKeyPress();
		}
		#endregion

		#region private methods
		private void Init()
		{
			messageWindow = UnityEngine.Object.Instantiate(originalMessageWindow) as TutorialMessageWindowView;
			messageWindow.messageText.text = string.Empty;
			messageWindow.nameText.text = string.Empty;
			messageWindow.transform.localPosition = Vector3.zero;
			CameraMask.AddFocusObject("msgwnd", messageWindow.gameObject, 1);

			narrationWindow = UnityEngine.Object.Instantiate(originalNarrationWindow) as TutorialMessageWindowView;
			narrationWindow.messageText.text = string.Empty;
			narrationWindow.nameText.text = string.Empty;
			narrationWindow.transform.localPosition = Vector3.zero;
			CameraMask.AddFocusObject("narewnd", narrationWindow.gameObject, 1);

			// Starts with both windows hidden and the message window current, so the callbacks
			// have a window before the script first picks one.
			WindowVisible(false, MESSAGE);
		}

		private void WindowVisible(bool visible, string type)
		{
			// Any type other than NARRATION selects the message window; the other window is always
			// hidden, and currentWindow switches even when visible is false.
			if (type == NARRATION)
			{
				messageWindow.gameObject.SetActive(false);
				narrationWindow.gameObject.SetActive(visible);
				currentWindow = narrationWindow;
			}
			else
			{
				messageWindow.gameObject.SetActive(visible);
				narrationWindow.gameObject.SetActive(false);
				currentWindow = messageWindow;
			}
		}
		#endregion
	}
}
