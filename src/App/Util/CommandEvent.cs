/*
 * Implements the "event" tutorial command, which finds a GameObject by name (args[0]) and takes
 * its component by type name (args[1]) as a MonoBehaviour. It then calls a public method on that
 * component by name (args[2]) through reflection, passing args[3] as a single string argument when
 * present. Each failed lookup is logged, and the command then does nothing further.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using BattleServer.Shared.UnityWrap;

namespace App.Util
{
	/// <summary>
	/// 指定コンポーネントの指定メソッドをコールする。
	/// 0：オブジェクト名
	/// 1：コンポート名（MonoBehaviour）
	/// 2：メソッド名
	/// 3：メソッドに渡す引数（文字列）
	/// </summary>
	class CommandEvent : CommandBase
	{
		/// <summary>
		/// 名称
		/// </summary>
		public override string name
		{
			get { return "event"; }
		}

		/// <summary>
		/// コマンド開始時に呼ばれる
		/// </summary>
		/// <param name="script"></param>
		/// <param name="args"></param>
		public override void Start(TutorialScript script, List<string> args)
		{
			if(args.Count < 3)
			{
				return;
			}

			GameObject targetObj = GameObject.Find(args[0]);
			if (targetObj == null)
			{
				DebugWrap.LogError("gameObject " + args[0] + " is no found");
				return;
			}

			MonoBehaviour mb = targetObj.GetComponent(args[1]) as MonoBehaviour;
			if (mb == null)
			{
				DebugWrap.LogError("MonoBehavior " + args[1] + " is no found");
				return;
			}

			System.Type type = mb.GetType();
			MethodInfo method = type.GetMethod(args[2]);
			if(method == null)
			{
				// 存在しないメソッド
				DebugWrap.LogError(mb + "." + args[2] + " is no found");
				return;
			}

			// Methods returning IEnumerator are started by name with StartCoroutine so they run
			// over frames on the component; other methods are invoked directly and return before
			// Start does.
			if (method.ReturnType == typeof(IEnumerator))
			{
				// コルーチン
				if (args.Count == 3)
				{
					mb.StartCoroutine(args[2]);
				}
				else
				{
					mb.StartCoroutine(args[2], args[3]);
				}
			}
			else
			{
				// 通常メソッド
				if (args.Count == 3)
				{
					method.Invoke(mb, new object[] { });
				}
				else
				{
					method.Invoke(mb, new object[] { args[3] });
				}
			}
		}
	}
}
