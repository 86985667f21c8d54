/*
 * Loads an effect prefab from the Effect bundle and places it under an NGUI hierarchy. Each
 * layer's material is cloned so its render queue can be set for this instance alone. Every frame,
 * Update sets those queues just above the widget's draw call, so the effect draws on top of it.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using App.Util;

using Sy.Util;

namespace App.View.Common
{
	public class XffectLoaderOnNgui : MonoBehaviour
	{
		public GameObject xffectParent;
		public UIWidget widget;
		GameObject effectGameObject;
		List<Material> materialList = new List<Material>();
		
		/// <summary>
		/// The effect root is checked first, then its children; null is returned until a load has
		/// finished.
		/// </summary>
		public Xft.XffectComponent GetXffectComponent()
		{
			if (effectGameObject == null) {
				return null;
			}
			
			Xft.XffectComponent effect = effectGameObject.GetComponent<Xft.XffectComponent>();
			if (effect == null) {
				effect = effectGameObject.GetComponentInChildren<Xft.XffectComponent>();
			}
			
			return effect;
		}
		
		public void LoadEffect(string effectName)
		{
			this.LoadEffect(effectName, Vector3.zero, Vector3.zero);
		}
		
		public void LoadEffect(string effectName, Vector3 position, Vector3 scale)
		{
			CoroutineWrapper.BeginCoroutine (SyResources.Load (AssetBundleTable.BundleName.Effect, effectName, false, handle => {
				// Unity's overloaded == reports a destroyed component as null, so a load that
				// finishes after destruction does nothing.
				if (this == null)
				{
					// すでに破棄済みのインスタンスへの読み込みが行われていたハンドルによるコールバックが呼ばれた場合、スルーしてインスタンスの生成を行わないようにする.
					return;
				}

				if (xffectParent == null) {
					xffectParent = this.gameObject;
				}
				effectGameObject = UnityEngine.MonoBehaviour.Instantiate( handle.GetObject<GameObject> () ) as GameObject;
				effectGameObject.name = effectGameObject.name.Replace ("(Clone)", string.Empty);
				effectGameObject.transform.parent = xffectParent.transform;
				effectGameObject.transform.localPosition = position;
				// The local scale is the parent's scale minus the given vector; the overload
				// without that argument passes zero, so it copies the parent's scale.
				effectGameObject.transform.localScale = xffectParent.transform.localScale - scale;
				Xft.XffectComponent effect = GetXffectComponent ();
				if (effect != null) {
					effect.transform.localScale = xffectParent.transform.localScale - scale;
				}

				UnityUtil.ChangeLayersRecursively (effectGameObject.transform, xffectParent.layer);
				
				// マテリアルをインスタンスにし、エフェクトパーティクルから消せるようにしている。
				materialList.Clear ();
				Xft.EffectLayer[] layers = effectGameObject.GetComponentsInChildren<Xft.EffectLayer> (true);
				for (int i = 0; i < layers.Length; ++i) {
					if (layers[i].Material == null)
						continue;

					// Each clone is marked DontSave, and setting it back on the layer leaves the
					// shared source material untouched.
					Material material = new Material (layers[i].Material);
					material.hideFlags = HideFlags.DontSave;
					material.CopyPropertiesFromMaterial (layers[i].Material);
					layers[i].Material = material;
					materialList.Add(material);
				}
			}), this);
		}
		
		public IEnumerator LoadEffect(string effectName, string seName, float waitTime)
		{
			this.LoadEffect (effectName);
			// Polls once per frame until the asynchronous load has placed the effect, then plays
			// the sound and waits waitTime seconds.
			while ( GetXffectComponent () == null ) {
				yield return 0;
			}
			SyAudio.PlaySystemSE (seName);
			yield return new WaitForSeconds(waitTime);
		}
		
		void Update()
		{
			if (effectGameObject != null && materialList != null) {
				// If the widget's material queue is 3000, the effect gets 3001; without a widget,
				// it uses 4000.
				int depth = widget != null ? widget.drawCall.dynamicMaterial.renderQueue + 1: 4000;
				UpdateXffectRenderQueue(depth);
			}
		}
		
		void UpdateXffectRenderQueue (int depth)
		{
			foreach (Material material in materialList) {
				material.renderQueue = depth;
				
			}
		}
	}
}
