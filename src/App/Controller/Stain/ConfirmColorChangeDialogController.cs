/*
 * Shows the pending dye changes for confirmation and, on confirm, either submits them or hands off
 * to a shortage dialog. OnLoad reads the per-artifact slot selections, the item service and the
 * caller's close callback from the request, then builds one list row per artifact.
 * OnClickConfirmButton totals the colorant quantity needed per item id, compares each total with
 * owned stock, and builds one DyingParam per artifact. When stock covers everything it submits
 * through StainService. Otherwise it opens LessItemDialog with the same params and the shortages,
 * then closes. The caller's callback is moved to onCloseStart only after a submission returns a
 * non-null responseItemList.
 */
namespace App.Controller.Stain
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using App.Model;
    using App.Model.Artifact;
    using App.Service;
    using App.Util;
    using App.View.Stain;
    using App.View.Common.Animation;
    using BattleServer.Shared.Logic;
    using UnityEngine;

    public class ConfirmColorChangeDialogController : DialogController
    {
        [SerializeField]
        private App.View.Common.ScrollView scrollView;
        //アーティファクトごとに登録するIDと、塗料の使用数
        private Dictionary<int, Dictionary<int, StainService.ColorParam>> selectedDictionary;
        /// <summary>
        /// Kept apart from onCloseStart so that closing this dialog runs the caller's callback only
        /// after a successful submission.
        /// </summary>
        private DialogController.OnCloseStart closeStart;
        private App.Service.ItemService itemService;

        public override IEnumerator OnLoad(ControllerRequest request)
        {
            // Cleared so that a response left over from an earlier request is not read as success
            // in SubmitRoutine.
            Global.StainService.responseItemList = null;
            // With no callback set, closing without confirming does not apply or reset anything in
            // the stain dialog.
            onCloseStart = null;
            yield return CoroutineWrapper.BeginCoroutine(base.OnLoad(request));

            selectedDictionary = request.Get<Dictionary<int, Dictionary<int, StainService.ColorParam>>>("selectedDictionary");
            closeStart = request.Get<OnCloseStart>("OnCloseStart");
            itemService = request.Get<ItemService>("Service");
            var list = new List<StainListItemView.StainListItemModel>();
            foreach (var id in selectedDictionary.Keys)
            {
                var param = selectedDictionary[id];
                Artifact             artifatct;
                // The artifact is looked up first in the current job's equipped dress, then in the
                // owned artifacts. ToArray()[0] throws if the id is in neither.
                if(Global.UserService.OwnUser.CurrentJob.dress.artifacts.Values.Any(a=> a.artifactId == id))
                    artifatct = Global.UserService.OwnUser.CurrentJob.dress.artifacts.Values.Where(a => a.artifactId == id).ToArray()[0];
                else
                    artifatct = Global.UserService.OwnUser.artifacts.Values.Where(a => a.artifactId == id).ToArray()[0];
                list.Add(new StainListItemView.StainListItemModel() { artifact = artifatct, stainParams = param ,service = itemService});
            }
            scrollView.UpdateView(null, false, 0);
            scrollView.UpdateView(list);
            Global.StainService.responseItemList = null;
        }

        public void OnClickConfirmButton()
        {
            // Maps each item id to the total quantity needed across all artifacts and slots. For
            // example, two artifacts that each need 3 of item 5 give 6.
            var useDictionary = new Dictionary<int, int>();
            //同じIDでまとめて数を計算
            foreach (var idPair in selectedDictionary.Values)
            {
                foreach (var param in idPair.Values)
                {
                    if (!useDictionary.ContainsKey(param.id))
                    {
                        useDictionary.Add(param.id, param.qty);
                    }
                    else
                    {
                        useDictionary[param.id] = param.qty + useDictionary[param.id];
                    }
                }
            }

            bool containAll = true;
            var lessItemDictionary = new Dictionary<App.Model.Master.Item, int>();
            foreach (var id in useDictionary.Keys)
            {
                //デフォルトならスルー
                if(id == -1)
                    continue;
                // If the player owns none of this item, the whole required quantity counts as
                // missing.
                Item item = Array.Find(itemService.items, i => i.id == id);
                if (item == null)
                {
                    containAll = false;
                    // The master item is used as the key because LessColorChaneDialogController
                    // reads its name and price.
                    lessItemDictionary.Add(MasterCacher<ItemCacher, App.Model.Master.Item>.Instance().FindFromID(id), useDictionary[id]);
                    continue;
                    
                }
                // The missing amount is the required total minus the amount owned. Owning 2
                // against 6 needed records 4.
                if (item.quantity < useDictionary[id])
                {
                    lessItemDictionary.Add(MasterCacher<ItemCacher, App.Model.Master.Item>.Instance().FindFromID(id), item.quantity < useDictionary[id] ? useDictionary[id] - item.quantity : useDictionary[id]);
                    containAll = false;
                    continue;
                }
            }

            // The request list is built in both branches because either this dialog or the
            // shortage dialog submits it.
            var list = new List<StainService.DyingParam>();
            foreach (var artifatId in selectedDictionary.Keys)
            {
                var param = new StainService.DyingParam();
                // The server param carries the artifact id as a string, with that artifact's slot
                // ColorParams.
                param.aid = artifatId.ToString();
                var colorList = new List<StainService.ColorParam>();
                foreach(var colorParams in selectedDictionary[artifatId].Values)
                {
                    colorList.Add(colorParams);
                }
                param.color = colorList.ToArray();
                list.Add(param);
            }

            if (containAll)
            {
                // The second argument is false here. The orb-purchase path in
                // LessColorChaneDialogController passes true.
                CoroutineWrapper.BeginCoroutine(SubmitRoutine(list));
            }
            else
            {
                var req = new ControllerRequest();
                req.Set("param", list);
                req.Set("Items", lessItemDictionary);
                // The shortage dialog receives the caller's callback so it can run it after a
                // purchase succeeds.
                req.Set("OnCloseStart", closeStart);
                CoroutineWrapper.BeginCoroutine(Global.SceneManager.ShowDialog(SceneManager.Prefabs.LessItemDialog, req,true));
                // Closes with onCloseStart still null, so the callback is not run here.
                Close();
            }
        }

        private IEnumerator SubmitRoutine(List<StainService.DyingParam> list)
        {
            yield return CoroutineWrapper.BeginCoroutine(Global.StainService.RequestArtifactdying(list,false));
            // A non-null response list is taken as success. Otherwise the dialog stays open.
            if (Global.StainService.responseItemList != null)
            {
                onCloseStart = closeStart;
                Close();
            }
        }
    }

}
