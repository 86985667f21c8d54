/*
 * Test panel controller that, once the base Start coroutine finishes, gives its local User new
 * status and privacy data, and edits that data's lupi and orb through OnGUI text fields.
 */
using UnityEngine;
using System.Collections;

using App;
using App.Controller;
using App.Util;

public class UseLupiTest : PanelController {

    App.Model.User user = new App.Model.User(); 

    public override IEnumerator Start()
    {
        yield return  CoroutineWrapper.BeginCoroutine( base.Start(), null );

        user.status = new App.Model.Users.UserStatus();
        user.privacyData = new App.Model.Users.PrivacyData();
    }

    public override IEnumerator OnLoad(ControllerRequest request )
    {
        yield return 0;
    }

    public void ShowDialog()
    {
        Debug.LogError( "hoge" );
    }

    void OnGUI()
    {
        GUILayout.Label("lupi: " );
        string textLupi = GUILayout.TextField( user.privacyData.lupi.ToString() );
        // The string is parsed only when it differs from the current value, so frames without an
        // edit write nothing; e.g. typing a 0 after 15 stores 150.
        if( textLupi != user.privacyData.lupi.ToString() )
        {
            user.privacyData.lupi = int.Parse( textLupi );
        }
        GUILayout.Label("orb: " );
        string textOrb = GUILayout.TextField( user.privacyData.orb.ToString() );
        if( textOrb != user.privacyData.orb.ToString() )
        {
            user.privacyData.orb = int.Parse( textOrb );
        }
    }
}
