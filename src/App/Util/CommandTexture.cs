/*
 * Implements the "texture" tutorial command, which loads a TutorialTexture object under key
 * args[0] with the integer args[3]. It then loads resource args[1] and assigns texture args[2]
 * from it to the object's UITexture at pixel-perfect size. End destroys the object by the same
 * key.
 */
using System.Collections.Generic;
using UnityEngine;
using BattleServer.Shared.UnityWrap;
using Sy.Util;

namespace App.Util
{
	/// <summary>
	/// 生成したオブジェクトのUITextureにテクスチャを設定する
	/// </summary>
	class CommandTexture : CommandBase
	{
		/// <summary>
		/// 名称
		/// </summary>
		public override string name
		{
			get { return "texture"; }
		}

		/// <summary>
		/// コマンド開始時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void Start(TutorialScript script, List<string> args)
		{
			if (args.Count < 4)
			{
				return;
			}
			script.LoadObject(args[0], "Tutorial", "TutorialTexture", int.Parse(args[3]),
				obj =>
				{
					SyResources.LoadRequest(args[1], false,
						handle =>
						{
							UITexture texture = obj.GetComponent<UITexture>();
							if (texture == null)
							{
								DebugWrap.LogError("UITexture is null");
								return;
							}
							Texture2D mainTex = handle.GetObject<Texture2D>(args[2], true);
							texture.mainTexture = mainTex;
							texture.MakePixelPerfect();

							// CP対応
							bool isCP = args[2].EndsWith("_CP");
							texture.shader = Shader.Find(isCP ? "ChromaPack/Opaque" : "Unlit/Transparent Colored");
							if (isCP)
							{
								texture.width = texture.width * 2 / 3;
							}
						});
				}
			);
		}

		/// <summary>
		/// コマンド終了時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void End(TutorialScript script, List<string> args)
		{
			if (args.Count < 1)
			{
				return;
			}

			script.DestroyObject(args[0]);
		}
	}
}
