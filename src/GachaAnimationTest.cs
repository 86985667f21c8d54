/*
 * Holds the settings for a gacha animation test: the male gender value, the animation view, an
 * artifact master, and a rarity that starts at 1.
 */
using UnityEngine;
using App.Model;
using App.Controller;
using App.Model.Artifact;
using App.Model.Master;
using App.Service;
using App.View.Gacha;
using BattleServer.Shared.Logic;
using App;
using App.Controller.Gacha;

public class GachaAnimationTest : SceneController 
{
    const int gender = (int)App.Model.Master.Artifact.GenderString.male;

    [SerializeField]
    App.Controller.Gacha.GachaAnimationView animationView;

    App.Model.Master.Artifact artifact;

    int rarity = 1;
}
