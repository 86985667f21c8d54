/*
 * Runs a dialog where the player turns a join limit on or off, picks its kind with radio buttons
 * (the kind's index selects entries in the per-kind tables below) and sets a min–max range on a
 * RangeSliderController, then hands the choice and an invite message to the OnComplete callback.
 * OnLoad restores the last choice from static fields. UpdateLimitParam rescales the slider for the
 * chosen kind, and UpdateSliderValue turns slider positions back into real values for the labels
 * and inputs. A slider position is a real value divided by a per-kind unit, so total power moves
 * in steps of 500.
 */
using System;
using System.Collections;
using System.Linq;
using App.Util;
using App.View.Common;
using App.Model.Master;
using BattleServer.Shared.Logic;
using UnityEngine;

namespace App.Controller.Chat {
    public class LevelLimitDialogController : DialogController {

        #region Serialize変数宣言

        [SerializeField]
        private RangeSliderController rangeSlider;

        [SerializeField]
        private TextView maxLevelLabel;

        [SerializeField]
        private TextView minLevelLabel;

        [SerializeField]
        private UIInput maxLevelInput;

        [SerializeField]
        private UIInput minLevelInput;

        [SerializeField]
        private TextView[] labelsOfButton;
        
        [SerializeField]
        private TextView minLevelTitleLabel;

        [SerializeField]
        private TextView maxLevelTitleLabel;

        [SerializeField]
        private BoxCollider[] inputs;

        [SerializeField]
        private UIButtonAnimation[] levenChangeButtons;

        [SerializeField]
        private UISprite[] RadioButton;

        [SerializeField]
        private TextView[] LimitTypeStatus;

        [SerializeField]
        private TextView[] LimitTypeMinLevelTitleLabel;

        [SerializeField]
        private TextView[] LimitTypeMaxLevelTitleLabel;

        [SerializeField]
        private UISprite checkMark;

        [SerializeField]
        private UIInput message;

        #endregion

        #region Private変数宣言

        /// <summary>
        /// Starts false and is not set by OnLoad, so the controls stay dimmed until
        /// ToggleEnableLimited runs; while false, confirming reports zeros.
        /// </summary>
        private bool enableLimit;

        /// <summary>
        /// Called as (limit type, min, max, message) with min and max in real units, not slider
        /// positions.
        /// </summary>
        private Action<int, int, int, string> onCompleteAction;

        /// <summary>
        /// Static so the choice survives closing and reopening the dialog; 0 means no kind has been
        /// chosen yet.
        /// </summary>
        private static int lastSelectedLimitType = 0;

        private static int lastSelectedMinLevel = 0;

        /// <summary>
        /// A value of 0 tells OnLoad that no range has been saved yet, which triggers seeding from
        /// the player's own status.
        /// </summary>
        private static int lastSelectedMaxLevel = 0;

        private int selectedLimitType = 0;

        /// <summary>
        /// Latest range in real units, written by UpdateSliderValue; confirming reports these
        /// values rather than the label text.
        /// </summary>
        private int sliderMaxLevel;
        private int sliderMinLevel;

        #endregion

        #region Public Method
        public override IEnumerator OnLoad(ControllerRequest request) {
            yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request));

            onCompleteAction = request.Get<Action<int, int, int, string>>("OnComplete");

            message.defaultText = string.Format(Localization.Get("OptionProfileNameMaxText"), message.characterLimit);
            message.value = request.Get<string>("Message");

            rangeSlider.onDraggingAction = UpdateSliderValue;


            // On the first open the dialog defaults to kind 1.
            if (lastSelectedLimitType == 0)
            {
                lastSelectedLimitType = 1; //0：未指定 1：レベル 2：総合力 3：レベルJOB
            }

            // selectedLimitType must be set before these two calls because both getters index
            // their tables with it; the saved max starts at the player's own value and the min at
            // the kind's floor.
            if (lastSelectedMaxLevel == 0) {
                selectedLimitType = lastSelectedLimitType;
                lastSelectedMaxLevel = GetSelectedLimitTypeOwnStatus();
                lastSelectedMinLevel = GetSelectedLimitTypeMinStatus();
            }
            selectedLimitType = lastSelectedLimitType;
            UpdateRadioButton();

