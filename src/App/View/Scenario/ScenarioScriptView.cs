/*
 * Plays a story scenario on top of the current scene. ExecuteScript activates the view and starts
 * _LoadScript. That fades out, sets up a player avatar and records its original placement, hides
 * the current scene, loads the script text and hooks ScenarioScript's callbacks to the window,
 * log, shake and placement handlers here. Update then trims old windows, drives auto-play and
 * advances the script each frame. When the script's Update returns false or skip is pressed,
 * EndScript puts the avatar back, disposes the script, shows the scene again and runs the end
 * callback after unloading assets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Model.Master;
using App.Service;
using App.Util;
using App.Util.Scenario;
using App.View.Actor;
using App.View.Common;
using App.View.Common.Animation;
using BattleServer.Shared.Logic;
using BattleServer.Shared.Util;
using BattleServer.Shared.UnityWrap;
using Sy.Util;
using UnityEngine;

namespace App.View.Scenario
{
  [RequireComponent (typeof(BoxCollider))]
  public class ScenarioScriptView : MonoBehaviour
  {
    void Start()
    {
      autoPlayMode = false;
      isUseAutoPlay = false;
    }

    /// <summary>
    /// Update drops the oldest window only once more than 3 are queued.
    /// </summary>
    const int LogMax = 3;

    [SerializeField]
    ScenarioMessageWindowView[] originalMessageWindows;

    [SerializeField]
    GameObject windowRoot;

    [SerializeField]
    GameObject cameraObj;

    [SerializeField]
    GameObject skipButton;

    [SerializeField]
    GameObject npcAvatar;

    /// <summary>
    /// Oldest window at the head; CreateNewWindow enqueues, while Update, LogClear and WindowClear
    /// remove and destroy.
    /// </summary>
    Queue<ScenarioMessageWindowView> windowList = new Queue<ScenarioMessageWindowView>();

    const string PlayerAvatarKey = "user";

    ScenarioScript scenarioScript;

    System.Func<IEnumerator> endCallback;

    ScenarioMessageWindowView currentWindow;

    Transform baseAvatarParent;
    Vector3 baseAvatarPosition;
    Vector3 baseAvatarAngle;
    Vector3 baseAvatarScale;

    /// <summary>
    /// Seconds between automatic taps while auto-play is on.
    /// </summary>
    [SerializeField]
    float timeOut = 0.5f;

    bool autoPlayMode;
    bool isUseAutoPlay;
    float timeElapsed;

    /// <summary>
    /// 参照されているNPCプレハブを返却
    /// </summary>
    /// <returns>NCPプレハブ</returns>
    public GameObject GetNpcPrefab()
    {
      return npcAvatar;
    }

    public bool IsRunning
    {
      get;
      protected set;
    }

    /// <summary>
    /// Decides whether auto-play is used: false when the client config is missing or its scenario
    /// speed is float.MaxValue, true otherwise.
    /// </summary>
    bool IsTrueSmokeMode()
    {
      var config = SingleMasterCacher<ConfigCacher, ClientConfig>.Instance();
      if (config == null)
      {
        return false;
      }

      //スモーク検査モードのタップ時間はfloat.MaxValueなので、逆の条件を設定
      if (Mathf.Approximately(config.Config.autoPlaySpeed.senario, float.MaxValue))
      {
        return false;
      }

      return true;
    }

    void Update()
    {
      if (scenarioScript == null)
      {
        return;
      }

      // At most one window is removed per frame, and only after the oldest one's current animator
      // state on layer 0 has played through (normalizedTime ≥ 1). Example: with 5 windows it takes
      // at least two frames to get back to 3.
      if (windowList.Count > LogMax)
      {
        var animator = windowList.Peek().GetComponent<Animator>();
        var info = animator.GetCurrentAnimatorStateInfo(0);
        if (info.normalizedTime >= 1.0f)
        {
          var window = windowList.Dequeue();
          Destroy(window.gameObject);
        }
      }

      // The first frame with isUseAutoPlay only turns the mode on. Later frames add deltaTime and
      // tap once it reaches timeOut (0.5 s by default), resetting to 0 and dropping any remainder.
      if (autoPlayMode)
      {
        timeElapsed += Time.deltaTime;
        if (timeElapsed >= timeOut)
        {
          evTouch();
          timeElapsed = 0.0f;
        }
      }
      else if (isUseAutoPlay)
      {
        autoPlayMode = true;
      }

      // The script is advanced after trimming and any auto tap; a false result means the scenario
      // is over.
      if (!scenarioScript.Update(Time.deltaTime))
      {
        EndScript();
      }
    }

    /// <summary>
    /// Reached from Update or the skip button. It stops coroutines started on this component, stops
    /// voices and puts the player avatar back before the script is disposed, and only then shows
    /// the scene again.
    /// </summary>
    void EndScript()
    {
      StopAllCoroutines();
      SyAudio.StopCV();
      AudioUtil.AllNpcVoiceDestroy();

      SySingleton<SyResourcesSlot>.Instance.Voice.Destroy("audio/voice/enviroment");

      // A user with a soul gets an avatar rebuilt under the saved parent. Otherwise the scenario's
      // avatar is reset to weapon shown, normal emotion and idle, then moved back to its saved
      // transform and the parent's layer.
      if (Global.UserService.OwnUser.status.soul_id > 0)
      {
        SySingleton<AvatarCache>.Instance.CreateAndPut(Global.UserService.OwnUser.status, baseAvatarParent, new DateTime(0));
      }
      else if (scenarioScript != null)
      {
        var playerAvatar = scenarioScript.GetObject(PlayerAvatarKey);
        var avatarAbstract = playerAvatar.GetComponentInChildren<AvatarAbstract>(true);
        if (avatarAbstract != null)
        {
          avatarAbstract.ShowWeapon = true;
          CoroutineWrapper.BeginCoroutine(avatarAbstract.SetEmotion(Model.Master.AvatarParts.Emotion.normal));
          var actorCommon = playerAvatar.GetComponentInChildren<ActorCommon>(true);
          actorCommon.ChangeAction((int)ActorCommon.ActionType.Idle);
        }
        else
        {
          DebugWrap.LogError("プレイヤーアバターの「AvatarAbstract」を取得できませんでした。");
        }
        scenarioScript.RemoveObject(PlayerAvatarKey);
        playerAvatar.transform.parent = baseAvatarParent;
        playerAvatar.transform.localPosition = baseAvatarPosition;
        playerAvatar.transform.localEulerAngles = baseAvatarAngle;
        playerAvatar.transform.localScale = baseAvatarScale;
        UnityUtil.ChangeLayersRecursively(playerAvatar.transform, baseAvatarParent.gameObject.layer);
      }

      if (scenarioScript != null)
      {
        scenarioScript.Dispose();
      }
      // Update and evTouch both return early on null, so nothing advances after this point.
      scenarioScript = null;

      WindowClear();

      gameObject.SetActive(false);
      IsRunning = false;

      Global.SceneManager.CurrentScene.gameObject.SetActive(true);
      CameraMask.FadeIn(0.1f);

      // CoroutineWrapper is needed here because this GameObject was just deactivated, and Unity
      // cannot start coroutines on an inactive object.
      CoroutineWrapper.BeginCoroutine(EndScriptCoroutine());
    }

    /// <summary>
    /// Assets are unloaded and memory collected before the callback runs; the callback is cleared
    /// so it runs only once.
    /// </summary>
    IEnumerator EndScriptCoroutine()
    {
      yield return Resources.UnloadUnusedAssets();
      GC.Collect();

      if (endCallback != null)
      {
        CoroutineWrapper.BeginCoroutine(endCallback());
        endCallback = null;
      }
    }

    /// <summary>
    /// The collider is disabled so taps are ignored until the script has loaded; the load callback
    /// turns it back on.
    /// </summary>
    public void ExecuteScript(string textFileName, System.Func<IEnumerator> callback, bool sceneAnimation = false)
    {
      IsRunning = true;
      gameObject.SetActive(true);
      gameObject.GetComponent<Collider>().enabled = false;
      endCallback = callback;

      CoroutineWrapper.BeginCoroutine(_LoadScript(textFileName), this);
    }

    IEnumerator _LoadScript(string textFileName)
    {
      // Blocks input with the transition indicator and waits the full 1 s fade-out before changing
      // the avatar or scene.
      Indicator.Show(Indicator.Type.Transition, string.Empty, true);
      CameraMask.FadeOut(1.0f);
      yield return new WaitForSeconds(1.0f);

      // Both branches create a new not-soul avatar and place it under this view. The saved parent,
      // position, angle and scale come from the new avatar after loading when no cached one
      // exists, and from the cached one before replacement otherwise.
      GameObject playerAvatar = SySingleton<AvatarCache>.Instance.GetAvatar(Global.UserService.OwnUser.uid);
      if (playerAvatar == null)
      {
        playerAvatar = SySingleton<AvatarCache>.Instance.CreateNotSoul(Global.UserService.OwnUser.status, new DateTime(0));
        SySingleton<AvatarCache>.Instance.PutAvatarToScene(Global.UserService.OwnUser.status.uid, this.transform);
        yield return CoroutineWrapper.BeginCoroutine(SyResources.WaitForLoadEnd(), this);

        baseAvatarParent = playerAvatar.transform.parent;
        baseAvatarPosition = playerAvatar.transform.localPosition;
        baseAvatarAngle = playerAvatar.transform.localEulerAngles;
        baseAvatarScale = playerAvatar.transform.localScale;
      }
      else
      {
        baseAvatarParent = playerAvatar.transform.parent;
        baseAvatarPosition = playerAvatar.transform.localPosition;
        baseAvatarAngle = playerAvatar.transform.localEulerAngles;
        baseAvatarScale = playerAvatar.transform.localScale;
        playerAvatar = SySingleton<AvatarCache>.Instance.CreateNotSoul(Global.UserService.OwnUser.status, new DateTime(0));
        SySingleton<AvatarCache>.Instance.PutAvatarToScene(Global.UserService.OwnUser.status.uid, this.transform);
        yield return CoroutineWrapper.BeginCoroutine(SyResources.WaitForLoadEnd(), this);
      }

      // The scene is hidden only after the avatar has finished loading, so it stays visible during
      // the fade.
      Global.SceneManager.CurrentScene.gameObject.SetActive(false);

      yield return SyResources.Load("scenario/data", false, handle =>
      {
        textFileName = BattleServer.Shared.Util.Util.PathCombine("story", textFileName);
        Vector3 cpos = gameObject.transform.position;
        // Moves this view to the touch collider's depth while keeping its x and y.
        cpos.z = CameraMask.touchCollider.gameObject.transform.position.z;
        gameObject.transform.position = cpos;
        var textFile = handle.GetObject<TextAsset>(textFileName);
        // On a missing file the script stays null, so Update does nothing and the collider stays
        // off, but the skip button below is still shown and can call EndScript.
        if (textFile == null)
        {
          DebugWrap.LogError("LoadScript Error: [" + textFileName + "] is not found.");
          return;
        }

        scenarioScript = new ScenarioScript(this);
        scenarioScript.OnUpdateText = text => OnUpdateText(text);
        // Unlike OnUpdateText, these two handlers do not create a window, so they rely on
        // currentWindow already existing.
        scenarioScript.OnUpdateTeller = text => currentWindow.nameText.text = "[2d1e0a]" + text;
        scenarioScript.OnKeyWait = enabled => currentWindow.keyWaitCursor.SetActive(enabled);
        scenarioScript.OnWindowVisible = visible => WindowVisible(visible);
        scenarioScript.OnLogClear = LogClear;
        scenarioScript.OnCreateObject = OnCreateObject;
        scenarioScript.OnNextPage = CreateNewWindow;
        scenarioScript.OnScreenShake = ScreenShake;

        scenarioScript.SetScript(textFile.text);
        scenarioScript.AddCharacter(PlayerAvatarKey, Global.UserService.OwnUser.nickname, playerAvatar);
        // Sets the avatar's fixed scenario pose after it has been registered with the script.
        playerAvatar.transform.localPosition = new Vector3(1300f, -605f, 500f);
        playerAvatar.transform.localScale = new Vector3(100f, 100f, 100f);
        playerAvatar.transform.localEulerAngles = new Vector3(0f, 205f, 0f);

        isUseAutoPlay = IsTrueSmokeMode();

        gameObject.GetComponent<Collider>().enabled = true;
        CameraMask.touchForceEnabled();
      });

      Indicator.Hide(Indicator.Type.Transition, true);

      //一時的にSKIPボタン実装
      var trigger = skipButton.GetOrAddConponent<UIEventTrigger>();
      // EventDelegate.Set replaces earlier handlers, so running several scenarios does not stack
      // skip handlers.
      EventDelegate.Set(trigger.onPress, () =>
        {
          EndScript();
        });

      skipButton.SetActive(true);
    }

    /// <summary>
    /// Forwards a tap, real or automatic, to the script as a key press; it is ignored while no
    /// script is loaded.
    /// </summary>
    public void evTouch()
    {
      if (scenarioScript == null)
      {
        return;
      }
      scenarioScript.OnKeyPress();
    }

    /// <summary>
    /// Older windows play a page animation numbered from the newest: with 3 windows the oldest
    /// plays NextPage2, then NextPage1, and the newest NextPage0. The new window is cloned from the
    /// template with the matching name, or the first template if none matches. The balloon sound
    /// plays only when windows already existed.
    /// </summary>
    void CreateNewWindow(string windowName)
    {
      int windowCount = windowList.Count;

      var array = windowList.ToArray();
      for (int i = 0; i < array.Length; i++)
      {
        var animator = array[i].GetComponent<Animator>();
        animator.Play(string.Format("NextPage{0}", array.Length - (i + 1)));
      }

      var originalWindow = Array.Find(originalMessageWindows, a => a.name == windowName);
      if (originalWindow == null)
      {
        originalWindow = originalMessageWindows[0];
      }

      GameObject obj = Instantiate(originalWindow.gameObject) as GameObject;
      ScenarioMessageWindowView newWindow = obj.GetComponent<ScenarioMessageWindowView>();

      OnCreateObject(newWindow.gameObject);
      windowList.Enqueue(newWindow);
      currentWindow = newWindow;
      currentWindow.gameObject.SetActive(true);

      if (windowCount != 0)
      {
        scenarioScript.PlayDelaySE(0f, "sys_balloon");
      }
    }

    /// <summary>
    /// The first text creates a window from the first template on demand.
    /// </summary>
    void OnUpdateText(string text)
    {
      if (currentWindow == null)
      {
        CreateNewWindow(originalMessageWindows[0].name);
      }
      currentWindow.messageText.text = "[2d1e0a]" + text;
    }

    /// <summary>
    /// Places a window or script-created object under windowRoot with an identity local transform
    /// and this view's layer, so it renders with the scenario.
    /// </summary>
    void OnCreateObject(GameObject go)
    {
      go.transform.parent = windowRoot.transform;
      go.transform.localPosition = Vector3.zero;
      go.transform.localRotation = Quaternion.identity;
      go.transform.localScale = Vector3.one;
      UnityUtil.ChangeLayersRecursively(go.transform, gameObject.layer);
    }

    void WindowVisible(bool visible)
    {
      foreach (ScenarioMessageWindowView window in windowList)
      {
        window.gameObject.SetActive(visible);
      }
    }

    /// <summary>
    /// Used when the scenario ends; destroys every queued window and empties the queue.
    /// </summary>
    void WindowClear()
    {
      foreach (ScenarioMessageWindowView window in windowList)
      {
        Destroy(window.gameObject);
      }
      windowList.Clear();
    }

    /// <summary>
    /// Called by the script's log-clear command; dequeues and destroys windows one by one until the
    /// queue is empty.
    /// </summary>
    void LogClear()
    {
      for (; windowList.Count >= 1; )
      {
        var window = windowList.Dequeue();
        Destroy(window.gameObject);
      }
    }

    Coroutine shakeCoroutine;

    /// <summary>
    /// Any running shake is stopped first; a shake or time of zero or less just resets the camera.
    /// </summary>
    void ScreenShake(float shake, float time)
    {
      if (shakeCoroutine != null)
      {
        StopCoroutine(shakeCoroutine);
        shakeCoroutine = null;
      }

      if (shake <= 0 || time <= 0)
      {
        cameraObj.transform.localPosition = Vector3.zero;
        return;
      }
      shakeCoroutine = StartCoroutine(ShakeProcess(shake, time));
    }

    IEnumerator ShakeProcess(float shake, float time)
    {
      while (time > 0)
      {
        // Each frame picks random x and y offsets in [0, shake], so the camera only moves in the
        // positive direction; z is taken from this view's local z.
        cameraObj.transform.localPosition = new Vector3(UnityEngine.Random.value * shake, UnityEngine.Random.value * shake, gameObject.transform.localPosition.z);
        time -= Time.deltaTime;
        yield return 0;
      }

      cameraObj.transform.localPosition = Vector3.zero;
      shakeCoroutine = null;
    }
  }

}
