/*
 * Connects the global loading indicator to the ControllerAnimation interface in reverse. Showing
 * the panel hides the indicator of the chosen type, and hiding the panel shows it with localized
 * transmitting text, or no text for Tips.
 */
using System;
using App.View.Common.Animation;
using Sy.Util;
using App.View.Common;
using App.Util;

namespace App.View.Animation
{
    public class PanelAnimation : ControllerAnimation
    {
		/// <summary>
		/// アニメータイプ
		/// </summary>
		/// <remarks>
		///	後から増えると困るので、増えそうなら指定をはじめに戻すか、システムを立て直すか
		///	何かしら対応してください。
		/// </remarks>
		public Indicator.Type type;
		public override void Show (Action complete)
        {
            Indicator.Hide(type,true, complete);
        }
		
        public override void Hide (Action complete)
        {
			Indicator.Show(type,type == Indicator.Type.Tips ? string.Empty : Localization.Get("Transmitting"), true, complete);
        }
    }
}
