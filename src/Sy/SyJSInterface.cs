/*
 * Turns a URL-escaped JSON message into a call on a static method of this assembly and reports the
 * outcome back as JavaScript text. Parse must run first, because it fills the fields that Execute
 * reads. Execute runs the call only when "class.method" is registered, and each script it builds
 * goes out through OnEvaluateJs.
 */
using System.Reflection;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BattleServer.Shared.UnityWrap;

namespace Sy
{
	/// <summary>
	/// Unity <-> JavaScript のやり取りで使用するインターフェイス
	/// </summary>
	public class SyJSInterface
	{
		
		protected object[] arguments;
		protected string className;
		protected string methodName;
		protected string onSuccess;
		protected string onFail;
		
		/// <summary>
		/// Receives each generated script, such as "cb({...})"; with no handler attached, the
		/// scripts are dropped.
		/// </summary>
		public Action<string> OnEvaluateJs;
		
		/// <summary>
		/// JSから呼び出してよい "クラス名.メソッド名" (使う側が登録する。ここに無いものは呼ばない)
		/// </summary>
		public readonly HashSet<string> AllowedMethods = new HashSet<string>();
		
		/// <summary>
		/// エディタからのJS呼出などで受け取った文字列をminiJSONとして解析
		/// </summary>
		/// <param name="msg"></param>
		public void Parse(string msg)
		{
			// The message arrives URL-escaped, so it is unescaped before decoding, and the cast
			// expects the JSON root to be an object.
			msg = Escape(msg);
			var decorde = (Hashtable)SyMiniJSON.JsonDecode(msg);
			
			// execように書かれたJSONを解析（呼び出し元、渡される引数）
			var execute = decorde["execute"] as Hashtable;
			
			// 呼び出し先関数成功時
			onSuccess  = decorde["onSuccess"] as string;
			// 呼び出し先関数失敗時
			onFail = decorde["onFail"] as string;
			
			// Without an "execute" object, the previous class, method and arguments stay in place
			// and only the callback names change.
			if (execute != null) {
				className = execute ["class"].ToString();
				methodName = execute ["method"].ToString();

				// こっちは引数が無い場合にnullになる
				var arg = execute["argument"] as ArrayList;
				
				arguments = GetArguments(arg);
			}
		}
		
		public virtual void Execute()
		{
			DebugWrap.Log("Class:" + className + " Method:" + methodName + " Args:" + SyMiniJSON.JsonEncode(arguments));
			
			// The key uses the class name exactly as it was sent, the same string GetType resolves
			// below, e.g. "Sy.Foo.Bar".
			if (!AllowedMethods.Contains(className + "." + methodName)) {
				Debug.LogError ("method:" + className + "." + methodName + " is not allowed.");
				return;
			}
			
			var assembly = Assembly.GetExecutingAssembly();
			// class名からClassタイプ(Type)を取得する。*ここらへんはC#の仕様
			var type = assembly.GetType(className);	// C#では、クラス名などはclass.GetTypeから Type （システム型）として取ってくることになっている
			if (type == null) {
				Debug.LogError ("class:" + className + " is missing.");
				return;
			}
			
			// A null target means only a static method can be invoked.
			try{
				// 上記クラス名を型としてInvokeMemberを呼び出して実行
				var result = type.InvokeMember(methodName, BindingFlags.InvokeMethod, null, null, arguments);
				// A void method or a null result sends no success script.
				if(onSuccess != null && result != null){
					var js = onSuccess + "(" + SyMiniJSON.JsonEncode(result) + ")";
					DebugWrap.Log("success:"+js);
					EvaluateJS(js);
				}
			}catch(Exception ex){
				Debug.LogError (ex.Message);
				foreach (var arg in arguments)
				{
					DebugWrap.Log(arg.GetType ().FullName);
				}
				// The failure script carries the exception message as a JSON string, and the
				// exception is then rethrown to the caller.
				var onFail = this.onFail + "(" + SyMiniJSON.JsonEncode(ex.Message) + ")";
				EvaluateJS(onFail);
				throw ex;
			}
		}
		
		protected object[] GetArguments(ArrayList arg)
		{
			if (arg == null) {
				return new object[0];
			}
			var args = arg.ToArray();
			for (int i = 0; i < args.Length; i++) {
				var val = args [i];
				if (val is string) {
					var value = val.ToString();
					// E.g. "function:onDone" becomes a callback that emits onDone(<json of its
					// argument>); any text after a second colon is ignored.
					if(value.StartsWith("function:")){
						var strs = value.Split(new char[]{':'});
						args[i] = CreateCallback(strs[1]);
					}
				}
			}
			return args;
		}
		
		protected Action<object> CreateCallback(string func_name)
		{
			return (result) => {
				DebugWrap.Log("callback:"+result);
				var js = func_name + "(" + SyMiniJSON.JsonEncode(result) + ")";
				DebugWrap.Log(js);
				EvaluateJS(js);
			};
		}
		
		protected void EvaluateJS (string js)
		{
			if(OnEvaluateJs != null){
				OnEvaluateJs.Invoke(js);
			}
		}
		
		protected string Escape (string msg)
		{
			msg = WWW.UnEscapeURL(msg);
			// Turns the sequence /" into \" so the quote stays escaped inside a JSON string.
			msg = msg.Replace("/\"", "\\\"");
			return msg;
		}
	}
}
