/*
 * Shows orb effects around a battle character: a list of orbs that circle the owner, plus at most
 * one separate own orb that circles tightly high above it. Each frame, Update advances two
 * rotation angles, UpdatePlasmaPosition writes a target position for every orb, and each Plasma
 * then eases its effect toward that target. Orbs are added with AddSelf and removed with Remove,
 * RemoveSelf or Clear. Pass hands the own orb to another view, which adopts it into its list.
 * Whenever the list changes, UpdateAura swaps in an aura effect chosen by orb count, and because
 * effect prefabs load asynchronously, an orb's Effect can stay null for some frames after
 * creation.
 */
using System;
using System.Collections;
using UnityEngine;
using Sy;
using System.Collections.Generic;
using BattleServer.Shared.Model;
using Color = UnityEngine.Color;
using Sy.Util;
using App.Util;
using BattleServer.Shared.Util;
using Xft;
using App.Model;

public class PlasmaView : MonoBehaviour {
  /// <summary>
  /// Read only when placing the selected orb, as the centre it orbits; Pass sets it back to null.
  /// </summary>
  [HideInInspector]
  public PlasmaView PassTarget;

  /// <summary>
  /// Orbit speed of the listed orbs in degrees per second; Radius is their distance from the owner.
  /// </summary>
  public float RotateSpeed = 240f;
  public float Radius = 4f;
  /// <summary>
  /// Fraction of the remaining gap an orb's effect closes each frame, so an orb 10 units away at
  /// 0.2 moves 2 units this frame.
  /// </summary>
  [Range(0,1f)]
  public float FollowRate = 0.2f;

  /// <summary>
  /// Height above the owner for orbiting orbs; SelectHeight replaces it for the selected orb.
  /// </summary>
  public float DefaultHeight = 4f;
  public float SelectHeight = 11f;

  /// <summary>
  /// Orbit settings for the own orb only: higher, on a much smaller circle, and turning at its own
  /// speed.
  /// </summary>
  public float SelfHeight = 13f;
  public float SelfRadius = 0.2f;
  public float SelfRotateSpeed = 100f;

  /// <summary>
  /// Orbit angles in degrees, kept in [0, 360) by the modulo in Update.
  /// </summary>
  float rotY;
  float selfRotY;

  bool visible = true;

  public bool Visible
  {
    get
    {
      return this.visible;
    }
    set
    {
      // Hides or shows every current orb effect and the aura without destroying them, so orbs keep
      // their place and state while hidden.
      this.visible = value;
      foreach (Plasma plasma in this.plasmaList)
      {
        plasma.Effect.SetActive(this.visible);
      }
      if (this.selfPlasma != null)
      {
        this.selfPlasma.Effect.SetActive(this.visible);
      }
      if (this.auraEffect != null)
      {
        this.auraEffect.SetActive(this.visible);
      }
    }
  }

  Plasma selectedPlasma;
  GameObject auraEffect;
  /// <summary>
  /// Counter that identifies the newest aura load request, so callbacks of older requests can tell
  /// they are stale.
  /// </summary>
  int auraLoadId;
  Plasma selfPlasma;

  /// <summary>
  /// Indexed by orb count minus one; counts above the array length reuse the last name.
  /// </summary>
  string[] auraEffectName = { "aura_1", "aura_2" };

  /// <summary>
  /// Requests each sphere and zigzag start, end and loop effect from the InBuild/Effect bundle
  /// before any orb needs them.
  /// </summary>
  public static void Initialize()
  {
    for (int rare = 1; rare <= 7; rare++)
    {
      PreloadEffect("mls_sphere_light_start", true);
      PreloadEffect("mls_sphere_light_end", true);
      PreloadEffect("mls_sphere_light_loop", false);
      PreloadEffect("mls_zigzag_light_start", true);
      PreloadEffect("mls_zigzag_light_end", true);
      PreloadEffect("mls_zigzag_light_loop", false);
    }
  }

  /// <summary>
  /// For a start or end effect, one instance is spawned through EffectManager and deactivated at
  /// once; for a loop effect, an instance is created and immediately destroyed.
  /// </summary>
  static void PreloadEffect(string name, bool isEffect)
  {
    SyResources.LoadRequest("InBuild/Effect", false, h =>
    {
      var obj = h.GetObject<GameObject>(name);
      if (isEffect)
      {
        var inst = EffectManager.Spawn(obj);
        inst.SetActive(false);
      }
      else
      {
        UnityEngine.Object.Destroy(UnityEngine.Object.Instantiate(obj));
      }
    });
  }

