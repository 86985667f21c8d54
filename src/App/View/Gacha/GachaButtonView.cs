/*
 * Renders one gacha purchase button from a PayInfo. UpdateWidget resets every optional piece
 * through Init, writes the cost, then dispatches on the pay type to a Set*Button method that
 * switches on only what that type needs. Orb buttons on a step-up gacha go through
 * SetStepupButton, while other orb, ticket and direct buttons share SetCommonData for the
 * single/plural and once-more badges. Pay-orb and step-up buttons end in SetRemain, which greys
 * the button and shows a countdown while no pulls remain and the next date is still ahead of
 * server time. Several steps read the current gacha from the active GachaTopPanelController, so
 * the view assumes that panel is showing.
 */
using System;
using UnityEngine;
using App.Model.Feature;
using App.View.Common;

namespace App.View.Gacha
{
    public class GachaButtonView : ListViewBase
    {
        /// <summary>
        /// X offset of the "Gacha" child inside stepOncemoreObject when payInfo.count is below 10;
        /// stepGachaPositionPlural is used at 10 or more.
        /// </summary>
        private const float stepGachaPositionOnce = -36f;
        private const float stepGachaPositionPlural = -11f;
        /// <summary>
        /// Y offset of the "Step" child when payInfo.mileage is zero or less;
        /// stepGachaTextPositionRera is used when mileage is positive.
        /// </summary>
        private const float stepGachaTextPosition = 0f;
        private const float stepGachaTextPositionRera = 14f;

        /// <summary>
        /// Widgets tinted together: Init resets them to white, and SetRemain dims them to grey
        /// (120, 120, 120) when the button is locked.
        /// </summary>
        [SerializeField]
        private UIWidget[] sprites;

        [SerializeField]
        private UISprite background;
        [SerializeField]
        private UISprite backgroundTimeSale;
        [SerializeField]
        private GameObject pluralObject;
        [SerializeField]
        private GameObject oncemoreObject;
        [SerializeField]
        private GameObject stepOncemoreObject;
        [SerializeField]
        private UISprite stepNum;
        [SerializeField]
        private UISprite stepCount;
        [SerializeField]
        private GameObject pluralOncemoreObject;
        [SerializeField]
        private GameObject timesaleObject;
        [SerializeField]
        private GameObject payMarkObject;
        [SerializeField]
        private UISprite ticketIcon;
        [SerializeField]
        private UISprite orbIcon;
        [SerializeField]
        private TextView amount;
        [SerializeField]
        private TextView batsuMark;
        [SerializeField]
        private TextView nextTime;
        /// <summary>
        /// Shown only for direct pay buttons, together with turning off the tap animation.
        /// </summary>
        [SerializeField]
        private GameObject disabledMask;

        /// <summary>
        /// ガチャ情報.
        /// </summary>
        /// <value>The pay info.</value>
        public PayInfo payInfo { get; private set; }

        public override void UpdateView()
        {

        }

        public override void UpdateWidget (App.Model.ModelBase model)
        {
            // base.UpdateWidget is skipped for a null model, but payInfo is read right after the
            // cast, so callers must pass a PayInfo.
            if(model != null)
            {
                base.UpdateWidget (model);
            }

            payInfo = model as PayInfo;

            // Init must run before the pay-type branch. Each branch only switches objects on and
            // relies on Init to hide whatever an earlier call left active.
            Init();

            amount.text = payInfo.needAmount.ToString();

            switch (payInfo.type) {
            case App.Model.Feature.Gacha.PayType.orb:
                SetOrbButton();
                break;
            case App.Model.Feature.Gacha.PayType.ticket:
                SetTicketButton ();
                break;
            case App.Model.Feature.Gacha.PayType.pay_orb:
                SetPayOrbButton ();
                break;
            case App.Model.Feature.Gacha.PayType.direct:
                SetDirectButton ();
                break;
            // Unknown pay types keep every optional piece hidden and show only the amount.
            default:
                break;
            }

            // Scale is set to 0.9 on every update, so any scale applied to the object beforehand
            // is overwritten.
            transform.localScale = new Vector3 (0.9f, 0.9f, 0.9f);
        }

