using UnityEngine;
using Sy.Util;
using App.Util;
using BattleServer.Shared.Model;

/// <summary>
/// The loot a defeated monster leaves where it fell: a treasure box of its drop rarity and the
/// lupi, exp and event point effects, each picked by the index the config's thresholds give
/// (-1 and RarityType.none drop nothing). LoadDropObjects requests the effects before a quest;
/// an effect not loaded yet is left out.
/// </summary>
public class DropObjectManager : SySingleton<DropObjectManager>
{
	private const string EffectPath = "InBuild/Effect";

	// Effect names, followed by the rarity name or the index.
	private const string BoxEffect = "drop_box_";
	private const string LupiEffect = "drop_lupi_";
	private const string ExpEffect = "drop_exp_";
	private const string EpEffect = "drop_ep_";

	private SyResources.Handle handle;

	public void LoadDropObjects()
	{
		this.handle = SyResources.LoadRequest(EffectPath);
	}

	/// <summary>
	/// Drops go on the layer of dropper, the object that drops them, so the camera that draws it
	/// draws them too.
	/// </summary>
	public void Spawn(Vector3 position, RarityType rarity, int lupiIndex, int expIndex, int epIndex, GameObject dropper)
	{
		if (this.handle == null)
		{
			LoadDropObjects();
		}
		if (rarity != RarityType.none)
		{
			SpawnEffect(BoxEffect + rarity, position, dropper);
		}
		if (lupiIndex >= 0)
		{
			SpawnEffect(LupiEffect + lupiIndex, position, dropper);
		}
		if (expIndex >= 0)
		{
			SpawnEffect(ExpEffect + expIndex, position, dropper);
		}
		if (epIndex >= 0)
		{
			SpawnEffect(EpEffect + epIndex, position, dropper);
		}
	}

	private void SpawnEffect(string name, Vector3 position, GameObject dropper)
	{
		GameObject prefab = this.handle.GetObject<GameObject>(name);
		if (prefab == null)
		{
			return;
		}
		GameObject drop = EffectManager.Spawn(prefab);
		drop.transform.position = position;
		if (dropper != null)
		{
			drop.layer = dropper.layer;
		}
	}
}
