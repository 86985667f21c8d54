/*
 * Drives the UI's scene, panel, dialog and tab transitions. Dialogs are instantiated from prefabs
 * through GameObjectCacher and tracked in currentDialogs in the order they were loaded. Each newly
 * loaded dialog gets UIPanel depths above everything already shown, and a shared background panel
 * whose earlier depths are kept on a stack. LoadPanel(Panel) looks up a PanelSetting, loads its
 * atlas, unloads the current panel and open dialogs, switches the Unity scene if the scene name
 * differs, and then loads the panel that the scene cached through RegistPanel or PreparePanel.
 * Most steps run as coroutines through CoroutineWrapper, and flags such as loadingPanel,
 * loadingScene and tabLoading expose progress to callers that poll them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Controller;
using App.View;
using App.View.Actor;
using App.View.Animation;
using App.View.Common;
using BattleServer.Shared.UnityWrap;
using UnityEngine;
using Indicator = App.View.Common.Animation.Indicator;

namespace App.Util
{
    public class SceneManager
    {
        /// <summary>
        /// Created on first access of DialogBackground and shared by every dialog that uses a
        /// background.
        /// </summary>
        private GameObject dialogBackground;
        /// <summary>
        /// Set to true by CallLoadDialog once a load really begins, and cleared only after the
        /// dialog's Load and opening animation have finished.
        /// </summary>
        private bool _dialogLoading;
        /// <summary>
        /// Only read here, where it makes dialogLoading report true;
        /// GetDialogLoadingStatusNoDoubleRequest ignores it.
        /// </summary>
        public bool DoubleWindowRequest;
        public bool isScreenshot;
        protected SceneController currentScene;
        /// <summary>
        /// Cleared by LoadScene and set by RegistScene; LoadPanel(Panel) waits on it because the
        /// Unity scene load finishes a frame after LoadScene returns.
        /// </summary>
        private bool registScene;
        private List<PanelSetting> panelSettings;
        protected PanelController currentPanel;
        public bool tabLoading;
        /// <summary>
        /// Kept in load order, so the last active entry is the front dialog. Closing a dialog does
        /// not remove it from this list: the queries skip inactive entries, and TransitPanel
        /// replaces the whole list.
        /// </summary>
        private List<DialogController> currentDialogs = new List<DialogController>();
        /// <summary>
        /// Holds the depth the background had before each freshly opened dialog raised it;
        /// SwapDialogBackgroundDepth pops it back.
        /// </summary>
        private Stack<int> backgroundDepthStack = new Stack<int>();
        /// <summary>
        /// Maps each scene to its panels, keyed by object name without "(Clone)"; LoadPanel(Panel)
        /// looks panels up here by Panel enum name.
        /// </summary>
        protected Dictionary<SceneController, Dictionary<string, PanelController>> cachedPanels = new Dictionary<SceneController, Dictionary<string, PanelController>>();
        /// <summary>
        /// Holds one tab per parent controller; CloseTab leaves the key in place with a null value.
        /// </summary>
        private Dictionary<ControllerBase, TabController> currentTabs = new Dictionary<ControllerBase, TabController>();

        public SceneManager()
        {
            // LoadPanel(Panel) takes the first entry whose panel matches, so each Panel needs
            // exactly one entry here. For example, QuestTopPanel loads the "Main" scene and the
            // "Login" atlas, and an empty atlas name skips atlas loading.
            panelSettings = new List<PanelSetting>();
            panelSettings.Add(new PanelSetting(Panel.TopPanel, "Top", Indicator.Type.Transition, string.Empty));
            panelSettings.Add(new PanelSetting(Panel.QuestTopPanel, "Main", Indicator.Type.Transition, "Login"));
            panelSettings.Add(new PanelSetting(Panel.EventPanel, "Event", Indicator.Type.Transition, string.Empty));
            panelSettings.Add(new PanelSetting(Panel.GachaTopPanel, "Gacha", Indicator.Type.Transition, string.Empty));
            panelSettings.Add(new PanelSetting(Panel.QuestLobbyPanel, "QuestLobby", Indicator.Type.Transition, string.Empty));
            panelSettings.Add(new PanelSetting(Panel.QuestProcessPanel, "QuestProcess", Indicator.Type.TipsBattle, string.Empty));
            panelSettings.Add(new PanelSetting(Panel.CharaMakeTopPanel, "CharaMake", Indicator.Type.Transition, string.Empty));
            panelSettings.Add(new PanelSetting(Panel.GuildEventTopPanel, "GuildEvent", Indicator.Type.Transition, "GuildEvent"));
            panelSettings.Add(new PanelSetting(Panel.LabyrinthTopPanel, "Labyrinth", Indicator.Type.Transition, "Labyrinth"));
        }

        public DialogController CurrentDialog
        {
            get
            {
                if (currentDialogs == null)
                {
                    return null;
                }
                // FindLast returns the most recently loaded dialog that is still active. For the
                // list [A active, B inactive, C active], the result is C.
                return currentDialogs.FindLast(dialog => dialog != null && dialog.gameObject != null && GameObjectExtensions.GetActive(dialog.gameObject));
            }
        }

        public DialogController BeforeDialog
        {
            get
            {
                if (currentDialogs == null)
                {
                    return null;
                }
                // CurrentDialog is evaluated again for each element, and excluding it gives the
                // active dialog just under the front one; for [A active, B inactive, C active]
                // this is A.
                return currentDialogs.FindLast(dialog => dialog != null && dialog.gameObject != null && GameObjectExtensions.GetActive(dialog.gameObject) && dialog != CurrentDialog);
            }
        }

        public GameObject DialogBackground
        {
            get
            {
                if (dialogBackground == null)
                {
                    // Loaded from Resources and instantiated only once, then marked
                    // DontDestroyOnLoad so the same background survives the scene loads made by
                    // LoadPanel.
                    dialogBackground = Resources.Load("Prefabs/DialogBackground") as GameObject;
                    dialogBackground = Object.Instantiate<GameObject>(dialogBackground);
                    Object.DontDestroyOnLoad(dialogBackground);
                }
                return dialogBackground;
            }
        }

        public IEnumerator ShowDialog(Prefabs prefab, ControllerRequest request = null, bool useBackground = true)
        {
            // Before any other dialog opens, an open web view dialog plays its unload animation,
            // and the coroutine waits for it to finish.
            if (prefab != Prefabs.WebViewDialog)
            {
                DialogController webview = FindDialog(Prefabs.WebViewDialog);
                if (webview != null)
                {
                    yield return CoroutineWrapper.BeginCoroutine(webview.UnloadAnimationRoutine(), null);
                }
            }
            // LoadDialog only starts loading, so the instance is yielded before the dialog has
            // finished its Load and animation.
            GameObject instance = InstantiatePrefab(prefab, null, false);
            LoadDialog(instance.GetComponent<DialogController>(), request, useBackground);
            yield return instance;
        }

        public IEnumerator ShowAndWaitDialog(Prefabs prefab, ControllerRequest request = null, bool useBackground = true)
        {
            // Unlike ShowDialog, this leaves any web view open and waits until CallLoadDialog has
            // finished.
            GameObject instance = InstantiatePrefab(prefab, null, false);
            yield return CoroutineWrapper.BeginCoroutine(LoadAndWaitDialog(instance.GetComponent<DialogController>(), request, useBackground), null);
        }

        public GameObject InstantiatePrefab(Prefabs prefab, GameObject parent = null, bool changeLayer = false)
        {
            // The enum member name is used as the prefab name, so renaming a Prefabs member
            // changes which resource is loaded.
            string prefabName = prefab.ToString();
            if (parent == null)
            {
                // When no parent is given, the instance is placed under the current scene's root
                // object.
                if (currentScene == null)
                {
                    DebugWrap.LogError("currentScene is null");
                }
                parent = currentScene.gameObject;
            }
            GameObject original = LoadPrefab(prefabName);
            if (original == null)
            {
                // Returns null when the prefab is found neither in the cacher nor in Resources.
                return original;
            }
            return SySingleton<GameObjectCacher>.Instance.GetObject(parent, original, changeLayer, true, false);
        }

        private GameObject LoadPrefab(string prefabName)
        {
            // The cacher's prefab is tried first and Resources second; for example,
            // Prefabs.ConfirmDialog falls back to "Prefabs/ConfirmDialog".
            GameObject prefab = SySingleton<GameObjectCacher>.Instance.FindPrefab(prefabName);
            if (prefab == null)
            {
                prefab = Resources.Load(string.Format("Prefabs/{0}", prefabName)) as GameObject;
            }
            return prefab;
        }

        public void LoadDialog(DialogController controller, ControllerRequest request = null, bool useBackground = true)
        {
            CoroutineWrapper.BeginCoroutine(CallLoadDialog(controller, request, useBackground), null);
        }

        public IEnumerator LoadAndWaitDialog(DialogController controller, ControllerRequest request = null, bool useBackground = true)
        {
            yield return CoroutineWrapper.BeginCoroutine(CallLoadDialog(controller, request, useBackground), null);
        }

        public bool DialogIsActive()
        {
            // The ticker is excluded through its instantiated name "Ticker(Clone)", so a visible
            // ticker alone does not count as an open dialog.
            string ticker = Prefabs.Ticker.ToString() + "(Clone)";
            return currentDialogs.Find(dialog => dialog != null && dialog.name != ticker && dialog.gameObject.activeSelf) != null;
        }

        public bool DialogIsActive(Prefabs prefab)
        {
            DialogController dialog = FindDialog(prefab);
            return dialog != null && dialog.gameObject.activeSelf;
        }

        public DialogController FindDialog(Prefabs prefab)
        {
            string prefabName = prefab.ToString();
            // Matches both the bare prefab name and Unity's "(Clone)" name. It returns the
            // earliest such entry, even if that entry is inactive.
            return currentDialogs.Find(dialog => dialog != null && (dialog.name == prefabName || dialog.name == prefabName + "(Clone)"));
        }

        public bool dialogLoading
        {
            get
            {
                // True while a dialog is loading or opening, and also whenever either of the two
                // external flags is set.
                return GetDialogLoadingStatusNoDoubleRequest() || DoubleWindowRequest || isScreenshot;
            }
        }

        public bool GetDialogLoadingStatusNoDoubleRequest()
        {
            return _dialogLoading || dialogAnimationing;
        }

        private bool dialogAnimationing
        {
            get
            {
                DialogController dialog = CurrentDialog;
                // Only a DialogAnimation on the front dialog counts; any other controllerAnimation
                // type, or none, gives false.
                DialogAnimation animation = dialog == null || dialog.controllerAnimation == null ? null : dialog.controllerAnimation as DialogAnimation;
                if (animation != null && animation.startAnimationing)
                {
                    return true;
                }
                return false;
            }
        }

        public int GetMinDepth()
        {
            // Returns int.MaxValue when there is no current panel and no active dialog with
            // panels.
            int minDepth = int.MaxValue;
            if (currentPanel != null)
            {
                // GetComponentsInChildren without arguments skips UIPanels on inactive children of
                // the panel.
                foreach (UIPanel panel in currentPanel.GetComponentsInChildren<UIPanel>())
                {
                    if (minDepth > panel.depth)
                    {
                        minDepth = panel.depth;
                    }
                }
            }
            foreach (DialogController dialog in currentDialogs)
            {
                if (dialog == null || !dialog.gameObject.activeSelf)
                {
                    continue;
                }
                foreach (UIPanel panel in dialog.panels)
                {
                    if (minDepth > panel.depth)
                    {
                        minDepth = panel.depth;
                    }
                }
            }
            return minDepth;
        }

        public int GetMaxDepth()
        {
            // Starts at 0, so with nothing shown the first dialog's panels are numbered from 1
            // upward.
            int maxDepth = 0;
            if (currentPanel != null)
            {
                foreach (UIPanel panel in currentPanel.GetComponentsInChildren<UIPanel>())
                {
                    if (maxDepth < panel.depth)
                    {
                        maxDepth = panel.depth;
                    }
                }
            }
            foreach (DialogController dialog in currentDialogs)
            {
                if (dialog == null || !dialog.gameObject.activeSelf)
                {
                    continue;
                }
                foreach (UIPanel panel in dialog.panels)
                {
                    if (maxDepth < panel.depth)
                    {
                        maxDepth = panel.depth;
                    }
                }
            }
            return maxDepth;
        }

        protected IEnumerator CallLoadDialog(DialogController controller, ControllerRequest request = null, bool useBackground = true)
        {
            // While LoadPanel(Panel) walks currentDialogs to close them, this waits a single frame
            // before the list is changed.
            if (usingCurrentDialogs)
            {
                yield return 0;
            }
            // Captured before activation. It separates a fresh open (inactive) from a reload of a
            // dialog already shown: only fresh opens start transparent, push a background depth
            // and play LoadAnimation.
            bool isActive = controller.gameObject.activeInHierarchy;
            // While the front dialog is still playing its opening animation, the request is
            // dropped and nothing is loaded.
            if (dialogAnimationing)
            {
                yield break;
            }
            _dialogLoading = true;
            // Removing and then adding again moves a dialog that is already listed to the end, so
            // it becomes CurrentDialog.
            currentDialogs.Remove(controller);
            currentDialogs.Add(controller);
            // Auto-created objects on the panel are hidden under any dialog except the ticker;
            // CallCloseDialog shows them again once no dialog is active.
            if (!(controller is TickerController) && GetCurrentPanel() != null)
            {
                foreach (AutoCreateObject obj in GetCurrentPanel().GetComponentsInChildren<AutoCreateObject>())
                {
                    obj.Hide();
                }
            }
            // Depth trace: if the highest shown depth is 10, the background gets 11, and dialog
            // panels with depths 3 and 1 are sorted to [1, 3] and become 12 and 13, so their
            // relative order is kept.
            int maxDepth = GetMaxDepth();
            if (useBackground)
            {
                DialogAnimation dialogAnimation = controller.controllerAnimation as DialogAnimation;
                if (dialogAnimation == null)
                {
                    // Reuses an existing DialogAnimation or adds one, and animates the first
                    // UIPanel found, inactive children included.
                    dialogAnimation = controller.gameObject.GetComponent<DialogAnimation>();
                    dialogAnimation = dialogAnimation != null ? dialogAnimation : controller.gameObject.AddComponent<DialogAnimation>();
                    dialogAnimation.animationTarget = controller.gameObject.GetComponentsInChildren<UIPanel>(true)[0];
                    dialogAnimation.animationTransform = dialogAnimation.animationTarget.transform;
                    controller.controllerAnimation = dialogAnimation;
                }
                DialogBackground.gameObject.layer = LayerMask.NameToLayer("UI2D");
                if (!isActive)
                {
                    // A fresh dialog starts fully transparent so that LoadAnimation can fade it
                    // in, and a reloaded dialog left at alpha 0 is made visible again.
                    dialogAnimation.animationTarget.alpha = 0f;
                }
                else if (dialogAnimation.animationTarget.alpha == 0f)
                {
                    dialogAnimation.animationTarget.alpha = 1f;
                }
                dialogAnimation.backgroundTarget = DialogBackground.GetComponent<UIPanel>();
                // The background is raised only when the dialog's animation reports that it uses
                // one.
                if (dialogAnimation.hasBackground())
                {
                    if (!isActive)
                    {
                        // Only fresh opens push the old depth, so each dialog opened with a
                        // background adds exactly one stack entry.
                        backgroundDepthStack.Push(DialogBackground.GetComponent<UIPanel>().depth);
                    }
                    DialogBackground.GetComponent<UIPanel>().depth = ++maxDepth;
                    if (!DialogBackground.activeSelf)
                    {
                        // The background's starting alpha is reset only when it was hidden, so a
                        // background already shown under another dialog is not faded again.
                        dialogAnimation.InitBackgroundAlpha();
                        DialogBackground.SetActive(true);
                    }
                }
            }
            // The dialog is activated before Load so that its components run during loading.
            controller.gameObject.SetActive(true);
            UIPanel[] newPanels = controller.panels;
            System.Array.Sort(newPanels, (x, y) => x.depth.CompareTo(y.depth));
            foreach (UIPanel panel in newPanels)
            {
                panel.depth = ++maxDepth;
            }
            yield return controller.Load(request, true);
            if (!isActive)
            {
                yield return controller.LoadAnimation();
            }
            // When loading ends, the close buttons of all active dialogs are enabled again, not
            // only the one just loaded.
            foreach (DialogController dialog in currentDialogs)
            {
                if (dialog != null && dialog.gameObject.activeSelf && dialog.closeDialogButton != null)
                {
                    dialog.closeDialogButton.buttonEnabled = true;
                }
            }
            _dialogLoading = false;
        }

        public void CloseDialog(DialogController controller)
        {
            // Both coroutines start without waiting for each other. The dialog also serves as the
            // parent key, so any tab registered under it is unloaded.
            CoroutineWrapper.BeginCoroutine(CloseTab(controller), null);
            CoroutineWrapper.BeginCoroutine(CallCloseDialog(controller), null);
        }

        public void CloseDialog(Prefabs prefab)
        {
            DialogController dialog = FindDialog(prefab);
            if (dialog != null)
            {
                CloseDialog(dialog);
            }
        }

        private IEnumerator CallCloseDialog(DialogController controller)
        {
            // Null is accepted, since LoadPanel passes the FindDialog result directly, which may
            // be null.
            if (controller == null)
            {
                yield break;
            }
            // Unload runs before the unload animation. This step neither removes the dialog from
            // currentDialogs nor restores the background depth.
            yield return controller.Unload();
            yield return CoroutineWrapper.BeginCoroutine(controller.UnloadAnimationRoutine(), null);
            if (!DialogIsActive() && GetCurrentPanel() != null)
            {
                foreach (AutoCreateObject obj in GetCurrentPanel().GetComponentsInChildren<AutoCreateObject>())
                {
                    if (obj != null)
                    {
                        obj.Show();
                    }
                }
            }
        }

        public void SwapDialogBackgroundDepth()
        {
            // With two or more entries, the depth saved when the top dialog opened is restored.
            // For example, after opening A (stack [d0], background 11) and B (stack [d0, 11],
            // background 21), the first call sets the background back to 11.
            if (backgroundDepthStack.Count > 1)
            {
                DialogBackground.GetComponent<UIPanel>().depth = backgroundDepthStack.Pop();
            }
            else if (GameObjectExtensions.GetActive(DialogBackground.gameObject))
            {
                // When one entry or none is left, the stack is emptied and the background is
                // hidden, so the first saved depth is never restored.
                backgroundDepthStack.Clear();
                DialogBackground.SetActive(false);
            }
        }

        public int DialogBackGroundCount
        {
            get
            {
                // Equals the number of fresh dialog opens with a background since the stack was
                // last cleared, minus the pops.
                return backgroundDepthStack.Count;
            }
        }

        public void CloseAllDialog()
        {
            // Only dialogs whose own object is active are closed, each through its own
            // Close(true).
            foreach (DialogController dialog in currentDialogs)
            {
                if (dialog.gameObject.activeSelf)
                {
                    dialog.Close(true);
                }
            }
        }

        public void DisableDialog(DialogController controller)
        {
            // The prefab name is taken from the object's name by stripping "(Clone)", so the
            // cacher can file the object under its source prefab.
            GameObject prefab = LoadPrefab(controller.name.Replace("(Clone)", string.Empty));
            SySingleton<GameObjectCacher>.Instance.DisableObject(controller.gameObject, prefab);
        }

        public SceneController CurrentScene
        {
            get
            {
                return currentScene;
            }
        }

        public bool loadingScene { get; protected set; }

        public void LoadScene(string sceneName, ControllerRequest request = null)
        {
            // A second request made while a load is pending is ignored.
            if (loadingScene)
            {
                return;
            }
            loadingScene = true;
            // Reset here so that LoadPanel(Panel) keeps waiting until the new scene calls
            // RegistScene.
            registScene = false;
            try
            {
                // Runs synchronously; if it throws, the exception is logged and the loading flag
                // is cleared so that later loads are not blocked.
                LoadSceneRoutine(sceneName);
            }
            catch (System.Exception e)
            {
                DebugWrap.LogException(e);
                loadingScene = false;
            }
        }

        public IEnumerator WaitForLoadCurrentScene()
        {
            // Polls once a frame until a registered scene exists and its root object is active.
            while (CurrentScene == null || !CurrentScene.gameObject.activeSelf)
            {
                yield return 0;
            }
        }

        protected void LoadSceneRoutine(string sceneName)
        {
            // The outgoing scene's panels are dropped from the cache before the new scene replaces
            // them.
            cachedPanels.Remove(currentScene);
            // Unity finishes a load started this way only in a later frame, so loadingScene is
            // cleared while the new scene is still loading.
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
            loadingScene = false;
        }

        public void RegistScene(SceneController scene)
        {
            DebugWrap.Log("Regist Scene:" + scene, false);
            currentScene = scene;
            registScene = true;
        }

        public bool loadingPanel { get; protected set; }

        public bool usingCurrentDialogs { get; protected set; }

        public void RegistPanel(PanelController newPanel)
        {
            // The newly registered panel becomes current and is cached under whichever scene was
            // registered last.
            currentPanel = newPanel;
            CachePanel(currentScene, newPanel);
            DebugWrap.Log("RegistPanel:" + newPanel, false);
        }

        public void PreparePanel(SceneController sceneController, GameObject prefab, Transform parent)
        {
            // The panel is cached and then parked inactive under the given parent with unit scale
            // and zero local position, ready for LoadPanel(Panel) to find by name.
            GameObject instance = Object.Instantiate<GameObject>(prefab);
            PanelController panelController = instance.GetComponent<PanelController>();
            CachePanel(sceneController, panelController);
            instance.transform.parent = parent;
            instance.transform.localScale = Vector3.one;
            instance.transform.localPosition = Vector3.zero;
            instance.SetActive(false);
        }

        private void CachePanel(SceneController sceneController, PanelController panelController)
        {
            // Creates the scene's inner dictionary on first use.
            if (!cachedPanels.ContainsKey(sceneController))
            {
                cachedPanels.Add(sceneController, new Dictionary<string, PanelController>());
            }
            // "(Clone)" is stripped so that the key matches the Panel enum name used by
            // LoadPanel(Panel). When a name is already present the first panel is kept, and an
            // empty name is never cached.
            string panelName = panelController.name.Replace("(Clone)", string.Empty);
            if (!string.IsNullOrEmpty(panelName) && !cachedPanels[sceneController].ContainsKey(panelName))
            {
                cachedPanels[sceneController].Add(panelName, panelController);
            }
        }

        public IEnumerator LoadPanel(PanelController newPanel, ControllerRequest request = null)
        {
            DebugWrap.Log("current:" + currentPanel, false);
            // Loading the panel that is already current only reloads it, without waiting; any
            // other panel goes through TransitPanel. currentPanel itself is not changed here.
            if (currentPanel == newPanel)
            {
                newPanel.Reload(request, false);
            }
            else
            {
                yield return CoroutineWrapper.BeginCoroutine(TransitPanel(currentPanel, newPanel, request), null);
            }
        }

        public IEnumerator LoadTopPanel()
        {
            AppInitialize.InitializeFields();
            // Every GameObject returned by the search is destroyed unless it is judged a singleton
            // or SDK object, and then the "Top" scene is loaded.
            foreach (GameObject obj in Object.FindObjectsOfType<GameObject>())
            {
                if (!obj.activeInHierarchy)
                {
                    DebugWrap.Log(obj.name + " is disable", false);
                }
                if (isSingletonObject(obj))
                {
                    DebugWrap.Log(obj.name + " is singleton", false);
                }
                else
                {
                    DebugWrap.Log(string.Concat(new object[] { obj, ": ", obj.transform.parent, ": ", obj.transform.root }), false);
                    if (obj.name.Contains("Game Object"))
                    {
                        foreach (MonoBehaviour component in obj.GetComponentsInChildren<MonoBehaviour>())
                        {
                            DebugWrap.Log(component, false);
                        }
                    }
                    // Destroy takes effect at the end of the frame, and destroying a parent also
                    // removes its children.
                    Object.Destroy(obj);
                }
            }
            // Cleared so that no tab load is reported as pending after the reset.
            tabLoading = false;
            UnityEngine.SceneManagement.SceneManager.LoadScene("Top");
            yield break;
        }

        private bool isSingletonObject(GameObject obj)
        {
            // Objects are kept if they belong to the battle server connection or one of the two
            // SDK hierarchies, or if they are named "Dispatcher" or "ChatService".
            if (isBattleServerObject(obj))
            {
                return true;
            }
            if (isSollevikSDKObject(obj))
            {
                return true;
            }
            if (isBridgeChatSDKObject(obj))
            {
                return true;
            }
            if (obj.name == "Dispatcher")
            {
                return true;
            }
            if (obj.name == "ChatService")
            {
                return true;
            }
            return false;
        }

        private bool isBattleServerObject(GameObject obj)
        {
            // Besides "PhotonMono", any name listed by BattleServerConnectionHandler marks a
            // connection object.
            string[] serverObjectNames = BattleServerConnectionHandler.ServerObjectNames;
            if (obj.name == "PhotonMono")
            {
                return true;
            }
            return serverObjectNames.Contains(obj.name);
        }

        private bool isSollevikSDKObject(GameObject obj)
        {
            // A root object whose name ends in "Handler" counts as a service object even outside
            // the SollevikSDK hierarchy.
            return obj.transform.root.name == "SollevikSDK" || (obj.name.EndsWith("Handler") && obj.transform.parent == null);
        }

        private bool isBridgeChatSDKObject(GameObject obj)
        {
            // Every object whose root is named "BridgeChatSDK" is kept, children included.
            return obj.transform.root.name == "BridgeChatSDK";
        }

        public IEnumerator LoadPanel(Panel newPanel, ControllerRequest request = null)
        {
            // Touch input stays blocked during the transition, and loadingPanel lets other code
            // see that a switch is in progress.
            loadingPanel = true;
            CameraMask.touchEnabled = false;
            PanelSetting panelSetting = panelSettings.Find(setting => setting.panel == newPanel);
            if (panelSetting == null)
            {
                // A Panel with no entry in panelSettings only logs an error and stops.
                DebugWrap.LogError("panelSetting not found: " + newPanel);
                yield break;
            }
            // The atlas is loaded before anything is unloaded, so the target panel's icons are
            // ready.
            yield return CoroutineWrapper.BeginCoroutine(LoadSceneAssetBundle(panelSetting), null);
            // Any web view dialog starts closing without being waited for.
            CoroutineWrapper.BeginCoroutine(CallCloseDialog(FindDialog(Prefabs.WebViewDialog)), null);
            if (currentPanel != null)
            {
                PanelAnimation current_panel_animation = currentPanel.controllerAnimation as PanelAnimation;
                // The outgoing panel animates with the indicator type of the destination, for
                // example TipsBattle when moving to QuestProcessPanel.
                current_panel_animation.type = panelSetting.indicator;
                yield return currentPanel.UnloadAnimation();
                yield return currentPanel.Unload();
                // Dialogs are closed from the newest to the oldest, each waited for in turn, and
                // the flag makes CallLoadDialog hold back for a frame meanwhile.
                usingCurrentDialogs = true;
                for (int i = currentDialogs.Count - 1; i >= 0; i--)
                {
                    DialogController dialog = currentDialogs[i];
                    if (dialog != null && dialog.gameObject.activeSelf)
                    {
                        yield return CoroutineWrapper.BeginCoroutine(CallCloseDialog(dialog), null);
                    }
                }
                usingCurrentDialogs = false;
                // Only the saved depths are discarded here; TransitPanel hides the background
                // itself.
                backgroundDepthStack.Clear();
            }
            // The scene is switched only when its name differs. Every entry in panelSettings has
            // its own scene name, so a switch to another Panel always loads a scene, while
            // reloading the same Panel does not.
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != panelSetting.sceneName)
            {
                SySingleton<AvatarCache>.Instance.MigrateAvatar();
                // Avatars are migrated and the object cacher is cleared before the old scene goes
                // away.
                SySingleton<GameObjectCacher>.Instance.Clear();
                LoadScene(panelSetting.sceneName, request);
                // loadingScene is already false when LoadScene returns, so this loop really waits
                // for RegistScene and for the new scene to report that it is initialized.
                while (loadingScene || !registScene || !currentScene.IsInitialize())
                {
                    yield return 0;
                }
                CoroutineWrapper.Clear();
            }
            if (panelSetting.panel != Panel.TopPanel)
            {
                // The new scene must have cached a panel named exactly after the enum member;
                // otherwise the dictionary lookup throws.
                PanelController panel = cachedPanels[currentScene][newPanel.ToString()];
                PanelAnimation panel_animation = panel.controllerAnimation as PanelAnimation;
                panel_animation.type = panelSetting.indicator;
                yield return CoroutineWrapper.BeginCoroutine(LoadPanel(panel, request), null);
                yield return panel.LoadAnimation();
            }
            // On QuestTopPanel touch stays disabled when this method ends.
            if (panelSetting.panel != Panel.QuestTopPanel)
            {
                CameraMask.touchEnabled = true;
            }
            loadingPanel = false;
        }

        protected IEnumerator TransitPanel(PanelController oldScene, PanelController newScene, ControllerRequest request)
        {
            // The old panel is unloaded and then deactivated before the new one loads.
            if (oldScene != null)
            {
                yield return oldScene.Unload();
                oldScene.gameObject.SetActive(false);
            }
            backgroundDepthStack.Clear();
            DialogBackground.SetActive(false);
            // The dialog list is replaced without closing its dialogs, so dialogs still open stop
            // being tracked.
            currentDialogs = new List<DialogController>();
            yield return newScene.Load(request, true);
            // The confirm dialog stack is reset only after the new panel has loaded.
            SySingleton<ConfirmDialogManager>.Instance.controllerStack = new List<ControllerRequest>();
            DebugWrap.Log("TransitPanelEnd", false);
        }

        private IEnumerator LoadSceneAssetBundle(PanelSetting setting)
        {
            // Nothing is loaded when the atlas name is empty, and the completion callback ignores
            // its result.
            if (!string.IsNullOrEmpty(setting.atlasName))
            {
                yield return IconAtlasList.LoadAtlasList(setting.atlasName, _ => { });
            }
        }

        public PanelController GetCurrentPanel()
        {
            return currentPanel;
        }

        public bool CurrentPanelIs<T>()
        {
            // False when there is no current panel.
            return currentPanel is T;
        }

        public bool CurrentDialogIs<T>()
        {
            return CurrentDialog is T;
        }

        public void RegistTab(TabController tab)
        {
            // Each parent controller tracks one tab, and registering another tab replaces it.
            ControllerBase parent = tab.GetParentController();
            if (currentTabs.ContainsKey(parent))
            {
                currentTabs[parent] = tab;
            }
            else
            {
                currentTabs.Add(parent, tab);
            }
        }

        public IEnumerator LoadTab(TabController tab, ControllerRequest request = null)
        {
            tabLoading = true;
            CameraMask.touchEnabled = false;
            ControllerBase parent = tab.GetParentController();
            TabController old_tab = GetCurrentTab(parent);
            // The previous tab of the same parent is unloaded first, unless it is the tab being
            // loaded.
            if (tab != old_tab && old_tab != null)
            {
                yield return CoroutineWrapper.BeginCoroutine(UnloadTab(old_tab), null);
            }
            yield return tab.Load(request, true);
            tabLoading = false;
            CameraMask.touchEnabled = true;
        }

        public IEnumerator UnloadTab(TabController tab)
        {
            yield return tab.Unload();
            // Deactivated only after Unload has finished.
            tab.gameObject.SetActive(false);
        }

        public IEnumerator CloseTab(ControllerBase parent)
        {
            // The key stays in the map with a null value, so GetCurrentTab then returns null for
            // this parent.
            if (parent != null && currentTabs.ContainsKey(parent) && currentTabs[parent] != null)
            {
                yield return CoroutineWrapper.BeginCoroutine(UnloadTab(currentTabs[parent]), null);
                currentTabs[parent] = null;
            }
        }

        public TabController GetCurrentTab(ControllerBase parent)
        {
            // Returns null for a parent that has never registered a tab.
            if (!currentTabs.ContainsKey(parent))
            {
                return null;
            }
            return currentTabs[parent];
        }

        /// <summary>
        /// One row of the table built in the constructor, read by LoadPanel(Panel).
        /// </summary>
        public class PanelSetting
        {
            public Panel panel;
            public string sceneName;
            public Indicator.Type indicator;
            /// <summary>
            /// An empty or null name means no atlas is loaded.
            /// </summary>
            public string atlasName;

            public PanelSetting(Panel panel, string sceneName, Indicator.Type indicator, string atlasName = "")
            {
                this.panel = panel;
                this.sceneName = sceneName;
                this.indicator = indicator;
                this.atlasName = atlasName;
            }
        }

        /// <summary>
        /// Member names must match the cached panel object names, because LoadPanel(Panel) uses
        /// ToString as the cache key.
        /// </summary>
        public enum Panel
        {
            QuestTopPanel = 0,
            GachaTopPanel = 1,
            QuestLobbyPanel = 2,
            QuestProcessPanel = 3,
            CharaMakeTopPanel = 4,
            TopPanel = 5,
            EventPanel = 6,
            GuildEventTopPanel = 7,
            LabyrinthTopPanel = 8,
        }

        /// <summary>
        /// Member names double as Resources paths under "Prefabs/" and as the dialog object names
        /// that FindDialog matches.
        /// </summary>
        public enum Prefabs
        {
            ChatDialog = 0,
            BulletinBoardDialog = 1,
            ShopDialog = 2,
            HomeBoxDialog = 3,
            HomeBoxReleaseConfirmDialog = 4,
            HomeBoxReleaseResultDialog = 5,
            StatusOtherDialog = 6,
            OrbConfirmDialog = 7,
            BuyOrbConfirmDialog = 8,
            AddCommandSlotDialog = 9,
            ConfirmDialog = 10,
            MiniAlertDialog = 11,
            MiniConfirmDialog = 12,
            MiniDangerConfirmDialog = 13,
            ShopMiniAlertDialog = 14,
            BattleEffectCutConfirmDialog = 15,
            WebViewDialog = 16,
            WorldMapDialog = 17,
            PresentBoxDialog = 18,
            MissionLetterDialog = 19,
            OptionDialog = 20,
            CacheClearDialog = 21,
            FriendDialog = 22,
            FootPrintDialog = 23,
            LoginBonusDialog = 24,
            LoginBonusConfirmDialog = 25,
            LoginBonusResultDialog = 26,
            VIPBonusDialog = 27,
            InvitePartyMemberDialog = 28,
            TransferDialog = 29,
            BattleCommandDialog = 30,
            EquipmentDialog = 31,
            EquipDetail = 32,
            StatusDetailsDialog = 33,
            EquipmentEnhanceDialog = 34,
            EquipmentEvolveDialog = 35,
            EquipmentEvolveListDialog = 36,
            EquipmentSellDialog = 37,
            EquipmentPackageSale = 38,
            EquipmentSet = 39,
            EquipmentSynthesizeDialog = 40,
            EquipmentSynthesizeConfirmDialog = 41,
            EquipmentSynthesizeSelectDialog = 42,
            EquipmentSynthesizeCompleteDialog = 43,
            EquipmentPackageSynthesizeDialog = 44,
            JobChangeDialog = 45,
            StatusSummaryDialog = 46,
            SkillLearnDialog = 47,
            SkillResetConfirmDialog = 48,
            StageSelectDialog = 49,
            HelperListDialog = 50,
            Ticker = 51,
            LeaderChangeDialog = 52,
            GachaResultDialog = 53,
            PlayerInfoDialog = 54,
            AdventureMapDialog = 55,
            RuneMount = 56,
            RuneCreateDialog = 57,
            RuneAnalyzeDialog = 58,
            RuneSellDialog = 59,
            EquipRuneListDialog = 60,
            CreateGroupChatDialog = 61,
            GroupChatSettingDialog = 62,
            ChangeGroupChatNameDialog = 63,
            SortFilterDialog = 64,
            ItemListDialog = 65,
            ItemSellDialog = 66,
            ItemExchangeDialog = 67,
            InviteGroupChatDialog = 68,
            GroupChatMemberDialog = 69,
            ExpansionDialog = 70,
            SelectGroupChatDialog = 71,
            OptionProfileDialog = 72,
            OptionSoundDialog = 73,
            OptionTalkDialog = 74,
            OptionSuccessionDialog = 75,
            OptionNoticeDialog = 76,
            OptionDownloadDialog = 77,
            OptionExpansionDialog = 78,
            OptionPoseDialog = 79,
            FirstClearRewardDialog = 80,
            EventConfirmDialog = 81,
            MatchingCancelDialog = 82,
            MatchingFailedDialog = 83,
            OrbGachaConfirmDialog = 84,
            CharaMakeConfirmDialog = 85,
            HelperReportDialog = 86,
            CharaLevelUpDialog = 87,
            LevelLimitedDialog = 88,
            ReportUserDialog = 89,
            SalonDialog = 90,
            StainDialog = 91,
            ConfirmColorChangeDialog = 92,
            SnsCameraDialog = 93,
            OfferwallDialog = 94,
            OfferwallBuyConfirmDialog = 95,
            LessItemDialog = 96,
            OrganizeGuildDialog = 97,
            InitializeGuildInfoDialog = 98,
            SearchGuildDialog = 99,
            RecommendedGuildDialog = 100,
            AdventureEntranceDialog = 101,
            FriendEntranceDialog = 102,
            PropertyEntranceDialog = 103,
            GuildEntranceDialog = 104,
            GuildMemberDialog = 105,
            GuildRequestDialog = 106,
            GuildTopDialog = 107,
            GuildOtherUserTopDialog = 108,
            GuildOwnMemberDialog = 109,
            GuildOptionDialog = 110,
            GuildTransferDialog = 111,
            GuildFireDialog = 112,
            GuildSubLeaderDialog = 113,
            GuildNameChangeDialog = 114,
            GuildInviteRequestDialog = 115,
            GuildSettingErrorDialog = 116,
            GuildAchievementListDialog = 117,
            UpdateGuildInfoDialog = 118,
            QuestEntranceDialog = 119,
            MultiPlayEntranceDialog = 120,
            FriendInviteDialog = 121,
            GPSMatchingDialog = 122,
            MileageShopDialog = 123,
            PremiumBuyConfirmDialog = 124,
            AgeVerificationDialog = 125,
            SupportDialog = 126,
            StageInfoDialog = 127,
            SynthesizeDetailConfirmDialog = 128,
        }
    }
}
