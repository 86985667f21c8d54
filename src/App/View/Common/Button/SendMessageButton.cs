/*
 * When clicked, and only if the button is enabled and both obj and method are set, sends that
 * message with no parameter to every script on obj.
 */
using UnityEngine;
using System;
using App.Controller;
using BattleServer.Shared.UnityWrap;

namespace App.View.Common.Button{
	public class SendMessageButton : ButtonBase {

		public GameObject obj;
		public string method;
		
		public void OnClick() {
            if (!IsEnabled()) {
                return;
            }
			if (obj == null || String.IsNullOrEmpty(method)) {
				return;
			}
			obj.SendMessage(method);
		}
	}
}