  /// <summary>
  /// Counts only the orbiting orbs; the own orb is not included.
  /// </summary>
  public int Count
  {
    get
    {
      return plasmaList.Count;
    }
  }

  /// <summary>
  /// Orbiting orbs in insertion order; an orb's index fixes its angular slot on the circle.
  /// </summary>
  List<Plasma> plasmaList = new List<Plasma>();

  void Update()
  {
    // At 240 degrees per second and 60 fps, each frame adds 4 degrees; the modulo keeps the angle
    // from growing without bound.
    this.rotY = (this.rotY + this.RotateSpeed * Time.deltaTime) % 360f;
    this.selfRotY = (this.selfRotY + this.SelfRotateSpeed * Time.deltaTime) % 360f;
    // Targets are written before the orbs move, so each Plasma.Update eases toward this frame's
    // positions.
    this.UpdatePlasmaPosition();

    foreach (Plasma plasma in this.plasmaList)
    {
      plasma.Update(this.FollowRate);
    }
    if (this.selfPlasma != null)
    {
      this.selfPlasma.Update(this.FollowRate);
    }
  }

  public void AddSelf(PlasmaType type)
  {
    // Ignored while an own orb exists, so the view holds at most one.
    if (this.selfPlasma != null) return;
    this.selfPlasma = new Plasma(type, this.gameObject);
    // Its loop effect comes in a load callback on a later frame.
    if (this.selfPlasma.Effect != null) this.selfPlasma.Effect.SetActive(this.Visible);
    SyAudio.PlaySE("se_48_charge_apper_d");
  }

  public void RemoveSelf()
  {
    // End(false) plays the end effect before the loop effect is destroyed.
    if (this.selfPlasma == null) return;
    this.selfPlasma.End(false);
    this.selfPlasma = null;
  }

  public void Remove(PlasmaType type)
  {
    // Removes the most recently added orb of that type, one per call; nothing changes when none
    // matches.
    var plasma = this.plasmaList.FindLast(a => a.Type == type);
    if (plasma == null) return;

    plasma.End(false);
    this.plasmaList.Remove(plasma);
    // The aura is rebuilt because its choice depends on the new orb count.
    this.UpdateAura();
  }

  public void Pass(PlasmaView passTarget)
  {
    // Moves the own orb into the target's list and reparents its effect under the target, then
    // animates the hand-over along an arc.
    if (this.selfPlasma == null) return;
    if (passTarget == null) return;

    passTarget.plasmaList.Add(this.selfPlasma);
    this.selfPlasma.Effect.transform.parent = passTarget.gameObject.transform;

    // Runs on passTarget's state after Plasma.passTimeLength (0.5 s), the same length as the arc,
    // so the target's aura changes once the orb lands.
    CoroutineWrapper.BeginCoroutine(passTarget.DelayUpdateAura(this.selfPlasma));
    // TargetPos still holds this view's last target here, which becomes the arc's start point.
    this.selfPlasma.PassAnimStart();
    SyAudio.PlaySystemSE("sys_charge_move_c");

    // From the next frame the orb's target comes from its slot in passTarget's list.
    this.selfPlasma = null;
    this.PassTarget = null;
  }

  public void PassOtherPlayer(PlasmaView passTarget)
  {
    if (passTarget == null) return;
    this.Pass(passTarget);
  }

  /// <summary>
  /// With isDestroy true the end effects are skipped and the loop effects are only destroyed.
  /// </summary>
  public void Clear(bool isDestroy = false)
  {
    foreach (Plasma plasma in this.plasmaList)
    {
      plasma.End(isDestroy);
    }
    this.plasmaList.Clear();
    if (this.selfPlasma != null)
    {
      this.selfPlasma.End(isDestroy);
      this.selfPlasma = null;
    }
    // With the list now empty, UpdateAura only removes the current aura.
    this.UpdateAura();
  }

