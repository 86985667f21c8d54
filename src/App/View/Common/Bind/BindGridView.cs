using UnityEngine;
using App.Util;
using App.Model;

namespace App.View.Common.Bind
{
    /// <summary>
    /// bind path で取得した List でGridを初期化し、ListViewを追加していく
    /// </summary>
    [RequireComponent(typeof(UIGrid))]
    public class BindGridView : BindSingleView
    {
        public GameObject listObject;

        public UIGrid grid;

        public override void Awake ()
        {
            base.Awake ();

            if (this.grid == null) {
                this.grid = base.GetComponent<UIGrid>();
            }
        }

        /// <summary>
        /// Rebuilds every child on each call, with no check for an unchanged list.
        /// </summary>
        public override void UpdateView ()
        {
            //レイアウトされていたら、とりあえずクリア
            this.ClearChild();

            // bindedObject が何かの IList であることを期待する。
            var models = this.GetByPath(this.BindPath) as System.Collections.IList;
            // A null or non-IList value from the path makes models null, and no children are added.
            for(int i=0; models != null && i<models.Count; i++) {
                GameObject child = UnityUtil.AddChild(this.gameObject, this.listObject);
                // Children are named List00, List01 and so on, so names sort in grid order up to
                // 100 entries.
                child.name = string.Concat("List", i.ToString("00"));
                // Elements that are not ModelBase reach UpdateWidget as null.
                ModelBase model = models[i] as ModelBase;
                // The listObject prefab must carry a ListViewBase on its root, or this is null.
                ListViewBase listView =  child.GetComponent<ListViewBase>();
                listView.UpdateWidget(model);
            }

            // Reposition runs after all children are added, so the grid lays them out in one pass.
            this.grid.Reposition();
        }
    }
}
