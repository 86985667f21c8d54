/*
 * When clicked, calls a controller method by name through reflection, passing the_method_args.
 */
using System;
using System.Reflection;
using UnityEngine;
using App.Util;
using App.Controller;
using BattleServer.Shared.UnityWrap;

namespace App.View.Common.Button {
	public class CommonActionButton : ButtonBase {
		public string the_name_of_action;
		public object[] the_method_args;
		private void OnClick() {
			doAction();
		}
		private void doAction() {
			if (the_name_of_action == null) {
				return;
			}
			
			// The method is looked up on the runtime type returned by GetController() and invoked
			// on the controller field. A null argument array invokes it with no arguments.
			Type t = GetController().GetType();
			
			t.InvokeMember( 
				the_name_of_action   ,
				BindingFlags.InvokeMethod   ,
				null　　,
				controller　,
				the_method_args
				);
		}
	}
}