  /// <summary>
  /// Spaces the listed orbs evenly around a circle of Radius starting at rotY: with three orbs and
  /// rotY 30, their angles are 30, 150 and 270 degrees.
  /// </summary>
  void UpdatePlasmaPosition()
  {
    if (this.plasmaList.Count > 0)
    {
      float rot = this.rotY;
      float delta = 360f / this.plasmaList.Count;

      foreach (var plasma in this.plasmaList)
      {
        if (plasma != this.selectedPlasma)
        {
          plasma.TargetPos.x = base.transform.position.x + Mathf.Cos(rot * Mathf.Deg2Rad) * this.Radius;
          plasma.TargetPos.y = base.transform.position.y + this.DefaultHeight;
          plasma.TargetPos.z = base.transform.position.z + Mathf.Sin(rot * Mathf.Deg2Rad) * this.Radius;
        }
        else
        {
          // The selected orb orbits PassTarget when one is set, on half the radius and at
          // SelectHeight.
          Transform target = this.PassTarget != null ? this.PassTarget.transform : this.transform;
          selectedPlasma.TargetPos.x = target.position.x + Mathf.Cos(rot * Mathf.Deg2Rad) * this.Radius * 0.5f;
          selectedPlasma.TargetPos.y = target.position.y + this.SelectHeight;
          selectedPlasma.TargetPos.z = target.position.z + Mathf.Cos(rot * Mathf.Deg2Rad) * this.Radius * 0.5f;
        }
        // rot advances for the selected orb too, so it keeps its share of the circle and the other
        // slots stay put.
        rot += delta;
      }
    }

    if (this.selfPlasma != null)
    {
        // The own orb uses selfRotY and SelfRadius, independent of how many orbs are listed.
        this.selfPlasma.TargetPos.x = base.transform.position.x + Mathf.Cos(this.selfRotY * Mathf.Deg2Rad) * this.SelfRadius;
        this.selfPlasma.TargetPos.y = base.transform.position.y + this.SelfHeight;
        this.selfPlasma.TargetPos.z = base.transform.position.z + Mathf.Sin(this.selfRotY * Mathf.Deg2Rad) * this.SelfRadius;
    }
  }

  /// <summary>
  /// After the pass arc, orbs of the three zigzag types are ended and dropped from the list, while
  /// the sphere types keep orbiting; the aura is rebuilt either way.
  /// </summary>
  IEnumerator DelayUpdateAura(Plasma plasma)
  {
    yield return new WaitForSeconds(Plasma.passTimeLength);
    switch (plasma.Type)
    {
      case PlasmaType.SpCharge:
      case PlasmaType.MpHeal:
      case PlasmaType.HpHeal:
        plasma.End(false);
        this.plasmaList.Remove(plasma);
        break;
    }
    this.UpdateAura();
  }

  void UpdateAura()
  {
    // The old aura is always destroyed first; a new one is created only in the load callback.
    if (this.auraEffect != null)
    {
      Destroy(this.auraEffect);
      this.auraEffect = null;
    }
    // Incrementing even when no aura will load invalidates any pending request, so a late callback
    // cannot restore an aura after the list has emptied.
    int loadId = ++this.auraLoadId;

    if (this.plasmaList.Count <= 0) return;

    // A player preference turns the aura off entirely; the old aura is already gone by this point.
    if (PreviewLabs.PlayerPrefs.GetBool("IsPlasmaAuraCut")) return;

    // One orb picks aura_1; two or more pick aura_2.
    string effectName = auraEffectName[Mathf.Min(this.plasmaList.Count, auraEffectName.Length) - 1];
    string effectFullPath = Util.PathCombine("Effect", effectName);

    SyResources.LoadRequest(effectFullPath, handle =>
    {
      var effect = handle.GetObject<GameObject>(string.Empty);
      // The load is asynchronous and the view may be destroyed by then; the Unity null check on
      // gameObject covers that. Only the latest request may instantiate, so an earlier load that
      // finishes late adds no aura.
      if (effect != null && this.gameObject != null && loadId == this.auraLoadId)
      {
        this.auraEffect = GameObject.Instantiate(effect);
        // Parented to the view at zero offset and unit scale, so the aura follows the character.
        this.auraEffect.transform.parent = this.gameObject.transform;
        this.auraEffect.transform.localPosition = Vector3.zero;
        this.auraEffect.transform.localScale = Vector3.one;
        SyAudio.PlaySE("se_35_state_buff_a");
      }
    });
  }

