/*
 * Builds one child from itemPrefab for each element of the list at BindPath, hands each element to
 * that child's ListViewBase, then repositions the UIGrid on this object. The last list built is
 * kept by reference, so binding the same list instance again does nothing even if its contents
 * changed; a null or non-list value also leaves the children as they are.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using App.Util;
using App.Model;

namespace App.View.Common.Bind
{
    /// <summary>
    /// bind path で取得した List で listObjectプレハブを初期化し、ListViewを追加していく
    /// </summary>
    public class BindSingleListView : BindSingleView
    {
        [SerializeField]
        protected GameObject itemPrefab;

        protected IList cacheModels;

        public override void Awake ()
        {
            base.Awake ();

            // Adjustを新規にしたときの初期化時に、既に表示されているものがあったら消したい。とりあえず。
            ClearChild();
        }

        public override void UpdateView ()
        {
            // bindedObject が何かの IList であることを期待する。
            System.Collections.IList models = Get(BindPath) as System.Collections.IList;

            // 渡されたリストの参照が一緒であれば、更新の必要無し。
            if(models == null || models == cacheModels) {
                return;
            }
            //レイアウトされていたら、とりあえずクリア
            ClearChild();

            for(int i = 0; i < models.Count; i++)
            {
                GameObject child = UnityUtil.AddChild(gameObject, itemPrefab);
                ListViewBase listView = (ListViewBase) child.GetComponentInChildren (typeof(ListViewBase));
                listView.UpdateWidget(models[i] as ModelBase);
            }
            gameObject.GetComponent<UIGrid>().Reposition();

            cacheModels = models;
        }
    }
}
