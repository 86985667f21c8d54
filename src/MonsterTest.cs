/*
 * Monster model viewer. OnLoad initializes the app and loads monster master data into a name-keyed
 * dictionary and a species set. OnGUI then moves through three states: a species list or name
 * search, the monsters of one species, and action buttons for the selected monster. Picking a
 * monster loads its model asynchronously under monsterRoot and spawns its configured attachments,
 * each one placed on a named bone. The capture button saves PNG screenshots of the selected
 * monster, or of every monster in the selected species, under Capture/Monsters.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BattleServer.Shared.Logic;
using BattleServer.Shared.UnityWrap;
using App.Model.Master;
using App.View.Actor;
using App.Controller;
using UnityUtil = App.Util.UnityUtil;
using SyResources = Sy.Util.SyResources;

public class MonsterTest : SceneController
{
  private const float BUTTON_WIDTH = 200f;
  private const float BUTTON_HEIGHT = 35f;

  [UnityEngine.SerializeField]
  GameObject monsterModelObject;

  /// <summary>
  /// This is the parent of the inspector-assigned model object and is set first in OnLoad. Every
  /// instantiated model is placed under it, and it is the root used for attachment bone lookups.
  /// </summary>
  GameObject monsterRoot;

  /// <summary>
  /// Distinct species names. After loading, the set is rebuilt from the names in sorted order.
  /// </summary>
  HashSet<string> hashSpecies = new HashSet<string>();

  /// <summary>
  /// When set, this takes priority over selectedSpecies in OnGUI and shows the action buttons.
  /// </summary>
  string selectedMonsterName;
  string selectedSpecies = null;

  /// <summary>
  /// Keyed by monster name. RefreshMaster keeps only one entry per name, so Add does not meet
  /// duplicate keys.
  /// </summary>
  Dictionary<string, Monster> dictMonster = new Dictionary<string, Monster>();

  UnityEngine.Vector2 scrollPosition = UnityEngine.Vector2.zero;
  /// <summary>
  /// Live attachments of the current model. They are disposed and refilled each time a model
  /// finishes loading.
  /// </summary>
  public List<AttachObject> AttachObjects = new List<AttachObject>();

  [UnityEngine.HideInInspector]
  public string[] BoneList;

  /// <summary>
  /// When this is non-empty, the species list is replaced by buttons for monsters whose names
  /// contain this text (case-sensitive).
  /// </summary>
  string searchMonsterName = string.Empty;

  /// <summary>
  /// Pairs one MonsterAttach entry with the GameObject spawned for it. Changing the path or name
  /// reloads the resource. Changing the bone only re-parents and re-places the spawned object.
  /// </summary>
  public class AttachObject : System.IDisposable
  {
    public MonsterAttach Attach;
    public GameObject RootNode;
    public GameObject Go;
    public UnityEngine.Object Resource;


    /// <summary>
    /// Loading starts at once, and Go stays null until the load callback runs.
    /// </summary>
    public AttachObject(MonsterAttach attach, GameObject rootNode)
    {
      Attach = attach;
      RootNode = rootNode;
      UpdatePath();
    }

    public void Dispose()
    {
      if (Go != null)
      {
        Destroy(Go);
        Go = null;
      }
    }

    public void ChangePath(string newPath)
    {
      // If the value is unchanged, the method returns early and nothing is reloaded.
      if (Attach.path == newPath) { return; }
      Attach.path = newPath;
      UpdatePath();
    }
    public void ChangeName(string newName)
    {
      if (Attach.name == newName) { return; }
      Attach.name = newName;
      UpdatePath();
    }

    private void UpdatePath()
    {
      // An empty path loads nothing and leaves any existing Go in place.
      if (string.IsNullOrEmpty(Attach.path)) { return; }

      // The path is split into a directory to load and a file name to look up in the loaded
      // handle. For example, Weapons/Sword loads Weapons and looks up Sword.
      var DirectoryName = System.IO.Path.GetDirectoryName(Attach.path);
      var fileName = System.IO.Path.GetFileName(Attach.path);
      SyResources.LoadRequest(DirectoryName, handle =>
      {
        if (handle.GetObject(fileName) != null)
        {
          var type = handle.GetObject(fileName).GetType();
          // A plain GameObject is used as it is. Any other asset is read as an
          // ArtifactIntegrateObject, and the model named Attach.name is taken from it.
          GameObject baseModel = type == typeof(GameObject)
             ? handle.GetObject<GameObject>(fileName)
             : handle.GetObject<App.View.Common.ArtifactIntegrateObject>(fileName).GetModel(Attach.name);
          // If no model is found, the previous Go is destroyed and nothing replaces it.
          if (baseModel == null)
          {
            UnityEngine.Debug.LogError("GameObject not found");
            Destroy(Go);
            Go = null;
            return;
          }

          var go = Instantiate(baseModel) as GameObject;
          // The object is first placed beside RootNode; UpdateBone then moves it onto the named
          // bone if that bone exists.
          go.transform.parent = RootNode.transform.parent;

          // Textures are applied only to models that came from an ArtifactIntegrateObject.
          if (type == typeof(App.View.Common.ArtifactIntegrateObject))
          {
            App.View.Common.AvatarAbstract.ApplyTexture(
            go, handle.GetObject<App.View.Common.ArtifactIntegrateObject>(fileName).GetTextureList());
          }
          // The old object is destroyed only after the new instance exists, and then it is
          // replaced.
          Destroy(Go);
          Go = go;

          UpdateBone();
        }
        else
        {
          Destroy(Go);
          Go = null;
        }
      });
    }

    public void ChangeBone(string newBone)
    {
      if (Attach.bone == newBone) { return; }
      Attach.bone = newBone;
      UpdateBone();
    }

    public void UpdateBone()
    {
      if (Go == null)
      {
        return;
      }
      // The bone is searched for by name anywhere under RootNode. If no bone is found, Go falls
      // back to RootNode's parent. Offset, rotate and scale are read as three-element arrays and
      // set as local values relative to that parent.
      var bone = UnityUtil.FindRecursively(RootNode, Attach.bone);
      Go.transform.parent = bone != null
        ? bone.transform
        : RootNode.transform.parent;
      Go.transform.localPosition = new UnityEngine.Vector3(Attach.offset[0], Attach.offset[1], Attach.offset[2]);
      Go.transform.localEulerAngles = new UnityEngine.Vector3(Attach.rotate[0], Attach.rotate[1], Attach.rotate[2]);
      Go.transform.localScale = new UnityEngine.Vector3(Attach.scale[0], Attach.scale[1], Attach.scale[2]);
    }
  }

  public override IEnumerator OnLoad(ControllerRequest request)
  {
    // This must run before the first yield, because later model loads parent onto monsterRoot. It
    // requires monsterModelObject to be assigned and to have a parent.
    monsterRoot = monsterModelObject.transform.parent.gameObject;

    yield return App.Util.CoroutineWrapper.BeginCoroutine(App.AppInitialize.Setting());
    yield return App.AppInitialize.Initialize();
    yield return StartCoroutine(RefreshMaster());

    yield return App.Util.CoroutineWrapper.BeginCoroutine(App.Util.RimlightApplicator.LoadRimlightParameter());
    // Notifies the dispatcher only after the master data and rimlight parameters are ready.
    dispatcher.Notify();
  }

  IEnumerator RefreshMaster()
  {
    // Only dictMonster is cleared here; hashSpecies keeps any names it already holds.
    dictMonster.Clear();

    App.Service.MasterService masterService = new App.Service.MasterService();
    yield return StartCoroutine(masterService.RequestMonsterMaster());

    // Entries are grouped by name and the first of each group is kept. For example, three entries
    // named Slime become one, so the dictionary keys stay unique.
    var monsterBases = App.Global.MasterService.monsters.GroupBy(a => a.name).Select(a => a.First()).ToArray();

    // Each kept entry is turned into a Monster by looking it up by id at level 0.
    var monsters = System.Array.ConvertAll(monsterBases, a => MasterCacher<MonsterCacher, MonsterBase>.Instance().FindFromIDAndLevel(a.id, 0));

    if (monsters != null)
    {
      for (int i = 0; i < monsters.Length; ++i)
      {
        Monster monster = monsters[i];

        hashSpecies.Add(monster.species);
        dictMonster.Add(monster.name, monster);

        DebugWrap.Log("monster.species = " + monster.species);
        DebugWrap.Log("monster.id.ToString() = " + monster.id.ToString());
      }
    }

    // The set is rebuilt from the names in sorted order.
    hashSpecies = new HashSet<string>(hashSpecies.OrderBy(a => a));
  }

  void OnGUI()
  {
    // The capture button is drawn in every state, ahead of the state-specific GUI.
    if (GUILayout.Button("capture"))
    {
      OnCaptureMonsters();
    }

    if (selectedMonsterName != null)
    {
      OnMonsterAction();
      return;
    }
    if (selectedSpecies != null)
    {
      OnListMonsterInSpecies(selectedSpecies);
      return;
    }
    OnListSpecies();
  }

  void OnCaptureMonsters()
  {
    // Maps each monster name to the file path its PNG will be written to. If nothing is selected,
    // the map stays empty and the coroutine captures nothing.
    var dictMonsterNameToFilepath = new Dictionary<string, string>();

    var saveDir = "Capture/Monsters";
    if (selectedMonsterName != null)
    {
      // A single selected monster's file is named after the monster. Files for a whole species, at
      // 488, are named by monster id instead.
      var filepath = BattleServer.Shared.Util.Util.PathCombine(saveDir, selectedMonsterName);
      dictMonsterNameToFilepath[selectedMonsterName] = System.IO.Path.ChangeExtension(filepath, "png");
    }
    else if (selectedSpecies != null)
    {
      var monsters = FindAllMonsterInSpecies(selectedSpecies);
      foreach (var monster in monsters)
      {
        var filepath = BattleServer.Shared.Util.Util.PathCombine(saveDir, monster.id.ToString());
        dictMonsterNameToFilepath[monster.name] = System.IO.Path.ChangeExtension(filepath, "png");
      }
    }

    StartCoroutine(CoroutineCaptureMonsters(dictMonsterNameToFilepath));
  }

  IEnumerator CoroutineCaptureMonsters(Dictionary<string, string> dictMonsterNameToFilepath)
  {
    foreach (var pair in dictMonsterNameToFilepath)
    {
      // The model of the selected monster is kept and reused. Any other model already in the scene
      // is destroyed before the next one is loaded.
      if (actorMonster != null && selectedMonsterName != pair.Key)
      {
        Destroy(actorMonster.gameObject);
        actorMonster = null;
      }
      var monsterName = pair.Key;
      var filepath = pair.Value;

      if (selectedMonsterName != monsterName)
      {
        InstantiateMonster(monsterName);
      }

      // Waits for pending resource loads, so the model is in the scene before the frame is
      // captured.
      yield return StartCoroutine(SyResources.WaitForLoadEnd());

      // Creates the target directory on first use.
      if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(filepath)))
      {
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filepath));
      }

      yield return StartCoroutine(Capture(filepath));
    }
  }

  void OnListSpecies()
  {
    // Buttons are laid out in columns of 20. A column opens when i % 20 is 0 and closes when i %
    // 20 is 19.
    const int COLUMN_CELL_NUM = 20;
    int i = 0;

    UnityEngine.GUILayout.BeginHorizontal();

    UnityEngine.GUILayout.BeginVertical();
    searchMonsterName = UnityEngine.GUILayout.TextField(searchMonsterName, GUILayout.Width(100f));
    UnityEngine.GUILayout.EndVertical();

    if (string.IsNullOrEmpty(searchMonsterName))
    {
      foreach (var species in hashSpecies)
      {
        if (i % COLUMN_CELL_NUM == 0)
        {
          UnityEngine.GUILayout.BeginVertical();
        }

        if (UnityEngine.GUILayout.Button(species))
        {
          selectedSpecies = species;
        }

        if (i % COLUMN_CELL_NUM == (COLUMN_CELL_NUM - 1))
        {
          UnityEngine.GUILayout.EndVertical();
        }
        i++;
      }
    }
    else
    {
      foreach (var monster in dictMonster.Values)
      {
        if (monster.name.Contains(searchMonsterName))
        {
          if (i % COLUMN_CELL_NUM == 0)
          {
            UnityEngine.GUILayout.BeginVertical();
          }

          // A click closes the open column, resets i to 0 and stops the loop, so the final check
          // below does not close it a second time.
          if (UnityEngine.GUILayout.Button(monster.name))
          {
            selectedMonsterName = monster.name;
            if (monsterModelObject != null)
            {
              // The previous model object is destroyed before the new one is requested.
              UnityEngine.Object.Destroy(monsterModelObject);
            }
            InstantiateMonster(selectedMonsterName);
            UnityEngine.GUILayout.EndVertical();
            i = 0;
            break;
          }

          if (i % COLUMN_CELL_NUM == (COLUMN_CELL_NUM - 1))
          {
            UnityEngine.GUILayout.EndVertical();
          }
          i++;
        }
      }
    }

    // Closes a partly filled last column. For example, 45 species end with i at 45, and 45 % 20 is
    // 5, so one EndVertical is issued. With 40 species, i % 20 is 0 and no extra call is made.
    if (i % COLUMN_CELL_NUM != 0)
    {
      UnityEngine.GUILayout.EndVertical();
    }
    UnityEngine.GUILayout.EndHorizontal();
  }

  void OnListMonsterInSpecies(string species)
  {
    // The species' monsters are rebuilt, sorted by strength, on every GUI pass.
    Monster[] monsters = FindAllMonsterInSpecies(selectedSpecies);

    if (UnityEngine.GUILayout.Button("back"))
    {
      selectedSpecies = null;
    }
    // The scroll view is 220 wide and 70 shorter than the safe screen height.
    scrollPosition = UnityEngine.GUILayout.BeginScrollView(scrollPosition, GUILayout.Width(220f), GUILayout.Height(UnityEngine.SafeScreen.height - 70f));
    foreach (Monster monster in monsters)
    {
      if (UnityEngine.GUILayout.Button(monster.name))
      {
        selectedMonsterName = monster.name.ToString();
        if (monsterModelObject != null)
        {
          UnityEngine.Object.Destroy(monsterModelObject);
        }
        InstantiateMonster(selectedMonsterName);
      }
    }
    UnityEngine.GUILayout.EndScrollView();
  }

  /// <summary>
  /// Maps each action type to the button label shown for it; the labels are written in Japanese.
  /// </summary>
  static readonly Dictionary<ActorCommon.ActionType, string> DictActionButton = new Dictionary<ActorCommon.ActionType, string>() {
    { ActorCommon.ActionType.EventAppear,  "イベント出現"},
    { ActorCommon.ActionType.Pose,         "勝利"},
    { ActorCommon.ActionType.Appear,       "出現"},
    { ActorCommon.ActionType.Idle,         "待機"},
    { ActorCommon.ActionType.Damage,       "ダメージ"},
    { ActorCommon.ActionType.Illness,      "状態異常"},
    { ActorCommon.ActionType.Freeze,       "静止"},
    { ActorCommon.ActionType.Attack,       "単体攻撃"},
    { ActorCommon.ActionType.Cleave,       "全体攻撃"},
    { ActorCommon.ActionType.Magic1,       "魔法1"},
    { ActorCommon.ActionType.Magic2,       "魔法2"},
    { ActorCommon.ActionType.Special,      "特殊"},
    { ActorCommon.ActionType.Impossible,   "戦闘不能"},
    { ActorCommon.ActionType.BattleNextWave,"走る"},
  };

  void OnMonsterAction()
  {
    foreach (var action in DictActionButton)
    {
      if (UnityEngine.GUILayout.Button(action.Value))
      {
        // The action enum is passed to the actor as its int value.
        actorMonster.ChangeAction((int)action.Key);
      }
    }

    if (UnityEngine.GUILayout.Button("back"))
    {
      selectedMonsterName = null;
    }
  }

  ActorMonster actorMonster;

  void InstantiateMonster(string monsterName)
  {
    // The monster is found by name in dictMonster; a name that is not in it throws
    // KeyNotFoundException.
    var monster = dictMonster[monsterName];
    var modelName = monster.GetResourceFileName();
    var resourcePath = monster.GetResourcePath();

    // The callback instantiates the model and adds an ActorMonster that starts in Idle. It places
    // the model at the origin of monsterRoot, replaces the attachments, refreshes BoneList and
    // then notifies the dispatcher.
    SyResources.LoadRequest(resourcePath,
      h => {
        var go = Instantiate(h.GetObject<GameObject>(modelName, true)) as GameObject;
        actorMonster = go.AddComponent<ActorMonster>();
        actorMonster.SetInitialActionType(ActorCommon.ActionType.Idle);
        monsterModelObject = go;
        monsterModelObject.transform.parent = monsterRoot.transform;
        monsterModelObject.transform.localPosition = UnityEngine.Vector3.zero;
        monsterModelObject.transform.localRotation = UnityEngine.Quaternion.identity;

        // Attachments of the previous model are destroyed before the new model's attachments are
        // added.
        ClearAttachObject();
        BoneList = System.Array.ConvertAll(go.GetComponentsInChildren<Transform>(true), a => a.name);

        if (monster.attachments != null)
        {
          for (int i = 0; i < monster.attachments.Length; ++i)
          {
            AddAttachObject(monster.attachments[i]);
          }
        }

        dispatcher.Notify();
      });
  }

  public void ClearAttachObject()
  {
    // Each attachment's spawned object is destroyed before the list is emptied.
    foreach (var attach in AttachObjects)
    {
      attach.Dispose();
    }
    AttachObjects.Clear();
  }
  public void AddAttachObject(MonsterAttach attach)
  {
    // Each attachment uses monsterRoot as its root, so bone lookups search the model placed under
    // it.
    AttachObjects.Add(new AttachObject(attach, monsterRoot));
  }

  public void RemoveAttachObject(AttachObject             attach)
  {
    attach.Dispose();
    AttachObjects.Remove(attach);
  }

  Monster[] FindAllMonsterInSpecies(string species)
  {
    var monslist = new List<Monster>();
    foreach (var monster in dictMonster.Values)
    {
      if (monster.species == species)
      {
        monslist.Add(monster);
      }
    }
    // Sorts ascending by strength through subtraction. For example, strengths 30 and 10 put the 10
    // first.
    monslist.Sort((a, b) => a.strength - b.strength);
    return monslist.ToArray();
  }

  private IEnumerator Capture(string filepath)
  {
    // Waiting for the end of the frame makes the capture read a fully rendered frame.
    yield return new UnityEngine.WaitForEndOfFrame();

    var color = UnityEngine.Camera.main.backgroundColor;
    // The main camera's background alpha is set to 0 and is not restored afterwards.
    color.a = 0;
    UnityEngine.Camera.main.backgroundColor = color;

    var bytes = App.Util.Capture.TakeCapture(null, UnityEngine.Vector2.zero, UnityEngine.SafeScreen.vector2);

    // Any existing file at the path is overwritten.
    System.IO.File.WriteAllBytes(filepath, bytes);
  }
}
