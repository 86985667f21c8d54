/*
 * When clicked, sends the named message to the controller's GameObject with one of three
 * parameters: the string Argument, this button's GameObject, or nothing.
 */
using UnityEngine;
using System;
using App.Controller;

namespace App.View.Common.Button{
	public class ControllerEventButton : ButtonBase {

		public string MethodName;
		public string Argument;
		public bool SendGameobject;
		
		public void OnClick() {
            if (!IsEnabled()) {
                return;
            }
			if (String.IsNullOrEmpty(MethodName)) {
				return;
			}

			ControllerBase controller = GetController();
			if (controller != null) {
                // 引数ありならば、引数を渡してCallable
                if (!String.IsNullOrEmpty(Argument)) {
                    // A non-empty Argument wins over SendGameobject. SendMessage reaches every
                    // script on the controller's GameObject that has a method with this name.
                    controller.SendMessage(MethodName, Argument);
                } else if(SendGameobject == true){
				    controller.SendMessage(MethodName, this.gameObject);
                } else {
				    controller.SendMessage(MethodName);
                }
			}

		}
	}
}
