/*
 * Holds the artifact chosen for rune work, turns its rune material group into master items
 * carrying the required quantities, and checks the player's inventory against them. BaseArtifact
 * must be set before CanRune can return true, because only that setter fills MaterialItems.
 */
using App.Model;
using App.Model.Artifact;
using App.Model.Master;
using System.Collections.Generic;

namespace App {
  public class RuneManager : SySingleton<RuneManager> {
    private App.Model.Artifact.Artifact baseArtifact;

    //元のアーティのマスターデータ
    public App.Model.Artifact.Artifact BaseArtifact {
      get {
        return baseArtifact;
      }
      set {
        baseArtifact = value;

        // 必要な素材
        var items = new List<App.Model.Master.Item>();
        var materialStatuses = Global.MasterService.runeMaterial[(baseArtifact.Master.runeMaterialGroupId.ToString())];

        foreach (var status in materialStatuses) {
          // Materials whose item id has no master entry are skipped, so they never block CanRune.
          var item_master = System.Array.Find(Global.MasterService.items, i => i.id == status.itemId);
          if (item_master != null) {
            item_master.quantity = status.quantity;
            items.Add(item_master);
          }
        }

        MaterialItems = items;
      }
    }

    public List<App.Model.Master.Item> MaterialItems {
      get;
      private set;
    }

    // 素材が足りてるか
    public bool CanRune {
      get {
        if (BaseArtifact == null) {
          return false;
        }
        // An empty material list passes this loop and yields true.
        foreach (App.Model.Master.Item item_master in MaterialItems) {
          App.Model.Item item = System.Array.Find(Global.UserService.OwnUser.status.items, i => i.id == item_master.id);
          if (item == null) {
            return false;
          }
          if (item.quantity < item_master.quantity) {
            return false;
          }
        }
        return true;
      }
    }
  }
}
