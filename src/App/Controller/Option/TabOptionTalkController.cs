using System;
using System.Collections;
using App.View.Common;

namespace App.Controller.Option
{
    /// <summary>
    /// A tab of the talk option dialog (phrases, auto talk): the list it edits, whether it holds
    /// unsaved changes, and how it saves and resets them. resetTitle is the localization key of
    /// the reset confirmation.
    /// </summary>
    public abstract class TabOptionTalkController : TabController
    {
        public ScrollView scrollView;

        public string resetTitle;

        protected OptionTalkController parentDialogController
        {
            get { return GetParentController<OptionTalkController>(); }
        }

        public abstract bool IsChanged();

        public abstract IEnumerator ToReset();

        /// <summary>
        /// Called by each tab after it has sent its changes.
        /// </summary>
        public virtual IEnumerator ToSave(Action callback = null)
        {
            if (callback != null)
            {
                callback();
            }
            yield break;
        }
    }
}
