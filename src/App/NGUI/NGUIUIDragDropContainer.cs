/*
 * On Awake, sizes the container's box collider to its widget scaled by boxColliderScale, so a
 * 100x50 widget at 2 gets 200x100, adding a collider if none exists. It also destroys any UIGrid
 * found in the parents.
 */
using UnityEngine;

namespace App.NGUI
{
    public class NGUIUIDragDropContainer : UIDragDropContainer
    {
        public float boxColliderScale = 2.0f;
        public virtual void Awake()
        {
            var collider = gameObject.GetComponent<BoxCollider>();
            if (collider == null)
            {
                collider = gameObject.AddComponent<BoxCollider>();
            }
            var widget = gameObject.GetComponent<UIWidget>();
            collider.size = new Vector3(widget.width * boxColliderScale, widget.height * boxColliderScale, 0);

            // UIGridがくっ付いていたらドラッグアンドドロップ出来ない
            // なぜか、鎧側は付いていたので、消す
            var grid = NGUITools.FindInParents<UIGrid>(transform);
            if (grid != null)
            {
                Destroy(grid);
            }
        }
    }
}
