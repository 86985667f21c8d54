/*
 * Presents a generic yes/no confirmation whose texts are localization keys and whose buttons run
 * optional coroutine callbacks. Awake records the designed font sizes, and OnLoad applies them
 * again on every load. OnLoad also fills the texts, picks button sprites for caution mode and
 * shifts two anchor nodes by OffsetY. Ok and Cancel share the close button's enabled flag as a
 * lock. Execute optionally closes through the confirm dialog manager, runs the callback, restores
 * the anchors and unlocks. Under a smoke-test preference, Update presses Ok automatically after a
 * configured delay.
 */
using System;
using System.Linq;
using System.Collections;

using UnityEngine;
using Sy.Util;
using BattleServer.Shared.Logic;

namespace App.Controller
{
  using View;
  using Util;
  using View.Common;
  
  public class ConfirmDialogController : DialogController
  {

    public TextView    titleText;
    public TextView    confirmText;
    public TextView    yesButtonText;
    public TextView    noButtonText;



    private Func<IEnumerator> onOk;
    private Func<IEnumerator> onCancel;
    private bool            closeDialog = true;

    //位置をオフセットしたとき元の位置に戻すための値
    private float _initializeTopPosition;
    private float _initializeCenterPosition;
    private TextViewSetting.FontSize _yesButtonTextSize;
    private TextViewSetting.FontSize _noButtonTextSize;
    private TextViewSetting.FontSize _confirmTextSize;
		

    /// <summary>
    /// The sizes are captured before base initialisation so OnLoad can undo any SetConfirmTextSize
    /// change left from a previous show.
    /// </summary>
    public override void Awake()
    {
      if (yesButtonText != null) {
        _yesButtonTextSize = yesButtonText.fontSizeType;
      }
      if (noButtonText != null) {
        _noButtonTextSize = noButtonText.fontSizeType;
      }
      if (confirmText != null) {
        _confirmTextSize = confirmText.fontSizeType;
      }

      base.Awake();
    }
    


    /// <summary>
    /// Moves the named descendant by offsetY and returns its original y. If no active descendant
    /// has that name, it returns 0 and moves nothing.
    /// </summary>
    private float CalcOffsetPosotion(Transform transroot, string nodename, float offsetY)
    {

      Transform targettrans = transroot.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == nodename);
      if (targettrans != null)
      {
        float initialPosition = targettrans.localPosition.y;
        // The two-argument Vector3 constructor sets z to 0.
        targettrans.localPosition = new Vector3(targettrans.localPosition.x, initialPosition + offsetY);
        return initialPosition;
      }
      return 0f;
    }

