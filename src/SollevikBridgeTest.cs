/*
 * Test screen for the bridge services: Start runs App.AppInitialize.Setting, and OnGUI draws three
 * stacked buttons 40 tall. Each button starts a coroutine that waits for one request (device
 * authorization, terms status or terms agreement), then writes the outcome into textView.
 */
using System;
using App.View.Common;
using System.Collections;
using App.Service.SollevikBridge;
using UnityEngine;
using App.Util;
using Object = UnityEngine.Object;

public class SollevikBridgeTest : MonoBehaviour
{
	private const string PASSWORD = "password";
	private const string LANG = "ja";
	private const float	BUTTON_WIDTH	= 200.0f;
	private const float	BUTTON_HEIGHT	= 40.0f;
	[SerializeField]
	private TextView textView = null;

	private string inheritCode = string.Empty;

	private IEnumerator Start()
	{
		yield return CoroutineWrapper.BeginCoroutine( App.AppInitialize.Setting( ), this );
	}

	private void OnGUI()
	{
		// Each button is placed BUTTON_HEIGHT below the last, so the buttons sit at y 0, 40 and
		// 80.
		float currentPositionY = 0;

		if( GUI.Button( new Rect( 0, currentPositionY, BUTTON_WIDTH, BUTTON_HEIGHT ), "Authorize With Device" ))
		{
			CoroutineWrapper.BeginCoroutine( AuthorizeWithDevice( ), null );
		}
		currentPositionY += BUTTON_HEIGHT;

		if( GUI.Button( new Rect( 0, currentPositionY, BUTTON_WIDTH, BUTTON_HEIGHT ), "Get Terms Status" ))
		{
			CoroutineWrapper.BeginCoroutine( GetTermStatus( ), null );
		}
		currentPositionY += BUTTON_HEIGHT;

		if( GUI.Button( new Rect( 0, currentPositionY, BUTTON_WIDTH, BUTTON_HEIGHT ), "Agree Term" ))
		{
			CoroutineWrapper.BeginCoroutine( AgreeTerm( ), null );
		}
	}

	private IEnumerator AuthorizeWithDevice( )
	{
		yield return CoroutineWrapper.BeginCoroutine(AuthorizationService.RequestAutorizeWithDevice( ), null);

		// Reads the Guid and reset token held in App.Global.bridgeSession only after the
		// authorization request has been waited on.
		string result = "Guid: " + App.Global.bridgeSession.Guid;
		result += "\nReset Token: " + App.Global.bridgeSession.ResetToken;

		textView.text = result;
	}

	private IEnumerator GetTermStatus( )
	{
		// A new TermService is made on every call, so agree shows only this request's result.
		TermService term = new TermService( );
		yield return CoroutineWrapper.BeginCoroutine(term.RequestStatus( ), null);

		string result = "Status: " + term.agree;
		textView.text = result;
	}

	private IEnumerator AgreeTerm( )
	{
		TermService term = new TermService( );
		// Same pattern as GetTermStatus, but sends the agreement and then shows agree.
		yield return CoroutineWrapper.BeginCoroutine(term.RequestAgree( ), null);

		string result = "Status: " + term.agree;
		textView.text = result;
	}
}
