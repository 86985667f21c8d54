/*
 * Lets the user choose how many of an item to sell, from 0 to maxNumber, showing the count, total
 * price and an optional slider. The current count is kept only as the text of sellNumberLabel.
 * Each method parses that text, changes it, syncs the slider and calls Reset, which recomputes the
 * price and button states and raises onChangeNumber. OnClickSell sends the count to the controller
 * with SendMessage, using the configurable method name.
 */
using App.View.Common;
using App.View.Common.Button;
using System;
using UnityEngine;

namespace App.View
{
  public class SellNumberSelectView : ViewBase
  {
    [SerializeField]
    TextView sellNumberLabel;

    [SerializeField]
    TextView maxNumberLabel;

    [SerializeField]
    TextView sellLupiLabel;

    [SerializeField]
    ButtonBase btnSell;

    [SerializeField]
    string method = "OnClickSell";

    [SerializeField]
    ButtonBase btnPlus;

    [SerializeField]
    ButtonBase btnMinus;

    [SerializeField]
    UISlider slider;

    int sellLupi;

    int maxNumber;

    [HideInInspector]
    public Action onChangeNumber;

    /// <summary>
    /// Starts at a count of 1. Example: maxNumber 4 puts the slider at 0.25.
    /// </summary>
    public void SetData(int sellLupi, int maxNumber)
    {
      this.sellLupi = sellLupi;
      this.maxNumber = maxNumber;

      if (maxNumberLabel != null)
        maxNumberLabel.text = maxNumber.ToString();

      if (slider != null)
      {
        slider.value = 1f / maxNumber;
      }

      sellNumberLabel.text = 1.ToString();
      Reset();
    }

    public void Reset()
    {
      var number = int.Parse(sellNumberLabel.text);
      // Example: a count of 3 at 120 lupi each shows 360.
      sellLupiLabel.text = number == 0 ? "0" : (number * sellLupi).ToString();

      btnSell.buttonEnabled = number > 0;

      if (onChangeNumber != null)
        onChangeNumber();

      // Without a plus button only the sell button is updated; when btnPlus is set, btnMinus is
      // used too.
      if (btnPlus == null)
        return;

      btnPlus.buttonEnabledStatus = number < maxNumber;
      btnMinus.buttonEnabledStatus = number > 0;

    }

    public void PlusNumber()
    {
      var number = int.Parse(sellNumberLabel.text);
      // The plus and minus handlers stop at maxNumber and 0 and keep the slider at count divided
      // by maxNumber.
      if (number == maxNumber)
        return;

      sellNumberLabel.text = (number + 1).ToString();
      if (slider != null)
      {
        slider.value = (number + 1) / (float)maxNumber;
      }

      Reset();
    }

    public void MinusNumber()
    {
      var number = int.Parse(sellNumberLabel.text);
      if (number == 0)
        return;

      sellNumberLabel.text = (number - 1).ToString();
      if (slider != null)
      {
        slider.value = (number - 1) / (float)maxNumber;
      }

      Reset();
    }

    public void OnClickSell()
    {
      var number = int.Parse(sellNumberLabel.text);
      GetController().SendMessage(method, number);
    }

    public void OnValueChange()
    {
      // Rounds to the nearest whole count and snaps the slider to that step. Example: maxNumber 4
      // and slider 0.6 give round(2.4) = 2 and slider 0.5. A whole float prints as "2", so the
      // int.Parse in Reset accepts it.
      float number = Mathf.RoundToInt(maxNumber * slider.value);
      sellNumberLabel.text = number.ToString();

      if (slider != null)
      {
        slider.value = number / maxNumber;
      }
      Reset();
    }
  }
}
