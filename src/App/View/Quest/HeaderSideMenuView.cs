/*
 * Backs the header side menu. Button handlers open dialogs or load panels, and each one does
 * nothing while the scene manager reports a dialog loading. The news list is shown or hidden by
 * tweening its parent's scale between zero and one. While the list is open, its panel is raised
 * above every other depth, and the previous depth is saved for restoring on close. UpdateEventIcon
 * fills the event icons from the current feature list and records their feature ids, which the two
 * event handlers read by slot.
 */
namespace App.View.Quest
{
    using App.Controller;
    using App.Util;
    using App.View.Common;
    using Holoville.HOTween;
    using App.Model.Master;
    using UnityEngine;

    public class HeaderSideMenuView : MonoBehaviour
    {
        [SerializeField]
        private Transform newsObjectsParent;
        [SerializeField]
        private UITable table;
        [SerializeField]
        private UISprite[] spriteList;
        [SerializeField]
        private TextView[] eventTextList;
        [SerializeField]
        private AutoCreateObject[] eventEffectList;
        public SnsCameraView snsCamera;
        public ChestButtonView chestButton;
        /// <summary>
        /// Panel depth saved when the news list opens and restored when it closes.
        /// </summary>
        private int depth;
        /// <summary>
        /// Feature ids by icon slot, filled by UpdateEventIcon. The event handlers need it to have
        /// run first, and the sub-event slot needs at least two sprites.
        /// </summary>
        private int[] featureIds;

        public void CloseNews()
        {
            // An x scale above zero is what marks the list as open. Closing restores the saved
            // depth, then shrinks the list to zero over 0.1 s.
            if (this.newsObjectsParent.transform.localScale.x > 0f)
            {
                this.table.GetComponentInParent<UIPanel>().depth = this.depth;
                Holoville.HOTween.HOTween.To(this.newsObjectsParent, 0.1f, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseOutCirc));
            }
        }

        /// <summary>
        /// Toggles the list. An open list closes the same way as in CloseNews. A closed one saves
        /// its panel depth, moves the panel one above the highest depth (a max of 40 gives 41), and
        /// grows to full scale.
        /// </summary>
        public void ExpandNews()
        {
            if (this.newsObjectsParent.transform.localScale.x > 0f)
            {
                this.table.GetComponentInParent<UIPanel>().depth = this.depth;
                Holoville.HOTween.HOTween.To(this.newsObjectsParent, 0.1f, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseOutCirc));
            }
            else
            {
                this.depth = this.table.GetComponentInParent<UIPanel>().depth;
                this.table.GetComponentInParent<UIPanel>().depth = Global.SceneManager.GetMaxDepth() + 1;
                Holoville.HOTween.HOTween.To(this.newsObjectsParent, 0.1f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutCirc));
            }
        }

        public void NewsButtonClick()
        {
            if (Global.SceneManager.dialogLoading)
            {
                return;
            }
            // The current panel is asked to handle the news list through the OnClickNewsList
            // message, and the side list is closed afterwards.
            Global.SceneManager.GetCurrentPanel().SendMessage("OnClickNewsList");
            this.CloseNews();
        }

        public void GachaButtonClick()
        {
            if (Global.SceneManager.dialogLoading)
            {
                return;
            }
            // The gacha panel is always opened with bannerId 1.
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(Util.SceneManager.Panel.GachaTopPanel, ControllerRequest.Create(new object[] { "bannerId", 1 })), null);
        }

        public void ItemButtonClick()
        {
            if (Global.SceneManager.dialogLoading)
            {
                return;
            }
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.EquipmentEvolveListDialog, null, true), null);
        }

        public void ItemShopButtonClick()
        {
            if (Global.SceneManager.dialogLoading)
            {
                return;
            }
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.ShopDialog, ControllerRequest.Create(new object[] { "showItem", true }), true), null);
        }

        private void OnClickEvent()
        {
            if (Global.SceneManager.dialogLoading)
            {
                return;
            }
            // Slot 0's id from the last UpdateEventIcon run. An id of 0 means that slot had no
            // feature.
            int featureId = this.featureIds[0];
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(Util.SceneManager.Panel.EventPanel, ControllerRequest.Create(new object[] { "featureId", featureId })), null);
        }

        private void OnClickSubEvent()
        {
            if (Global.SceneManager.dialogLoading)
            {
                return;
            }
            int featureId = this.featureIds[1];
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.LoadPanel(Util.SceneManager.Panel.EventPanel, ControllerRequest.Create(new object[] { "featureId", featureId })), null);
        }

        public void OptionButtonClick()
        {
            if (Global.SceneManager.dialogLoading)
            {
                return;
            }
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.OptionDialog, null, true), null);
        }

        public void Reposition()
        {
            this.table.Reposition();
        }

        public void TreasureboxButtonClick()
        {
            if (Global.SceneManager.dialogLoading)
            {
                return;
            }
            CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(Util.SceneManager.Prefabs.HomeBoxDialog, null, true), null);
        }

        public void UpdateEventIcon()
        {
            // Features beyond the number of sprite slots are skipped. Slots beyond the number of
            // features keep their old sprite and active state, but their id becomes 0.
            int count = this.spriteList.Length;
            Feature[] features = Global.FeatureService.GetCurrentFeatureList(true);
            int[] ids = new int[count];
            for (int i = 0; i < features.Length; i++)
            {
                if (i >= count)
                {
                    continue;
                }
                this.spriteList[i].spriteName = features[i].EventIcon;
                // A slot with an empty icon name hides its parent object.
                bool hasIcon = !string.IsNullOrEmpty(this.spriteList[i].spriteName);
                this.spriteList[i].transform.parent.gameObject.SetActive(hasIcon);
                // Collaboration features get a localized caption, pixel-perfect sizing, and a
                // light effect created at offset (0, -15).
                if (hasIcon && features[i].IconType == "collaboration")
                {
                    this.eventTextList[i].text = Localization.Get("Collaboration");
                    this.spriteList[i].MakePixelPerfect();
                    this.eventEffectList[i].effectName = "ui_event_icon_light";
                    this.eventEffectList[i].Create(new Vector3(0f, -15f));
                }
                ids[i] = features[i].id;
                this.spriteList[i].transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(this.spriteList[i].spriteName));
            }
            // The whole array is replaced, so ids from a longer earlier list do not survive.
            this.featureIds = ids;
        }
    }
}
