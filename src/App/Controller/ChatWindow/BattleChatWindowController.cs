/*
 * Drives the in-battle chat panel: it opens and closes the input area, sends typed or fixed
 * phrases, and sends automatic phrases after a delay. Open and Close flip IsOpened, tell the quest
 * process that chat input started or stopped, and play the matching animator state. Any message
 * reaching SendChatMessage(string) first goes to the chat command parser. It is then forwarded to
 * the parent controller only while the panel is enabled. Automatic phrases are looked up by
 * AutoTalkType and pass through a coroutine that waits before sending them with the auto-talk
 * flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Sy.Util;
using App.Util;
using App.Model;
using App.View.Common;
using App.Controller.Quest;


namespace App.Controller.ChatWindow
{
  public class BattleChatWindowController : DialogController
  {
    [SerializeField]
    private GameObject dialog = null;

    [SerializeField]
    private GameObject button = null;

    [SerializeField]
    private UIInput inputText = null;

    [SerializeField]
    private ScrollView scrollView = null;

    /// <summary>
    /// Set through SetEnabled; when false, Open, Close and forwarding to the parent all do nothing.
    /// </summary>
    private bool enabled = true;

    public bool IsOpened { get; protected set; }

    public override IEnumerator OnLoad(ControllerRequest request)
    {
      var fixedPhrases = new List<App.Model.Chat.FixedPhrase>();
      // The placeholder text is the localized format string filled with 20.
      inputText.defaultText = string.Format(Localization.Get("OptionProfileNameMaxText"), 20);
      if (Global.PhraseService.phrases != null) {
        // Every phrase is wrapped as a fixed phrase so the scroll view can list them.
        foreach (var phrase in Global.PhraseService.phrases) {
          fixedPhrases.Add(new App.Model.Chat.FixedPhrase(phrase.content));
        }
      }
      scrollView.UpdateView(fixedPhrases);
      yield return dispatcher.NotifyAsync().AsCoroutine(this);
    }

    public void SetEnabled(bool enabled)
    {
      this.enabled = enabled;
    }

    public void Open()
    {
      // Opening is blocked during the battle tutorial and while the full chat dialog is the
      // current dialog.
      if (TutorialManager.Instance.BattleTutorialEnabled) return;
      if (Global.SceneManager.CurrentDialog is Chat.ChatDialogController) return;
      
      if (enabled && !IsOpened) {
        IsOpened = true;

        QuestProcessWrap.SendChatInputStart(true);

        gameObject.GetComponent<Animator>().Play("Open");
      }
    }

    public void Close()
    {
      // Close also requires enabled, so a panel left open before SetEnabled(false) stays open
      // until it is re-enabled.
      if (enabled && IsOpened) {
        IsOpened = false;

        QuestProcessWrap.SendChatInputStart(false);

        gameObject.GetComponent<Animator>().Play("Close");
      }
    }

    public void ClickChatOpenButton()
    {
      Sy.Util.SyAudio.PlaySE("sys_balloon");

      if (IsOpened) {
        Close();
      } else {
        Open();
      }
    }
    
    /// <summary>
    /// A negative seconds value, including the default of -1, is replaced by a random delay between
    /// 0 and 1.5 seconds.
    /// </summary>
    public void SendChatMessage(AutoTalkType type, float seconds = -1f)
    {
      if(Global.PhraseService.autoTalks == null) return;
			var autoTalk = System.Array.Find(Global.PhraseService.autoTalks,a=>a.type == type);
			if (autoTalk == null) return;
      string message = autoTalk.content;
      if (string.IsNullOrEmpty(message)) return;
      if (seconds < 0f) {
        seconds = UnityEngine.Random.Range(0f, 1.5f);
      }

      this.BeginCoroutine(RandomChatMessage(message, seconds));
    }

    private IEnumerator RandomChatMessage(string message, float seconds)
    {
      yield return new WaitForSeconds(seconds);
      // Sent with isAutoTalk true, so the parent can tell automatic phrases from typed ones.
      SendChatMessage(message, true);
    }

    public void SendChatMessage(string message, bool isAutoTalk = false)
    {
      var user = BattleClient.Logic.Room.Instance.PlayerUserStatus;
      if (user != null) {
          // Every message is parsed as a possible chat command, even while the panel is disabled;
          // the admin level comes from the player's is_gm flag.
          Global.chatCommandManager.ParseAndExecute(user.status.is_gm ? BattleServer.Shared.Logic.ChatCommandManager.AdminLevel.Admin : BattleServer.Shared.Logic.ChatCommandManager.AdminLevel.User, message);
      }

      if (enabled) {
        var controller = GetParentController();
        if (controller != null) {
          // Reaches the parent through Unity's SendMessage, which calls its OnSendChatMessage
          // method by name.
          controller.SendMessage("OnSendChatMessage", new App.Model.Chat.Message(message, isAutoTalk));
        }
      }
    }
    
    /// <summary>
    /// Returns an empty string when no auto-talk list exists, no entry matches the type, or the
    /// entry's content is empty.
    /// </summary>
    public string GetAutoTalkMessage (AutoTalkType type)
    {
	    string message = string.Empty;
	    if(Global.PhraseService.autoTalks != null) {
		    var autoTalk = System.Array.Find(Global.PhraseService.autoTalks,a=>a.type == type);
		    if (autoTalk != null && !string.IsNullOrEmpty(autoTalk.content)) {
			    message = autoTalk.content;
		    }
	    }
	    return message;
    }

    public void ClickSendChatMessageButton()
    {
      if (string.IsNullOrEmpty(inputText.value)) return;
      // Matching the placeholder text means the user typed nothing real.
      if (inputText.label.text == inputText.defaultText) return;

      // Line breaks become spaces before trimming; for example, "hi\r\nthere " becomes "hi  there"
      // with two spaces.
      var message = inputText.label.text.Replace('\r', ' ').Replace('\n', ' ').Trim();
      SendChatMessage(message);

      inputText.SetText(string.Empty);
      inputText.value = string.Empty;

      // Clears the input and closes the panel after each send.
      Close();
    }
  }
}
