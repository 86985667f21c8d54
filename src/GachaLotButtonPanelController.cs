/*
 * Chooses which draw buttons a gacha screen shows and fills them from the gacha's payment options.
 * InitializeContents picks a helper by gacha kind; each helper takes the first matching entry of
 * payInfos for single, ticket, eleven-draw or direct payment and passes them to InitializeInfo.
 * That method hides every button, then shows one single-draw button by priority and, if given, one
 * eleven-draw button.
 */
using UnityEngine;
using App.Model.Feature;
using System.Linq;


public class GachaLotButtonPanelController : MonoBehaviour
{
    public GachaLotButtonPanel limited;
    public GachaLotButtonPanel single;
    public GachaLotButtonPanel medal;
    public GachaLotButtonPanel eleven;
    public GachaLotButtonPanel elevenMedal;
    public GachaLotButtonPanel direct;
    public GachaLotButtonPanel step;
    public Image_NGUI medalButtonTitle;
    public Image_NGUI directButtonTitle;
    public Image_NGUI singleButtonTitle;
    public Image_NGUI singleButtonStepNum;
    /// <summary>
    /// Shown only when decision_rarity is above 0, set by the weapon, armor, anima and job paths.
    /// </summary>
    public GameObject[] confirmRare4Icon;
    public GameObject[] stepCountLabels;

    void SetStepButtonTitle(int num, int count)
    {
        foreach(var label in stepCountLabels)
        {
            // Only the label named label_{count} stays active; e.g. count 2 leaves only "label_2"
            // visible.
            label.SetActive(label.name == string.Format("label_{0}", count));
        }
        // The step number becomes a two-digit sprite name, e.g. step 3 gives "gacha_step_03";
        // MakePixelPerfect then resizes the image to that sprite.
        singleButtonStepNum.UpdateSprite(string.Format("gacha_step_{0}", num.ToString("00")));
        singleButtonStepNum.MakePixelPerfect();
    }

    /// <summary>
    /// Each flag chooses whether that button's title image gets the new sprite; all three default
    /// to true.
    /// </summary>
    void SetButtonTitle(string title, bool singleChange = true, bool medalChange = true, bool directChange = true)
    {
        if (singleChange)
        {
            singleButtonTitle.UpdateSprite(title);
            singleButtonTitle.MakePixelPerfect();
        }
        if (medalChange)
        {
            medalButtonTitle.UpdateSprite(title);
            medalButtonTitle.MakePixelPerfect();
        }
        if (directChange)
        {
            directButtonTitle.UpdateSprite(title);
            directButtonTitle.MakePixelPerfect();
        }
    }

    public void InitializeContents(Gacha gacha)
    {
        // The checks run in this order and the first true flag wins, so a gacha with several kind
        // flags takes the earliest branch; weapon and armor share one helper, as do anima and job.
        if (gacha.IsWeaponGacha)
        {
            InitializeWeaponOrArmor(gacha);
        }
        else if (gacha.IsArmorGacha)
        {
            InitializeWeaponOrArmor(gacha);
        }
        else if (gacha.IsAnimaGacha)
        {
            InitializeJob(gacha);
        }
        else if (gacha.IsJobGacha)
        {
            InitializeJob(gacha);
        }
        else if (gacha.IsStepupGacha)
        {
            InitializeToStep(gacha);
            // Runs after InitializeToStep so the step button shows gacha.payInfo's step and count.
            SetStepButtonTitle(gacha.payInfo.step, gacha.payInfo.count);
        }
        else if (gacha.IsStartDashGacha)
        {
            InitializeStartDash(gacha);
        }
        else
        {
            InitializeToSingle(gacha);
        }
    }

    void InitializeWeaponOrArmor(Gacha gacha)
    {
        var direct = gacha.payInfos.FirstOrDefault(a => a.type == Gacha.PayType.direct);
        var limited = gacha.payInfos.FirstOrDefault(a => a.type == Gacha.PayType.pay_orb);
        var single = gacha.payInfos.FirstOrDefault(a => a.type == Gacha.PayType.orb && a.count == 1);
        var ticket = gacha.payInfos.FirstOrDefault(a => a.type == Gacha.PayType.ticket && a.count == 1);
        // Matches any payment type with count 11; the first such entry in payInfos order is used.
        var eleven = gacha.payInfos.FirstOrDefault(a => a.count == 11);

        if(confirmRare4Icon.Length > 0)
        {
            foreach(var obj in confirmRare4Icon)
            {
                obj.SetActive(gacha.decision_rarity > 0);
            }
        }

        // Only this helper changes the limited panel; it is shown just when a pay_orb option
        // exists, and other kinds leave its state unchanged.
        if (limited == null)
        {
            this.limited.gameObject.SetActive(false);
        }
        else
        {
            this.limited.InitializeContentToPayOrb(limited);
            this.limited.gameObject.SetActive(true);
        }
            
        InitializeInfo(gacha, single, ticket, eleven, direct);
    }

