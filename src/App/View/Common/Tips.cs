/*
 * Holds the tips data edited in the inspector: each entry pairs a text with a texture, and the
 * asset also carries a separate icon array.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace App.View.Common
{
	// ティップス画面.
	// public
	[System.Serializable]
	public class ModuleTips : App.Model.ModelBase
	{
		public String text;
		public Texture texture;
	}

    // インスペクタからティップスを編集するオブジェクトを追加
	public class TipsObject : ScriptableObject
	{
		[SerializeField]
		public List <ModuleTips> views;
				
		[SerializeField]
		public Texture[] icons;
	}
}