  /// <summary>
  /// One orb: it owns its loop effect, keeps the end-effect prefab, and moves its effect toward
  /// TargetPos with a floating bob and an optional pass arc.
  /// </summary>
  class Plasma
  {
    /// <summary>
    /// The bob cycles at 40 degrees per second, a full cycle in 9 seconds, with an amplitude of 0.5
    /// units.
    /// </summary>
    const float floatingSpeed = 40f;
    const float floatingHeight = 0.5f;

    /// <summary>
    /// Added to the Y of the arc's two inner control points, which lifts the pass arc above both
    /// ends.
    /// </summary>
    const float passYSpeed = 15f;

    /// <summary>
    /// Length in seconds of the pass arc; PlasmaView waits the same time before updating the
    /// target's aura.
    /// </summary>
    public const float passTimeLength = 0.5f;

    public PlasmaType Type;
    public GameObject Effect;
    /// <summary>
    /// Written each frame by PlasmaView, and only read here.
    /// </summary>
    public Vector3 TargetPos;
    /// <summary>
    /// Holds a prefab, not an instance; End spawns a copy of it.
    /// </summary>
    public GameObject endEffect;

    float floatingRot;

    bool isPassAnim;
    float passTime;

    BezierCurve passCurve = new BezierCurve(Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero);

