using App.Controller.Chat;
using App.Util;
using App.View.Common.Button;
using UnityEngine;

namespace App.Model.Chat
{
    /// <summary>
    /// One row of the open chat channel list.
    /// </summary>
    public class ChatOpenChannelItemModel : ModelBase
    {
        public int channelIndex;
        // A localization key describing the channel, or empty.
        public string label;
        public OpenChatTabController tabController;
    }
}

namespace App.View.Common
{
    using App.Model.Chat;

    /// <summary>
    /// One open chat channel in the channel list; the channel the user is in is marked and cannot
    /// be clicked.
    /// </summary>
    public class ChatOpenChannelItem : ListViewBase
    {
        [SerializeField]
        private TextView channelName;
        [SerializeField]
        private TextView about;
        [SerializeField]
        private GameObject currentMark;
        [SerializeField]
        private ButtonBase button;

        private ChatOpenChannelItemModel item;

        public override void UpdateWidget(App.Model.ModelBase model)
        {
            base.UpdateWidget(model);
            item = model as ChatOpenChannelItemModel;
            channelName.text = item.channelIndex.ToString();
            about.text = string.IsNullOrEmpty(item.label) ? string.Empty : Localization.Get(item.label);
        }

        public void UpdateStatus(int currentChannelIndex)
        {
            bool isCurrent = item != null && item.channelIndex == currentChannelIndex;
            currentMark.SetActive(isCurrent);
            button.buttonEnabled = !isCurrent;
        }

        public void OnClickButton()
        {
            CoroutineWrapper.BeginCoroutine(item.tabController.OnClickChannelItem(item.channelIndex), item.tabController);
        }
    }
}
