/*
 * Anchors a slider background and its scroll panel to the camera that draws the object's layer
 * each time it is enabled. One frame later it resolves the anchors and removes the grid's
 * temporary anchoring widget.
 */
using System.Collections;
using UnityEngine;

using App.Util;

namespace App.View
{
    public class IconSlider : ViewBase
    {
        [SerializeField] private UISprite background;
        [SerializeField] private UIGrid grid;
        public int backgroundHeight = 100;
        private UnityEngine.Camera camera;
        
        public UISprite backgroundSprite
        {
            get
            {
                return background;
            }
        }

        public void OnEnable()
        {
            SetAnchor();
        }

        /// <summary>
        /// Anchors the background to the camera, the grid's widget (if any) to the background, and
        /// the child scroll panel's top and bottom edges to the camera. It expects a UIScrollView
        /// with a UIPanel among the children.
        /// </summary>
        private void SetAnchor()
        {
            UnityEngine.Camera camera = NGUITools.FindCameraForLayer(gameObject.layer);
            background.SetAnchor(camera.gameObject);

            if (grid.GetComponent<UIWidget>() != null)
            {
                grid.GetComponent<UIWidget>().SetAnchor(background.gameObject);
            }

            var scrollView = gameObject.GetComponentInChildren<UIScrollView>();
            var panel = scrollView.gameObject.GetComponent<UIPanel>();
            panel.bottomAnchor.target = camera.transform;
            panel.topAnchor.target = camera.transform;
            CoroutineWrapper.BeginCoroutine(ResetAndUpdateAnchors(), this);
        }

        /// <summary>
        /// Waits one frame so the new anchor targets exist before resolving them. The grid's widget
        /// is then destroyed after its anchor has been applied, so on later enables the grid check
        /// finds no widget and skips that step.
        /// </summary>
        private IEnumerator ResetAndUpdateAnchors()
        {
            yield return 0;
            background.ResetAndUpdateAnchors();
            if (grid.GetComponent<UIWidget>() != null)
            {
                grid.GetComponent<UIWidget>().ResetAndUpdateAnchors();
                UnityEngine.Object.Destroy(grid.GetComponent<UIWidget>());
            }
        }
    }
}
