using System;
using UnityEngine;
using App.Model.Feature;
using App.Util;
using App.Controller;
using App.Controller.Gacha;

/// <summary>
/// The shown gacha on the uGUI gacha top: its banners and lot buttons, and the confirm or
/// purchase step before a draw.
/// </summary>
public class GachaPanelController : MonoBehaviour
{
    [SerializeField]
    private GachaBannerView bannerView;

    [SerializeField]
    private GachaLotButtonPanelController lotButtonPanel;

    [SerializeField]
    private GameObject buttonSingle;

    public Gacha GachaContent { get; private set; }

    public GameObject ButtonSingle { get { return buttonSingle; } }

    GachaTopPanelController TopPanel
    {
        get { return App.Global.SceneManager.GetCurrentPanel() as GachaTopPanelController; }
    }

    public void Initialize(Gacha gacha)
    {
        GachaContent = gacha;
        CoroutineWrapper.BeginCoroutine(bannerView.Initialize(gacha), this);
        lotButtonPanel.InitializeContents(gacha);
    }

    /// <summary>
    /// Takes the shown gacha again from the list just loaded, found by its id, and redraws it.
    /// </summary>
    public void ReloadGacha()
    {
        int id = GachaContent.id;
        Initialize(Array.Find(App.Global.GachaService.gachas, a => a.id == id));
    }

    /// <summary>
    /// A lot button's tap: the pay option its panel shows goes to the top panel, as its pay buttons send theirs.
    /// </summary>
    public void OnClickLot(GachaLotButtonPanel lot)
    {
        var panel = TopPanel;
        if (lot.payInfo.type == Gacha.PayType.direct)
        {
            OnClickDirectGachaButton();
            return;
        }
        CoroutineWrapper.BeginCoroutine(lot.payInfo.type == Gacha.PayType.orb ? panel.OnClickOrbButton(lot.payInfo) : panel.OnClickOtherButton(lot.payInfo), panel);
    }

    /// <summary>
    /// Asks before a draw paid with orbs or tickets; OK starts the draw on the top panel.
    /// </summary>
    public void ShowOrbGachaConfirmDialog(string title, PayInfo payInfo)
    {
        var panel = TopPanel;
        Action process = () =>
        {
            CoroutineWrapper.BeginCoroutine(panel.OnClickGacha(payInfo), panel);
        };
        var request = ControllerRequest.Create("payinfo", payInfo, "ticketImage", GachaContent.ticketImage, "title", title, "process", process);
        CoroutineWrapper.BeginCoroutine(App.Global.SceneManager.ShowDialog(SceneManager.Prefabs.OrbGachaConfirmDialog, request, true), panel);
    }

    /// <summary>
    /// A direct gacha is bought in the store first; once paid, the draw runs with the direct pay
    /// option.
    /// </summary>
    public void OnClickDirectGachaButton()
    {
        var panel = TopPanel;
        var payInfo = Array.Find(GachaContent.payInfos, a => a.type == Gacha.PayType.direct);
        Purchase.Execute(payInfo.item.id, info =>
        {
            CoroutineWrapper.BeginCoroutine(panel.OnClickGacha(payInfo), panel);
        });
    }
}
