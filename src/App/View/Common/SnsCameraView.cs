/*
 * Takes a screenshot for sharing and opens SnsCameraDialog with it. A click goes ahead only when
 * the user's sns arrival flag is set and no capture is running; the global isScreenshot flag is
 * set on click and cleared at the end of Screenshot, once the dialog has closed. Screenshot hides
 * panel content and the ticker, captures the screen into a PNG file and a texture, restores the
 * hidden parts, then passes path, texture and callback to the dialog.
 */
using System;
using System.Collections;
using System.IO;
using App.Controller;
using App.Util;
using BattleServer.Shared.Util;
using UnityEngine;

namespace App.View.Common
{
    public class SnsCameraView : ViewBase
    {
        private static readonly string filename = "sns_screenshot.png";
        private Texture2D texture;

        private string filePath
        {
            get { return BattleServer.Shared.Util.Util.PathCombine(Application.persistentDataPath, filename); }
        }

        public void OnSnsCameraClick()
        {
            var user = Global.UserService.OwnUser;
            if (user.arrival_counts == null || !user.arrival_counts.sns)
            {
                return;
            }

            if(Global.SceneManager.isScreenshot)
            {
                return;
            }
            Global.SceneManager.isScreenshot = true;

            // カメラダイヤログの起動。
            CoroutineWrapper.BeginCoroutine(Screenshot(null), null);
        }

        public IEnumerator Screenshot(DialogController.OnCloseStart onCloseStart = null)
        {
            // 画像ファイルがすでに存在している場合は空にしておく。
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            var panelController = Global.SceneManager.GetCurrentPanel();

            TickerController tickerController = null;
            if (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.Ticker))
            {
                tickerController = Global.SceneManager.FindDialog(SceneManager.Prefabs.Ticker) as TickerController;
            }
            // スクリーンショットに撮影する部位を非表示にする (タブメニューとか)。
            panelController.SendMessage("SnsHideContent");
            if (tickerController != null)
            {
                tickerController.GetComponent<UIPanel>().alpha = 0.0f;
            }
            // Waits for the capture coroutine, so content is restored only after the frame has
            // been read.
            yield return CoroutineWrapper.BeginCoroutine(AndroidScreenshot(filePath), this);

            // 非表示にしたスクリーンショット撮影部位を戻す。
            panelController.SendMessage("SnsShowContent");
            if (tickerController != null)
            {
                tickerController.GetComponent<UIPanel>().alpha = 1.0f;
            }

            // カメラダイアログを起動。
            var request = ControllerRequest.Create(new object[]
            {
                "filePath", filePath,
                "texture", texture,
                "onCloseStart", onCloseStart
            });

            yield return CoroutineWrapper.BeginCoroutine(
                Global.SceneManager.ShowDialog(SceneManager.Prefabs.SnsCameraDialog, request, true)
                , this);
            // The texture was handed to the dialog in the request, so this view drops its own
            // reference.
            texture = null;

            // Polls once a frame until the dialog is gone, keeping isScreenshot set so no new
            // capture can start.
            while (Global.SceneManager.DialogIsActive(SceneManager.Prefabs.SnsCameraDialog))
            {
                yield return 0;
            }

            Global.SceneManager.isScreenshot = false;
        }

        private IEnumerator AndroidScreenshot(String filePath)
        {
            // ReadPixels has to run after rendering at the end of the frame to read the finished
            // frame of the whole screen.
            yield return new WaitForEndOfFrame();
            texture = new Texture2D(Screen.width, Screen.height, TextureFormat.ARGB32, false);
            texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0, false);
            texture.Apply();
            var byteData = texture.EncodeToPNG();
            // Overwrites the same file each time under the persistent data path.
            File.WriteAllBytes(filePath, byteData);
            yield return new WaitForEndOfFrame();
        }
    }
}