            // Passing true restores the saved range instead of resetting it to the player's own
            // value.
            UpdateLimitParam(true);
        }

        /// <summary>
        /// Syncs every control with enableLimit and selectedLimitType. The per-kind label arrays
        /// are indexed by limit type, so only the element whose index equals selectedLimitType is
        /// shown, and null slots are skipped.
        /// </summary>
        private void UpdateViewStatus() {
            checkMark.enabled = enableLimit;
            rangeSlider.enableTouch = enableLimit;

            foreach (var levenChangeButton in levenChangeButtons) {
                levenChangeButton.enabled = enableLimit;
            }

            foreach (var input in inputs) {
                input.enabled = enableLimit;
            }

            foreach (var temp in LimitTypeMinLevelTitleLabel.Select((obj, index) => new { obj, index }).Where(temp => temp.obj != null)) {
                temp.obj.gameObject.SetActive(temp.index == selectedLimitType);
            }
            foreach (var temp in LimitTypeMaxLevelTitleLabel.Select((obj, index) => new { obj, index }).Where(temp => temp.obj != null)) {
                temp.obj.gameObject.SetActive(temp.index == selectedLimitType);
            }

            // The status text is shown or hidden through its parent object, so the whole group for
            // the other kinds disappears.
            foreach (var temp in LimitTypeStatus.Select((obj, index) => new { obj, index }).Where(temp => temp.obj != null)) {
                if (temp.index == selectedLimitType) {
                    temp.obj.transform.parent.gameObject.SetActive(true);
                    temp.obj.text = GetSelectedLimitTypeOwnStatus().ToString();  //少し冗長だが責務的に正しい
                } else {
                    temp.obj.transform.parent.gameObject.SetActive(false);
                }
            }

            // Labels are white while the limit is on and dim gray while it is off.
            if (enableLimit) {
                ChangeLabelFontColor(TextViewSetting.FontColor.White);
            } else {
                ChangeLabelFontColor(TextViewSetting.FontColor.DimGray);
            }
        }
        private void ChangeLabelFontColor(TextViewSetting.FontColor color) {
            ChangeRenderLabelFontColor(minLevelLabel, color);
            ChangeRenderLabelFontColor(maxLevelLabel, color);
            foreach (var buttonLabel in labelsOfButton) {
                ChangeRenderLabelFontColor(buttonLabel, color);
            }
            ChangeRenderLabelFontColor(minLevelTitleLabel, color);
            ChangeRenderLabelFontColor(maxLevelTitleLabel, color);

            foreach (var label in LimitTypeMinLevelTitleLabel.Where(temp => temp != null)) {
                ChangeRenderLabelFontColor(label, color);
            }
            foreach (var label in LimitTypeMaxLevelTitleLabel.Where(temp => temp != null)) {
                ChangeRenderLabelFontColor(label, color);
            }
        }

        /// <summary>
        /// Render is called after setting fontColor so the new color is drawn.
        /// </summary>
        private void ChangeRenderLabelFontColor(TextView objTextView, TextViewSetting.FontColor color) {
            objTextView.fontColor = color;
            objTextView.Render();
        }
        public void ToggleEnableLimited() {
            enableLimit = !enableLimit;
            UpdateViewStatus();
        }

        /// <summary>
        /// The dialog closes even when no callback was passed. With the limit off the callback gets
        /// 0, 0, 0 and the saved choice is left as it was. With it on, the choice is saved to the
        /// statics first, so the next open restores it.
        /// </summary>
        public void OnClickInviteButton()
        {
            if(onCompleteAction != null) {
                var inviteMessage = message.value.Trim();
                if (!enableLimit) {
                    onCompleteAction.Invoke(0, 0, 0, inviteMessage);
                } else {
                    lastSelectedLimitType = selectedLimitType;
                    lastSelectedMaxLevel = sliderMaxLevel;
                    lastSelectedMinLevel = sliderMinLevel;
                    onCompleteAction.Invoke(selectedLimitType, sliderMinLevel, sliderMaxLevel, inviteMessage);
                }
            }

            Close();
        }

        /// <summary>
        /// The chosen kind is read back as the index of the first active RadioButton after obj's
        /// "CheckMark" child is turned on, so that child has to be one of the RadioButton entries.
        /// If none is active, selectedLimitType keeps its value. Changing kind resets the range to
        /// the player's own value via UpdateLimitParam(false).
        /// </summary>
        public void OnClickRadio(GameObject obj) {
            foreach (var tmpObj in RadioButton.Where(tmpObj => tmpObj != null)) {
                tmpObj.transform.gameObject.SetActive(false);
            }

            obj.transform.Find("CheckMark").gameObject.SetActive(true);
            var objIndex = RadioButton.Select((tmpObj, index) => new { tmpObj, index }).Where(temp => temp.tmpObj != null)
                                      .FirstOrDefault(temp => temp.tmpObj.transform.gameObject.GetActive());
            if (objIndex != null) {
                selectedLimitType = objIndex.index;
            }
            
            UpdateLimitParam(false);
        }

        /// <summary>
        /// Turns on only the RadioButton whose index equals selectedLimitType.
        /// </summary>
        private void UpdateRadioButton()
        {
            foreach (var tmpObj in RadioButton.Select((obj, index) => new { obj, index }).Where(temp => temp.obj != null))
            {
                if (tmpObj.index == selectedLimitType)
                {
                    tmpObj.obj.transform.gameObject.SetActive(true);
                }
                else
                {
                    tmpObj.obj.transform.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Upper bound for each kind, read from the client config; index 0 has 0.
        /// </summary>
        private int GetSelectedLimitTypeMaxStatus() {
            int[] statusArray = {
                0,
                SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.battleCondition.max_level,
                SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.battleCondition.max_total_power,
                SingleMasterCacher<ConfigCacher, ClientConfig>.Instance().Config.battleCondition.max_total_job_level
            };
            var clampLimitType = Mathf.Clamp(selectedLimitType, 0, statusArray.Length);
            var ret =  statusArray[clampLimitType];
            return ret;
        }

        /// <summary>
        /// Digit count used as the input character limit: 150 gives log10 ≈ 2.18, floored to 2,
        /// plus 1, so 3 digits; 0 or less gives 1.
        /// </summary>
        private int GetSelectedLimitTypeMaxStatusDigit() {
            var maxStatus = GetSelectedLimitTypeMaxStatus();
            var ret = maxStatus <= 0 ? 1 : Mathf.FloorToInt(Mathf.Log10(maxStatus)) + 1;
            return ret;
        }

        /// <summary>
        /// Lowest selectable value for each kind.
        /// </summary>
        private int GetSelectedLimitTypeMinStatus() {
            int[] statusArray = {
                0,
                1,
                500,
                1
            };
            var clampLimitType = Mathf.Clamp(selectedLimitType, 0, statusArray.Length);
            var ret = statusArray[clampLimitType];
            return ret;
        }

        /// <summary>
        /// Real-value size of one slider step; a 0 entry is returned as 1 so ConvSliderValue never
        /// divides by zero.
        /// </summary>
        private int GetSelectedLimitTypeStatusValueUnit() {
            int[] statusArray = {
                0,
                1,
                500,
                1
            };
            var clampLimitType = Mathf.Clamp(selectedLimitType, 0, statusArray.Length);
            var ret = statusArray[clampLimitType];
            return ret > 0 ? ret : 1;
        }

        /// <summary>
        /// The player's own current value for each kind; it is the default max and the status text
        /// shown in UpdateViewStatus.
        /// </summary>
        private int GetSelectedLimitTypeOwnStatus() {
            int[] statusArray = {
                0,
                Global.UserService.OwnUser.CurrentJob.level,
                Global.UserService.OwnUser.CurrentJob.totalPower,
                Global.UserService.OwnUser.status.GetLevelSum()
            };
            var clampLimitType = Mathf.Clamp(selectedLimitType, 0, statusArray.Length);
            var ret = statusArray[clampLimitType];
            return ret;
        }

        /// <summary>
        /// maxNumber and minNumber are set before resultMaxValue and resultMinValue because the
        /// slider's setters clamp against them. For example, a total power max of 20000 gives 40
        /// slider positions.
        /// </summary>
        public void UpdateLimitParam(bool isSetLastSelectValue)
        {
            maxLevelInput.characterLimit = GetSelectedLimitTypeMaxStatusDigit();
            minLevelInput.characterLimit = GetSelectedLimitTypeMaxStatusDigit();
            rangeSlider.maxNumber = ConvSliderValue(GetSelectedLimitTypeMaxStatus());
            rangeSlider.minNumber = ConvSliderValue(GetSelectedLimitTypeMinStatus());

            if (isSetLastSelectValue) {
                rangeSlider.resultMaxValue = ConvSliderValue(lastSelectedMaxLevel);
                rangeSlider.resultMinValue = ConvSliderValue(lastSelectedMinLevel);
            } else {
                // Without a restore the range becomes floor to own value, for example min 1 and
                // max 37 for a level-37 player.
                rangeSlider.resultMaxValue = ConvSliderValue(GetSelectedLimitTypeOwnStatus());
                rangeSlider.resultMinValue = ConvSliderValue(GetSelectedLimitTypeMinStatus());
            }
            // updateMax defaults to true here, so if the max landed at or below the min, the min
            // is pulled below it.
            UpdateSliderValue();

            UpdateViewStatus();
        }

        /// <summary>
        /// Integer division truncates: total power 12345 / 500 = 24, which DeconvSliderValue turns
        /// back into 12000, so shown values snap down to multiples of the unit.
        /// </summary>
        private int ConvSliderValue(int value) {
            return value / GetSelectedLimitTypeStatusValueUnit();
        }

        private int DeconvSliderValue(int value) {
            return value * GetSelectedLimitTypeStatusValueUnit();
        }

        /// <summary>
        /// Reads the label text in real units, converts it to slider units and lets the slider
        /// setter clamp it; the max wins a collision with the min.
        /// </summary>
        public void UpdateMaxSliderValueByInput() {
            int val = rangeSlider.maxNumber;
            int.TryParse(maxLevelLabel.text, out val);
            rangeSlider.resultMaxValue = ConvSliderValue(val);
            UpdateSliderValue();
        }

        /// <summary>
        /// Same for the min; passing false makes the min win a collision, so the max is pushed
        /// above it.
        /// </summary>
        public void UpdateMinSliderValueByInput() {
            int val = rangeSlider.minNumber;
            int.TryParse(minLevelLabel.text, out val);
            rangeSlider.resultMinValue = ConvSliderValue(val);
            UpdateSliderValue(false);
        }

        /// <summary>
        /// Also serves as the slider's drag callback (set in OnLoad), with updateMax telling which
        /// thumb moved. The slider enforces its ordering first, then both results are converted
        /// back to real units, so after each call the labels, inputs and sliderMin/MaxLevel hold
        /// the same numbers.
        /// </summary>
        public void UpdateSliderValue(bool updateMax = true) {
            //スライダーのバーを動かす
            rangeSlider.UpdateSliderValue(updateMax);

            //レベル上限、下限の画面表示を更新する
            sliderMaxLevel = DeconvSliderValue(rangeSlider.resultMaxValue);
            sliderMinLevel = DeconvSliderValue(rangeSlider.resultMinValue);
            maxLevelLabel.text = sliderMaxLevel.ToString();
            minLevelLabel.text = sliderMinLevel.ToString();
            maxLevelInput.value = maxLevelLabel.text;
            minLevelInput.value = minLevelLabel.text;
        }
        #endregion
    }
}
