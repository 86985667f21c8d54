using UnityEngine;
using UnityEngine.UI;
using App.Model.Feature;
using App.Util;
using App.Controller.Gacha;

/// <summary>
/// Root of the uGUI gacha top ("gacha_top" in the gacha resources), under the GachaTopPanel: the
/// header, the back button, the panel of the shown gacha and the description of the chosen prize.
/// </summary>
public class GachaTopController : MonoBehaviour
{
    [SerializeField]
    private GachaPanelController gachaPanelController;

    [SerializeField]
    private GameObject buttonBack;

    [SerializeField]
    private Text orb;

    [SerializeField]
    private Text payOrb;

    [SerializeField]
    private GachaViewCommentaryController commentary;

    [SerializeField]
    private GachaViewCommentaryController skillCommentary;

    public GachaPanelController GachaPanelController { get { return gachaPanelController; } }

    public GameObject ButtonBack { get { return buttonBack; } }

    /// <summary>
    /// Shows the chosen prize in the description; weapon and anima prizes also show their skill.
    /// </summary>
    public GachaContents CurrentContents
    {
        set
        {
            skillCommentary.gameObject.SetActive(!(value is ArmorGachaContents));
            if (value is WeaponGachaContents)
            {
                commentary.InitializeWeaponContent(value as WeaponGachaContents, false);
                skillCommentary.InitializeSkillContent(value as WeaponGachaContents);
            }
            else if (value is AnimaGachaContents)
            {
                commentary.InitializeAnimaContent(value as AnimaGachaContents, false);
                skillCommentary.InitializeSkillContent(value as AnimaGachaContents);
            }
            else
            {
                commentary.InitializeArmorContents(value as ArmorGachaContents, false);
            }
        }
    }

    /// <summary>
    /// Shows the gacha with gachaId from the loaded list, or the first one when no gacha has that
    /// id (0 asks for none in particular).
    /// </summary>
    public void Initialize(int gachaId)
    {
        var gachas = App.Global.GachaService.gachas;
        var gacha = System.Array.Find(gachas, a => a.id == gachaId) ?? gachas[0];
        gachaPanelController.Initialize(gacha);

        GachaContents first = FirstContents(gacha);
        if (first != null)
        {
            CurrentContents = first;
        }
        UpdateHeader();
    }

    static GachaContents FirstContents(Gacha gacha)
    {
        if (gacha.weapon != null && gacha.weapon.Length > 0) return gacha.weapon[0];
        if (gacha.guard != null && gacha.guard.Length > 0) return gacha.guard[0];
        if (gacha.anima != null && gacha.anima.Length > 0) return gacha.anima[0];
        return null;
    }

    public void UpdateHeader()
    {
        var user = App.Global.UserService.OwnUser;
        orb.text = user.orb.ToString();
        payOrb.text = user.privacyData.pay_orb.ToString();
    }

    /// <summary>
    /// The tutorial draws its gacha at once with the shown pay option, without the confirm dialog.
    /// </summary>
    public void OnClickTutorialGacha()
    {
        var panel = App.Global.SceneManager.GetCurrentPanel() as GachaTopPanelController;
        CoroutineWrapper.BeginCoroutine(panel.OnClickGacha(gachaPanelController.GachaContent.payInfo), panel);
    }

    /// <summary>
    /// The back button's tap: the top panel goes back to the quest top.
    /// </summary>
    public void ReturnOnClick()
    {
        (App.Global.SceneManager.GetCurrentPanel() as GachaTopPanelController).ReturnOnClick();
    }

    /// <summary>
    /// Back from the result dialog, which hid the top: shows it again with the new balances.
    /// </summary>
    public void ResumeGachaTop()
    {
        gameObject.SetActive(true);
        UpdateHeader();
    }

    /// <summary>
    /// The panel instantiates a new top on every load, so the old one goes with the panel.
    /// </summary>
    public void Unload()
    {
        Destroy(gameObject);
    }
}