        private void Init()
        {
            //スプライト反映色をもとに戻す
            foreach (var sprite in sprites)
            {
                sprite.color = Color.white;
            }

            //Buttonアニメーション有効化
            GetComponent<UIButtonAnimation>().enabled = true;

            //色戻す
            this.amount.SetTextColor (TextViewSetting.FontColor.White);
            this.batsuMark.SetTextColor (TextViewSetting.FontColor.White);

            // stepNum and stepCount are not reset here; only SetStepupButton rewrites them.
            ticketIcon.gameObject.SetActive(false);
            orbIcon.gameObject.SetActive(false);
            background.gameObject.SetActive(false);
            backgroundTimeSale.gameObject.SetActive(false);
            pluralObject.SetActive(false);
            oncemoreObject.SetActive(false);
            pluralOncemoreObject.SetActive(false);
            payMarkObject.SetActive(false);
            timesaleObject.SetActive(false);
            nextTime.gameObject.SetActive(false);
            stepOncemoreObject.SetActive(false);
            disabledMask.SetActive (false);
        }

        /// <summary>
        /// Direct purchase shows the current gacha's ticket image, then covers the button with
        /// disabledMask and turns off the tap animation, so it displays as not pressable.
        /// </summary>
        private void SetDirectButton()
        {
            ticketIcon.gameObject.SetActive(true);
            var nowPanel = Global.SceneManager.GetCurrentPanel () as Controller.Gacha.GachaTopPanelController;
            var ticketImage = nowPanel.currentGacha.ticketImage;
            // The atlas is resolved from the image name through an Item master instance before the
            // sprite name is assigned to it.
            var atlas = new App.Model.Master.Item ().GetAtlas (ticketImage);
            ticketIcon.atlas = atlas;
            ticketIcon.spriteName = ticketImage;

            this.SetCommonData ();

            this.disabledMask.SetActive (true);

            GetComponent<UIButtonAnimation>().enabled = false;
        }

        private void SetOrbButton()
        {
            orbIcon.gameObject.SetActive(true);
            var nowPanel = Global.SceneManager.GetCurrentPanel () as Controller.Gacha.GachaTopPanelController;
            // Step-up gachas use their own layout and lock logic instead of the shared
            // single/plural badges.
            if(nowPanel.currentGacha.IsStepupGacha)
            {
                SetStepupButton();
            }
            else
            {
                this.SetCommonData ();
            }
        }

        private void SetTicketButton()
        {
            ticketIcon.gameObject.SetActive(true);
            var nowPanel = Global.SceneManager.GetCurrentPanel () as Controller.Gacha.GachaTopPanelController;
            var atlas = new App.Model.Master.Item ().GetAtlas (nowPanel.currentGacha.ticketImage);
            ticketIcon.atlas = atlas;
            ticketIcon.spriteName = nowPanel.currentGacha.ticketImage;

            this.SetCommonData ();
        }

        private void SetCommonData()
        {
            background.gameObject.SetActive(true);
            // The plural once-more badge needs both a count above 1 and the oncemore flag. The
            // single once-more badge at the end needs a count of exactly 1. With a count of 0,
            // neither badge nor pluralObject is shown.
            pluralOncemoreObject.SetActive (payInfo.count > 1 && payInfo.oncemore);

            if (payInfo.count > 1) { 
                pluralObject.SetActive (true);
                var star4 = pluralObject.transform.Find ("Star4").gameObject;
                var nowPanel = Global.SceneManager.GetCurrentPanel () as Controller.Gacha.GachaTopPanelController;
                // The Star4 child of the plural badge is shown only when the current gacha has a
                // decision_rarity above 0.
                star4.SetActive (nowPanel.currentGacha.decision_rarity > 0);
            } 
            else
            {
                pluralObject.SetActive (false);
            }
            pluralObject.SetActive (payInfo.count > 1);
            if (pluralObject.activeSelf)
            {
                var star4 = pluralObject.transform.Find ("Star4").gameObject;
                var nowPanel = Global.SceneManager.GetCurrentPanel () as Controller.Gacha.GachaTopPanelController;
                star4.SetActive (nowPanel.currentGacha.decision_rarity > 0);
            }
            oncemoreObject.SetActive (payInfo.count == 1 && payInfo.oncemore);
        }

