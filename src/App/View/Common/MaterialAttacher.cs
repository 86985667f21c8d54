/*
 * Assigns a material to a renderer, using an override looked up by the GameObject's name when one
 * exists, unless the object carries a NoAttachedMaterialPart flagged to keep its own material.
 */
using BattleServer.Shared.UnityWrap;
using System.Collections.Generic;
using UnityEngine;

namespace App.View.Common
{
    public class MaterialAttacher
    {
        public static void Set(Dictionary<string, Material> dictObjNameToMaterial, Renderer renderer, Material material)
		{
			var noAttachedMaterialPart = renderer.gameObject.GetComponent<NoAttachedMaterialPart>();
			// An opted-out object keeps its current material, and the dictionary is not consulted
			// at all.
			if (noAttachedMaterialPart != null && noAttachedMaterialPart.isNoAttachedMaterial)
			{
				return;
			}

			if (dictObjNameToMaterial.ContainsKey(renderer.gameObject.name))
			{
				renderer.material = dictObjNameToMaterial[renderer.gameObject.name];
			}
			else
			{
				renderer.material = material;
			}
        }
    }
}
