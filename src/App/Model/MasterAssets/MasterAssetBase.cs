/*
 * Empty ScriptableObject base that every shown master asset class derives from.
 */
using UnityEngine;
using BattleServer.Shared.Logic;
using App.Model.Master;

namespace App.Model.MasterAssets
{
    public class MasterAssetBase : ScriptableObject
    {
    }
}