    private void UndoOffsetPosition(Transform transroot, string nodename, float initialPosition)
    {
      Transform targettrans = null;
      // Inactive children are searched as well.
      targettrans = transroot.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == nodename);
      if (targettrans != null)
      {
        targettrans.localPosition = new Vector3(targettrans.localPosition.x, initialPosition);
      }
    }

    private void UndoPosition()
    {
      UndoOffsetPosition(this.transform, "AnchorTop", _initializeTopPosition);
      UndoOffsetPosition(this.transform, "AnchorCenter", _initializeCenterPosition);
    }


    public override IEnumerator OnLoad(ControllerRequest request)
    {
      // Each value is a localization key; a missing or empty key blanks the text.
      SetTexeViewText(titleText, request.Get<string>("TitleText"));
      SetTexeViewText(confirmText, request.Get<string>("ConfirmText"));
      SetTexeViewText(yesButtonText, request.Get<string>("YesButtonText"));
      SetTexeViewText(noButtonText, request.Get<string>("NoButtonText"));
      //文字サイズを設定
      if (yesButtonText != null) { yesButtonText.SetFont(yesButtonText.fontName, _yesButtonTextSize); }
      if (noButtonText != null) { noButtonText.SetFont(noButtonText.fontName, _noButtonTextSize); }
      if (confirmText != null) { confirmText.SetFont(confirmText.fontName, _confirmTextSize); }

      //文字数や文字サイズによって位置が変わるのを調整する
      int offsetY = request.Get<int>("OffsetY");

      bool isCaution = request.Get<bool>("caution");
      // Caution mode and normal mode give each button a different sprite on its "BaseEnabled"
      // child.
      if (isCaution == true) {
        yesButtonText.transform.parent.Find("BaseEnabled").GetComponent<UISprite>().spriteName = "btn_011";
        if (noButtonText != null) { noButtonText.transform.parent.Find("BaseEnabled").GetComponent<UISprite>().spriteName = "btn_010"; }
      }else {
        yesButtonText.transform.parent.Find("BaseEnabled").GetComponent<UISprite>().spriteName = "btn_010";
        if (noButtonText != null) noButtonText.transform.parent.Find("BaseEnabled").GetComponent<UISprite>().spriteName = "btn_009";
      }

      // For example, with OffsetY 30, an AnchorTop at y 100 moves to 130, and 100 is stored for
      // UndoPosition.
      _initializeTopPosition = CalcOffsetPosotion(this.transform, "AnchorTop", offsetY);
      _initializeCenterPosition = CalcOffsetPosotion(this.transform, "AnchorCenter", offsetY);

      onOk = request.Get<Func<IEnumerator>>("onOk");
      onCancel = request.Get<Func<IEnumerator>>("onCancel");
      // Defaults to true on every load, so a false from an earlier request does not persist.
      closeDialog = true;
      if (request.Has("CloseDialog")) {
        closeDialog = request.Get<bool>("CloseDialog");
      }
      timeToNext = 0f;

      if (closeDialogButton == null) {
        // Adds a close button component when none exists, because Ok, Cancel and Execute read its
        // buttonEnabled flag.
        closeDialogButton = gameObject.AddComponent<View.Common.Button.CloseDialogButton>();
      }

      
      // Yields once so that OnLoad remains a coroutine.
      yield return 0;
    }

   

    public void SetConfirmTextSize(TextViewSetting.FontSize size)
    {
        confirmText.SetFont(confirmText.fontName, size);
    }

    protected void SetTexeViewText(TextView textView, string localizationKey)
    {
      if (textView == null) return;
      if (string.IsNullOrEmpty(localizationKey)) {
        textView.text = string.Empty;
        return;
      }
      textView.text = Localization.Get(localizationKey);
    }

    public void Ok()
    {
      // Blocks a second press until Execute re-enables the button.
      if (!closeDialogButton.buttonEnabled) return;
      closeDialogButton.buttonEnabled = false;

      Execute(onOk).BeginCoroutine();
    }

    public void Cancel()
    {
      if (!closeDialogButton.buttonEnabled) return;
      closeDialogButton.buttonEnabled = false;

      Execute(onCancel).BeginCoroutine();
    }

    private IEnumerator Execute(Func<IEnumerator> func)
    {
        if (closeDialog)
        {
            // The dialog is closed before the callback runs, so callbacks that open new dialogs do
            // so afterwards.
            yield return SySingleton<ConfirmDialogManager>.Instance.CloseDialog().AsCoroutine();
        }

        if (func != null)
        {
            yield return func().AsCoroutine();
        }

        // Unity's overloaded equality is true for destroyed objects, so a dialog destroyed during
        // the callback skips the reset.
        if (this == null || gameObject == null)
        {
            yield break;
        }
        UndoPosition();
        if (closeDialogButton != null)
        {
            closeDialogButton.buttonEnabled = true;
        }
    }

    private void Update()
    {
      if (Global.SceneManager.dialogLoading) return;

      // Auto-confirm runs only when the "IsSmokeTest" preference is set and the client config has
      // loaded.
      if (!Sy.SyPlayerPrefs.GetBool("IsSmokeTest", false)) return;
      if (SingleMasterCacher<ConfigCacher, Model.Master.ClientConfig>.Instance().Config == null)
        return;

      timeToNext += Time.deltaTime;
      
      if ( timeToNext > SingleMasterCacher<ConfigCacher,Model.Master.ClientConfig>.Instance().Config.autoPlaySpeed.result) {
        SendMessage("Ok");
        // Restarting at -10 delays the next press: with a configured speed of 2, it fires again
        // after more than 12 seconds.
        timeToNext = -10;
      }
    }

    private float timeToNext = 0;
  }
}