    /// <summary>
    /// Rows are indexed by (int)PlasmaType and columns by the slot that each Set*Color method
    /// assigns, so every enum value used must be below 8.
    /// </summary>
    Color32[,] effectColor = new Color32[,]
    {
      {
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255)
      },
      {
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255)
      },
      {
          new Color32(255, 124, 23,  160),
          new Color32(255, 0  , 0  , 160),
          new Color32(255, 124, 23 , 160),
          new Color32(255, 124, 23 , 160),
          new Color32(255, 124, 23 , 160),
          new Color32(255, 124, 23 , 160),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255)
      },
      {
          new Color32(204, 26 , 255, 160),
          new Color32(83 , 0  , 255, 160),
          new Color32(204, 26 , 255, 160),
          new Color32(204, 26 , 255, 160),
          new Color32(204, 26 , 255, 160),
          new Color32(83 , 0  , 255, 160),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255)
      },
      {
          new Color32(26 , 255, 103, 160),
          new Color32(0  , 181, 255, 160),
          new Color32(26 , 255, 103, 160),
          new Color32(26 , 255, 103, 160),
          new Color32(26 , 255, 103, 160),
          new Color32(0  , 181, 255, 160),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255),
          new Color32(255, 255, 255, 255)
      },
      {
          new Color32(255, 174, 0	, 160),
          new Color32(255, 244, 159 , 255),
          new Color32(216, 251, 0	, 255),
          new Color32(235, 255, 116 , 255),
          new Color32(255, 248, 28 , 160),
          new Color32(255, 244, 159 , 255),
          new Color32(255, 174, 0	, 160),
          new Color32(216, 251, 0	, 255),
          new Color32(255, 248, 28 , 160),
          new Color32(255, 174, 0	, 160),
          new Color32(216, 251, 0	, 255),
          new Color32(235, 255, 116 , 255)
      },
      {
          new Color32(0  , 117, 255, 160),
          new Color32(78 , 211, 255, 255),
          new Color32(0  , 96 , 255, 255),
          new Color32(119, 238, 255, 160),
          new Color32(22 , 81 , 255, 160),
          new Color32(119, 238, 255, 160),
          new Color32(0  , 96 , 255, 255),
          new Color32(119, 238, 255, 160),
          new Color32(119, 238, 255, 160),
          new Color32(22 , 81 , 255, 160),
          new Color32(119, 238, 255, 160),
          new Color32(119, 238, 255, 160)
      },
      {
          new Color32(0  , 255, 0  , 160),
          new Color32(86 , 255, 129, 255),
          new Color32(0  , 234, 0  , 255),
          new Color32(123, 255, 123, 213),
          new Color32(123, 255, 123, 213),
          new Color32(179, 255, 179, 213),
          new Color32(0  , 255, 0  , 168),
          new Color32(89 , 255, 89 , 213),
          new Color32(123, 255, 123, 213),
          new Color32(0  , 255, 0  , 160),
          new Color32(123, 255, 123, 213),
          new Color32(123, 255, 123, 213)
      },
    };

    /// <summary>
    /// Starts three asynchronous loads: the loop effect, the start effect attached to it, and the
    /// end prefab kept for End.
    /// </summary>
    public Plasma(PlasmaType type, GameObject parent)
    {
      this.Type = type;
      // A random starting phase makes orbs created together bob out of step.
      this.floatingRot = UnityEngine.Random.value * 360f;

      var loopEffectName = string.Empty;
      var startEffectName = string.Empty;
      var endEffectName = string.Empty;
      switch (type)
      {
        case PlasmaType.Crit:
        case PlasmaType.AtkPhy:
        case PlasmaType.AtkMag:
        case PlasmaType.Heal:
          loopEffectName = "mls_sphere_light_loop";
          startEffectName = "mls_sphere_light_start";
          endEffectName = "mls_sphere_light_end";
          break;
        case PlasmaType.SpCharge:
        case PlasmaType.MpHeal:
        case PlasmaType.HpHeal:
          loopEffectName = "mls_zigzag_light_loop";
          startEffectName = "mls_zigzag_light_start";
          endEffectName = "mls_zigzag_light_end";
          break;
      }

      SyResources.LoadRequest("InBuild/Effect", handle =>
      {
        var prefab = handle.GetObject(loopEffectName) as GameObject;
        if (prefab != null)
        {
          this.Effect = UnityEngine.Object.Instantiate(prefab);
          // The loop effect is parented to the view's object at zero offset.
          this.Effect.transform.parent = parent.transform;
          this.Effect.transform.localPosition = Vector3.zero;

          this.SetLoopColor(type,this.Effect);
        }
      });
      SyResources.LoadRequest("InBuild/Effect", handle =>
      {
        var prefab = handle.GetObject(startEffectName) as GameObject;
        if (prefab != null)
        {
          var effectStart = EffectManager.Spawn(prefab);
          effectStart.transform.parent = parent.transform;
          // targetObject takes whatever Effect holds at the moment this callback runs.
          effectStart.GetOrAddConponent<cEffectorAttach>().targetObject = this.Effect;

          this.SetStartColor(type,effectStart);
        }
      });
      SyResources.LoadRequest("InBuild/Effect", handle =>
      {
        this.endEffect = handle.GetObject(endEffectName) as GameObject;
      });
    }

    /// <summary>
    /// Recolours layers by child name, including inactive children; layers with other names keep
    /// their prefab colour. Sphere types use columns 0 to 2, zigzag types columns 0 to 4.
    /// </summary>
    void SetLoopColor(PlasmaType type,GameObject obj)
    {
        EffectLayer[] handmodelCopy = obj.GetComponentsInChildren<EffectLayer>(true);

        foreach (EffectLayer child in handmodelCopy)
        {
            switch (type)
            {
                case PlasmaType.Crit:
                case PlasmaType.AtkPhy:
                case PlasmaType.AtkMag:
                case PlasmaType.Heal:
                    if (child.name == "light_loop1_1")
                    {
                        child.Color1 = effectColor[(int)type, 0];
                    }
                        
                    else if (child.name == "light_loop1_2")
                        {
                            child.Color1 = effectColor[(int)type, 1];
                        }
                    else if (child.name == "trail")
                        {
                            child.Color1 =  effectColor[(int)type, 2];
                        }
                    break;
                case PlasmaType.SpCharge:
                case PlasmaType.MpHeal:
                case PlasmaType.HpHeal:
                    if (child.name == "light_loop1_1")
                            child.Color1 =  effectColor[(int)type,0];
                    else if (child.name == "light_loop2")
                            child.Color1 =  effectColor[(int)type, 1];
                    else if (child.name == "light_loop3")
                            child.Color1 =  effectColor[(int)type, 2];
                    else if (child.name == "circle1")
                            child.Color1 =  effectColor[(int)type, 3];
                    else if (child.name == "trail2")
                            child.Color1 =  effectColor[(int)type, 4];
                    break;
            }
            
        }
    }
    /// <summary>
    /// Sphere types use column 3 and zigzag types use columns 5 to 8, so start colours never share
    /// a column with loop colours.
    /// </summary>
    void SetStartColor(PlasmaType type,GameObject obj)
    {
        EffectLayer[] handmodelCopy = obj.GetComponentsInChildren<EffectLayer>(true);

        foreach (EffectLayer child in handmodelCopy)
        {
            switch (type)
            {
                case PlasmaType.Crit:
                case PlasmaType.AtkPhy:
                case PlasmaType.AtkMag:
                case PlasmaType.Heal:
                    if (child.name == "light_loop1_1")
                            child.Color1 = effectColor[(int)type, 3];
                    break;
                case PlasmaType.SpCharge:
                case PlasmaType.MpHeal:
                case PlasmaType.HpHeal:
                    if (child.name == "light_loop1_1")
                            child.Color1 =  effectColor[(int)type, 5];
                    else if (child.name == "light_loop2")
                            child.Color1 =  effectColor[(int)type, 6];
                    else if (child.name == "circle1")
                            child.Color1 =  effectColor[(int)type, 7];
                    else if (child.name == "line1")
                            child.Color1 =  effectColor[(int)type, 8];
                    break;
            }
            
        }
    }

    /// <summary>
    /// Sphere types use columns 4 and 5 and zigzag types columns 9 to 11, completing each row's
    /// layout.
    /// </summary>
    void SetEndColor(PlasmaType type,GameObject obj)
    {
        EffectLayer[] handmodelCopy = obj.GetComponentsInChildren<EffectLayer>(true);

        foreach (EffectLayer child in handmodelCopy)
        {
            switch (type)
            {
                case PlasmaType.Crit:
                case PlasmaType.AtkPhy:
                case PlasmaType.AtkMag:
                case PlasmaType.Heal:
                    if (child.name == "light_loop0")
                            child.Color1 =  effectColor[(int)type, 4];
                    else if (child.name == "light_loop1_2")
                            child.Color1 = effectColor[(int)type, 5];
                    break;
                case PlasmaType.SpCharge:
                case PlasmaType.MpHeal:
                case PlasmaType.HpHeal:
                    if (child.name == "light_loop1_2")
                            child.Color1 = effectColor[(int)type, 9];
                    else if (child.name == "light_loop3")
                            child.Color1 = effectColor[(int)type, 10];
                    else if (child.name == "circle2")
                            child.Color1 = effectColor[(int)type, 11];
                    break;
            }
            
        }
    }

    /// <summary>
    /// Both start points of the cubic curve are set to the current target, then p1 is lifted; p2
    /// and p3 are refreshed every frame in Update because the new owner's target keeps moving.
    /// </summary>
    public void PassAnimStart()
    {
      this.isPassAnim = true;
      this.passTime = 0;
      this.passCurve.p0 = this.passCurve.p1 = this.TargetPos;
      this.passCurve.p1.y += passYSpeed;
    }

    /// <summary>
    /// Returns at once while the loop effect is unloaded or already ended, so a second call plays
    /// no second end effect.
    /// </summary>
    public void End(bool isDestroy = false)
    {
      if (this.Effect == null) return;
      if (!isDestroy && this.endEffect != null)
      {
        // The end effect is spawned where the loop effect is, not at TargetPos.
        GameObject effectEnd = EffectManager.Spawn(endEffect);
        effectEnd.transform.position = this.Effect.transform.position;
        this.SetEndColor(this.Type,effectEnd);
      }
      if (this.Effect != null)
      {
        GameObject.Destroy(this.Effect);
        this.Effect = null;
      }
    }

    public void Update(float followRate)
    {
      // Nothing moves until the loop effect has loaded.
      if (this.Effect == null) return;

      Vector3 pos = this.TargetPos;
      if (this.isPassAnim)
      {
        // passTime runs from 0 to 1 over passTimeLength seconds; at 60 fps each frame adds about
        // 0.033, so the arc lasts about 30 frames.
        this.passTime += Time.deltaTime / passTimeLength;
        // On the frame the arc finishes, the orb falls back to plain TargetPos.
        if (this.passTime >= 1f)
        {
          this.isPassAnim = false;
        }
        else
        {
          this.passCurve.p2 = this.passCurve.p3 = this.TargetPos;
          this.passCurve.p2.y += passYSpeed;
          pos = this.passCurve.GetTimePoint(this.passTime);
        }
      }

      this.floatingRot = (this.floatingRot + floatingSpeed * Time.deltaTime) % 360f;
      // The bob is added after the arc point is chosen, so it also applies during a pass.
      pos.y += Mathf.Sin(this.floatingRot * Mathf.Deg2Rad) * floatingHeight;

      // Eases toward the target instead of snapping to it: at followRate 0.2 the gap shrinks by
      // 20% each frame, leaving about 11% after 10 frames (0.8^10 ≈ 0.107).
      Vector3 move = (pos - this.Effect.transform.position) * followRate;
      this.Effect.transform.Translate(move, Space.World);
    }
  }
}
