/*
 * Places an artifact model under its parent with a per-artifact offset read from a resource asset,
 * and gives arm and body artifacts an Animator with a shared avatar and controller. Each of the
 * four static properties loads its asset from Resources on first access and keeps it for later
 * calls. GetArtifactOffset picks the offset entry: weapons match on subtype alone, and other
 * positions match on position plus the gender-dependent size. ApplyArtifactOffset falls back to an
 * identity transform when no entry matches.
 */
using UnityEngine;
using App;
using App.Model.Master;
using App.Model;
using BattleServer.Shared;

namespace App.Util
{
using Avatar = UnityEngine.Avatar;
public static class GachaArtifactOffsetManager
{
    private static GachaArtifactOffset	gachaArtifactOffset_;
    private static GachaArtifactOffset	gachaArtifactOffset
    {
        get
        {
            if (gachaArtifactOffset_ == null) {
                gachaArtifactOffset_ = Resources.Load("Gacha/GachaArtifactOffset", typeof(GachaArtifactOffset)) as GachaArtifactOffset;
            }
            return gachaArtifactOffset_;
        }
    }

    private static Avatar		avatar_;
    private static Avatar		avatar
    {
        get
        {
            if (avatar_ == null) {
                var obj = Resources.Load("InBuild/Gacha/Motion/ogfam000000") as GameObject;
                avatar_ = obj.GetComponent<Animator>().avatar;
            }
            return avatar_;

        }
    }

    private static RuntimeAnimatorController	runtimeArmAnimator_;
    private static RuntimeAnimatorController	runtimeArmAnimator
    {
        get
        {
            if (runtimeArmAnimator_ == null) {
                runtimeArmAnimator_ = Resources.Load("Gacha/GachaArm") as RuntimeAnimatorController;
            }
            return runtimeArmAnimator_;
        }
    }

    private static RuntimeAnimatorController	runtimeBodyAnimator_;
    private static RuntimeAnimatorController	runtimeBodyAnimator
    {
        get
        {
            if (runtimeBodyAnimator_ == null) {
                runtimeBodyAnimator_ = Resources.Load("Gacha/GachaBody") as RuntimeAnimatorController;
            }
            return runtimeBodyAnimator_;
        }
    }

	private static GachaArtifactOffset.Offset GetArtifactOffset(Artifact artifact, int gender)
	{
		GachaArtifactOffset.Offset offset = null;
		if (artifact.position == Artifact.Position.mainweapon || artifact.position == Artifact.Position.subweapon) {
			// List.Find returns the first entry with this subtype, or null when there is none, so
			// later duplicates are ignored.
			GachaArtifactOffset.OffsetBySubType subType = gachaArtifactOffset.subTypes.Find((a) => {return a.subType == artifact.subtype;});
			if (subType != null) {
				offset = subType.offset;
			}
		}
		else {
			// Matching needs both the position and the size for the given gender, so one position
			// can carry a different offset for each size.
			GachaArtifactOffset.OffsetByPosition position = gachaArtifactOffset.positions.Find((a) => {return a.position == artifact.position && a.size == artifact.GetSizeByGender(gender);});
			if (position != null) {
				offset = position.offset;
			}
		}
		return offset;
	}

	// ガチャ演出と図鑑で使いまわしてるので、少し修正する際は気をつけて
	public static void ApplyArtifactOffset(GameObject objArtifact,  Artifact master, int gender)
	{
		GachaArtifactOffset.Offset offset = GetArtifactOffset(master, gender);
		// With no matching entry the artifact sits at the parent's origin with zero rotation and
		// unit scale.
		objArtifact.transform.localPosition = offset != null ? offset.localPosition : Vector3.zero;
		objArtifact.transform.localEulerAngles = offset != null ? offset.localRotation : Vector3.zero;
		objArtifact.transform.localScale = offset != null ? offset.localScale : Vector3.one;

		// アニメあり
		if (master.position == Artifact.Position.arm || master.position == Artifact.Position.body) {
			Animator animator = objArtifact.GetComponent<Animator>();
			if (animator == null) {
				// An Animator is added only when absent, so repeated calls reuse the same
				// component instead of stacking new ones.
				animator = objArtifact.AddComponent<Animator>();
			}
			animator.avatar = avatar;
			// Arm and body use separate controllers but share one avatar.
			animator.runtimeAnimatorController = master.position == Artifact.Position.arm ? runtimeArmAnimator : runtimeBodyAnimator;
		}
	}
}

}
