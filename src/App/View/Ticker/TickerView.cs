/*
 * Shows queued messages one at a time in an animated balloon with up to two buttons. AddMessage
 * validates a message and inserts it into listBalloonObject, whose first item is the one on
 * screen; Setup fills the label, background and buttons from that item and starts OpenAndClose,
 * which after the display time, the close animation and a blank gap removes it and calls Setup for
 * the next. The chain is started when a message lands in an empty queue, and again from OnEnable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BattleServer.Shared.UnityWrap;
using App.Util;

namespace App.View.Ticker
{
	public class TickerView : ViewBase {

		[SerializeField] private UILabel labelText;
		[SerializeField] private UISprite spriteBackground;

		// ボタン
		[SerializeField] private UIButtonAnimation button1; // 長
		private UILabel button1Label;
		[SerializeField] private UIButtonAnimation button2; // 短
		private UILabel button2Label;
		
		/// <summary>
		/// Assigns the option's action and args to the button, shows it and puts the option's text
		/// on the label.
		/// </summary>
		private static void ShowButton(UIButtonAnimation button, UILabel label, TickerButtonOption option)
		{
			if (button == null)
			{
				DebugWrap.LogError("button is null");
				return;
			}
			button.functionName = option.action;
			button.argument = option.args;
			NGUITools.SetActive(button.gameObject, true);
			label.text = option.text;
		}
		private static void HideButton(UIButtonAnimation button)
		{
			if (button == null)
			{
				DebugWrap.LogError("button is null");
				return;
			}
			NGUITools.SetActive(button.gameObject, false);
		}

		// 背景
		[SerializeField] private UISprite bg;

		private Animator animator;

		/// <summary>
		/// 表示までの間隔（秒）
		/// </summary>
		private const float durationBlank = 2.0f; // アニメーション分が一度に表示される

		/// <summary>
		/// One queued message: text, display time, background color, sound, up to two button
		/// options and a priority that Add uses to order the queue.
		/// </summary>
		private class TickerObject
		{
			public string text;
			public string type;
			public object arguments;
			public float duration;
			public TickerButtonOption buttonOption1;
			public TickerButtonOption buttonOption2;
			public int priority;
			public Color32 bgColor;
			public string soundName;

			public TickerObject(string text, float duration,
				Color32 bgColor,
				TickerButtonOption buttonOption1 = null,
				TickerButtonOption buttonOption2 = null,
				int priority = 0,
				string soundName = "sys_talk_balloon_b")
			{
				this.text = text;
				this.duration = duration;
				this.priority = priority;
				this.buttonOption1 = buttonOption1;
				this.buttonOption2 = buttonOption2;
				this.bgColor = bgColor;
				this.soundName = soundName;
			}

			public TickerObject(string text, float duration,
				TickerButtonOption buttonOption1 = null,
				TickerButtonOption buttonOption2 = null,
				int priority = 0,
				string soundName = "sys_talk_balloon_b")
			{
				this.text = text;
				this.duration = duration;
				this.priority = priority;
				this.buttonOption1 = buttonOption1;
				this.buttonOption2 = buttonOption2;
				// This constructor defaults the background to black at alpha 130 of 255.
				this.bgColor = new Color32(0,0, 0, 130);
				this.soundName = soundName;
			}
		}

		private List<TickerObject> listBalloonObject = new List<TickerObject>();

		/// <summary>
		/// Read only in Setup, so a change applies from the next message shown, not to the one on
		/// screen.
		/// </summary>
		public bool canShowButton { get; set; }

		#region init
		void Awake() {
			canShowButton = true;
			animator = GetComponentInChildren<Animator>();
			// The button labels are looked up once here; ShowButton writes into them.
			this.button1Label = this.button1.GetComponentInChildren<UILabel>();
			this.button2Label = this.button2.GetComponentInChildren<UILabel>();
		}

		void OnEnable() {
			// 非表示中に止まった表示を再開
			if (listBalloonObject.Count > 0)
			{
				Setup();
			}
		}
		#endregion
		/// <summary>
		/// 発言者、セリフ、背景色
		/// </summary>
		/// <param name="text">セリフ</param>
		/// <param name="bgColor">背景色</param>
		public void AddMessage(
			string text,
			Color32 bgColor,
			string soundName,
			TickerButtonOption button1Option = null,
			TickerButtonOption button2Option = null,
			float duration = durationBlank)
		{
			if (this.gameObject == null)
			{
				DebugWrap.LogError("TickerView is null");
				return;
			}
			// Messages sent while the ticker is inactive are logged and dropped, not queued.
			if (!gameObject.activeInHierarchy)
			{
				DebugWrap.LogError("TickerView is disable");
				return;
			}
			TickerObject obj = new TickerObject(text, duration, bgColor, button1Option, button2Option, 0, soundName);
			if(Validate(obj))
			{
				Add(obj);
				// A count of 1 means the queue was empty before, so nothing is running and the
				// display must be started here; otherwise the running OpenAndClose reaches this
				// message later.
				if (listBalloonObject.Count == 1)
				{
					Setup();
				}
			}
		}

		/// <summary>
		/// 発言者、セリフ
		/// </summary>
		/// <param name="text">セリフ</param>
		public void AddMessage(
			string text,
			TickerButtonOption button1Option = null,
			TickerButtonOption button2Option = null,
			float duration = durationBlank)
		{
			// Uses the same defaults as the second TickerObject constructor: semi-transparent
			// black and the standard balloon sound.
			this.AddMessage(text, new Color32(0, 0, 0, 130), "sys_talk_balloon_b", button1Option, button2Option, duration);
		}
		/// <summary>
		/// 重複？
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		private bool Validate(TickerObject obj)
		{
			// 番屋に限り重複！
			foreach (TickerObject bo in listBalloonObject)
			{
				// A message is rejected when any queued message, including the one on screen, has
				// a first button with the same args; messages without a first button are never
				// rejected, and two null args count as equal.
				if (bo.buttonOption1 != null && 
					obj.buttonOption1 != null &&
					bo.buttonOption1.args == obj.buttonOption1.args)
				{
					return false;
				}
			}

			return true;
		}

		private void Add(TickerObject obj)
		{
			int insertIndex = -1;

			if (listBalloonObject.Count > 0)
			{
				// The search starts at index 1 so the message on screen stays first; the new
				// message goes before the first queued one with a larger priority and after equal
				// ones. Both AddMessage overloads use priority 0, so messages are appended.
				insertIndex = listBalloonObject.FindIndex(1, (a) =>
				{
					return obj.priority < a.priority;
				});
			}

			if (insertIndex < 0)
			{
				listBalloonObject.Add(obj);
			}
			else
			{
				listBalloonObject.Insert(insertIndex, obj);
			}
		}

		private void Setup()
		{
			TickerObject obj = listBalloonObject[0];
			bg.color = obj.bgColor;
			labelText.text = obj.text;

			// Each button is shown only when the message has an option for it and canShowButton is
			// true; otherwise it is hidden so a button from the previous message does not linger.
			if (obj.buttonOption1 != null && canShowButton)
			{
				ShowButton(button1, this.button1Label, obj.buttonOption1);
			}
			else
			{
				HideButton(button1);
			}

			if (obj.buttonOption2 != null && canShowButton)
			{
				ShowButton(button2, this.button2Label, obj.buttonOption2);
			}
			else
			{
				HideButton(button2);
			}
			
			OpenAndClose(obj.duration, obj.soundName).BeginCoroutine(this);
		}

		private void Open(string soundName)
		{
			// Anima 登場
			animator.Play("Open");

			// The sound is skipped when soundName is empty or the player has set IsChatSoundCut.
			if (!string.IsNullOrEmpty(soundName) && !PreviewLabs.PlayerPrefs.GetBool("IsChatSoundCut"))
			{
				Sy.Util.SyAudio.PlaySystemSE(soundName);
			}
		}

		public void Close()
		{
			// Anima 退場
			animator.Play("Close");
		}

		private IEnumerator OpenAndClose(float duration, string soundName)
		{
			Open(soundName);

			// Timing example with the default 2-second duration: 2 s shown, then the close
			// animation's length, then a further 2 s blank before the next message appears.
			yield return new WaitForSeconds(duration);

			Close();

			// 退場アニメ終わったら消す
			yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);

			yield return new WaitForSeconds(durationBlank);

			// The head is removed only here, after it has left the screen, which keeps index 0
			// equal to the message on screen.
			listBalloonObject.RemoveAt(0);
			if (listBalloonObject.Count > 0)
			{
				Setup();
			}
		}
	}
}