    void InitializeStartDash(Gacha gacha)
    {
        var direct = gacha.payInfos.FirstOrDefault(a => a.type == Gacha.PayType.direct);
        var single = gacha.payInfos.FirstOrDefault(a => a.type == Gacha.PayType.orb && a.count == 1);
        var ticket = gacha.payInfos.FirstOrDefault(a => a.type == Gacha.PayType.ticket && a.count == 1);
        // The eleven-draw button appears only when enough stock remains; e.g. stockAmount 10 with
        // count 11 gives null and no eleven button.
        var eleven = gacha.payInfos.FirstOrDefault(a => a.count == 11 && a.stockAmount >= a.count);
        InitializeInfo(gacha, single, ticket, eleven, direct);
    }

    void InitializeJob(Gacha gacha)
    {
        var limited = gacha.payInfos.FirstOrDefault(a => a.type == Gacha.PayType.direct);
        var single = gacha.payInfos.FirstOrDefault(a => a.type == Gacha.PayType.orb && a.count == 1);
        var medal = gacha.payInfos.FirstOrDefault(a => a.type == Gacha.PayType.ticket && a.count == 1);
        var eleven = gacha.payInfos.FirstOrDefault(a => a.count == 11);

        if(confirmRare4Icon.Length > 0)
        {
            foreach(var obj in confirmRare4Icon)
            {
                obj.SetActive(gacha.decision_rarity > 0);
            }
        }
        // The direct option goes in as directInfo and the count-1 ticket option as ticketInfo.
        InitializeInfo(gacha, single, medal, eleven, limited);
    }

    void InitializeInfo(
        Gacha gacha, 
        PayInfo singleInfo, 
        PayInfo ticketInfo, 
        PayInfo elevenInfo = null, 
        PayInfo directInfo = null, 
        PayInfo stepInfo = null)
    {

		if (step != null)
			step.gameObject.SetActive (false);

        // Every button is hidden first so panels from a previously shown gacha do not stay
        // visible.
        single.gameObject.SetActive(false);
        medal.gameObject.SetActive(false);
        eleven.gameObject.SetActive(false);
        elevenMedal.gameObject.SetActive(false);
        direct.gameObject.SetActive(false);

        // At most one single-draw button appears, chosen in the order ticket, orb single, step,
        // direct; e.g. a gacha with both a ticket and an orb option shows only the ticket button.
        if(ticketInfo != null)
        {
            medal.gameObject.SetActive(true);
            medal.InitializeContentToTicket(ticketInfo, gacha.ticketImage);
        } else if(singleInfo != null) {
            single.gameObject.SetActive(true);
            single.InitializeContent(singleInfo);
        }else if(stepInfo != null) {
            step.gameObject.SetActive(true);
            step.InitializeContentToStep(stepInfo);
        } else if (directInfo != null) {
            direct.gameObject.SetActive(true);
            direct.InitializeContent(directInfo);
        } 

        if(elevenInfo == null) {
            return;
        }

        // Orb eleven-draws use the eleven panel; any other type, such as ticket, uses elevenMedal
        // with the gacha's ticket image.
        if(elevenInfo.type == Gacha.PayType.orb)
        {
            eleven.gameObject.SetActive(true);
            eleven.InitializeContent(elevenInfo);
        }
        else
        {
            elevenMedal.gameObject.SetActive(true);
            elevenMedal.InitializeContentToTicket(elevenInfo, gacha.ticketImage);
        }
    }

    void InitializeToSingle(Gacha gacha)
    {
        var direct = gacha.payInfos.FirstOrDefault(a => a.type == Gacha.PayType.direct);
        var single = gacha.payInfos.FirstOrDefault(a => a.type == Gacha.PayType.orb && a.count == 1);
        var ticket = gacha.payInfos.FirstOrDefault(a => a.type == Gacha.PayType.ticket && a.count == 1);
        // No eleven-draw info is passed, so InitializeInfo returns after the single-draw button.
        InitializeInfo(gacha, single, ticket, directInfo: direct);
    }

    void InitializeToStep(Gacha gacha)
    {
        // The first orb option of any count becomes the step option; with single, ticket and
        // direct left null, the step button is the only one shown.
        var orb = gacha.payInfos.FirstOrDefault(a => a.type == Gacha.PayType.orb);
        InitializeInfo(gacha, null, null, stepInfo: orb);
    }
}