        /// <summary>
        /// Time-sale orb button: shows the sale background, pay mark, time-sale tag and once-more
        /// badge. SetRemain may then hide the pay mark and tag again and lock the button.
        /// </summary>
        private void SetPayOrbButton()
        {
           
         
            nextTime.gameObject.SetActive(false);
            GetComponent<UIButtonAnimation>().enabled = true;

          
            payMarkObject.SetActive(true);
            timesaleObject.SetActive(true);

            orbIcon.gameObject.SetActive(true);
            backgroundTimeSale.gameObject.SetActive(true);
            oncemoreObject.SetActive (true);
            SetRemain();
        }

        private void SetStepupButton()
        {
            background.gameObject.SetActive (true);

            // The step once-more group is shown only while pulls remain, and its child positions
            // are adjusted only while it is visible.
            stepOncemoreObject.SetActive((payInfo.remainCount > 0));

            if (stepOncemoreObject.activeSelf)
            {
                Transform gachaTransform = stepOncemoreObject.transform.Find ("Gacha");
                // Example: a count of 10 puts "Gacha" at x = -11 and a count of 1 puts it at x =
                // -36. The y value is kept and z is forced to 0.
                gachaTransform.localPosition = new Vector3 (payInfo.count >= 10 ? stepGachaPositionPlural : stepGachaPositionOnce, gachaTransform.localPosition.y, 0);
                Transform stepTransform = stepOncemoreObject.transform.Find ("Step");
                if (payInfo.mileage > 0) {
                    stepTransform.localPosition = new Vector3 (stepTransform.localPosition.x, stepGachaTextPositionRera, 0);
                } else {
                    stepTransform.localPosition = new Vector3 (stepTransform.localPosition.x, stepGachaTextPosition, 0);
                }
            }

            // A count of 11 reuses the 10 sprite, so 11 gives "gacha_10" and 5 gives "gacha_5".
            // MakePixelPerfect then resizes the sprite to its new image.
            stepCount.spriteName = string.Format ("gacha_{0}",payInfo.count == 11 ? payInfo.count-1 : payInfo.count);
            stepCount.MakePixelPerfect ();

            // The step number is zero-padded to two digits, so step 3 becomes "gacha_step_03".
            stepNum.spriteName = string.Format("gacha_step_{0}",payInfo.step.ToString ("00"));

            this.SetRemain ();
        }

        private void SetRemain()
        {
            // Nothing is locked while pulls remain, or, by the next check, once nextDate is at or
            // before server time.
            if (payInfo.remainCount > 0)
            {
                return;
            }

            TimeSpan diff = payInfo.nextDate - App.Service.HttpClient.ServerTimeNow;

            if (diff <= TimeSpan.Zero) 
            {
                return;
            }

            nextTime.gameObject.SetActive(true);
            GetComponent<UIButtonAnimation>().enabled = false;
            // Over one hour, whole hours are shown truncated, so 2h40m gives 2. Otherwise the
            // minutes component is shown with a floor of 1, so 45m20s gives 45 and 30s gives 1.
            if (diff.TotalHours > 1) 
            {
                nextTime.text = string.Format (Localization.Get ("PayOrbGachaPeriodHour"), (int)diff.TotalHours);
            }
            else 
            {
                nextTime.text = string.Format (Localization.Get ("PayOrbGachaPeriodMinute"), (diff.Minutes < 1 ? 1 : diff.Minutes));
            }

            //スプライト反映色を120に下げる
            foreach (var sprite in sprites)
            {
                sprite.color = new Color32(120, 120, 120, 255);
            }

            //色使えない
            this.amount.SetTextColor (TextViewSetting.FontColor.DimGray);
            this.batsuMark.SetTextColor (TextViewSetting.FontColor.DimGray);

            // The sale markers stay hidden while the button is locked. Init and SetPayOrbButton
            // set them again on the next update.
            payMarkObject.SetActive(false);
            timesaleObject.SetActive(false);
        }
    }
}
