/*
 * Debug IMGUI window for exercising the ticker and chat flow by hand. It shows a message text area
 * and a duration field. Each ticker panel type gets a button that starts that panel's ShowTicker
 * coroutine. Other buttons push hand-built events into the ChatManager singleton: connect,
 * disconnect, a channel publish and three private messages. Each message button wraps a JSON
 * string under the key "message" in a Hashtable. The printed size of the serialized label is shown
 * below the window.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System;

using App;
using App.Util;
using App.Model.Chat;
using PhotonClient;

public class TickerTest : MonoBehaviour {

    [SerializeField]
    private UILabel labelText;

    string message = string.Empty;
    float duration = 2f;

    static string[] listMessageSample = {
        "[お知らせ] メンテナンスを6月3日15時から開始します",
        "[お知らせ] チャットサーバとの接続が完了しました",
        "[かんとく] フレンド募集中",
        "[かんとく] フレンドリクエストが来ています",
        "[かんとく] クエストに招待されました",
    };

    static string GetSampleMessage()
    {
        // Random.Range with int arguments excludes the upper bound, so with five samples the index
        // runs from 0 to 4.
        int index = UnityEngine.Random.Range( 0, listMessageSample.Length );
        return listMessageSample[index];
    }

    void Start () {
	
	}

    void OnGUI()
    {
        GUILayout.BeginArea(new Rect(100, 100, 300, 400));

        GUILayout.BeginVertical();

        GUILayout.Label( "Message" );
        // The text area caps input at 200 characters.
        message = GUILayout.TextArea(message, 200);

        GUILayout.Label( "Duration" );
        duration = DebugGUILayout.FloatField(duration);

        // There is one button per key of TickerManager.PanelTypeToParameter, labelled with the
        // type's name, so any type registered there gets a button here.
        foreach ( Type type in TickerManager.PanelTypeToParameter.Keys )
        {
            if( GUILayout.Button( type.ToString() ) )
            {
                // コルーチンを発火させるだけさせる
                CoroutineWrapper.BeginCoroutine( SySingleton<TickerManager>.Instance.ShowTicker( type ), null );
            }
        }

        if( GUILayout.Button("connect message") ) {

            // A freshly constructed Sollevik.Model with no fields set is handed to OnConnected;
            // the disconnect button does the same with OnDisconnected.
            Sollevik.Model model = new Sollevik.Model();
            SySingleton<ChatManager>.Instance.OnConnected( model );
        }

        if( GUILayout.Button("disconnect message") ) {

            Sollevik.Model model = new Sollevik.Model();
            SySingleton<ChatManager>.Instance.OnDisconnected( model );
        }

        if( GUILayout.Button("publish message") ) {

            {
                // This is a Publish command listing two channel_ids; the handler receives it as
                // arriving on the first open channel.
                string sampleMessage = "{\"sender\":{\"cid\":\"105947\",\"job_id\":\"1\",\"level\":\"1\",\"name\":\"hoge\",\"avatar\":{\"gender\":\"2\",\"eye\":\"4\",\"eye_color\":\"3\",\"mouth\":\"1\",\"skin_color\":\"3\",\"hair\":\"2\",\"hair_color\":\"8\",\"voice\":\"f04\"}},\"datetime\":\"2015-07-24 15:17:40\",\"text\":\"[00ff00]\\u3089\\u308a\\u308b\\u308c\\u308d[-]\",\"command\":\"Publish\",\"channel_ids\":[\"2344\",\"2285\"]}";

                // First requires at least one open channel in ChatInChannelType; with none it
                // throws InvalidOperationException and nothing is sent.
                string channelId = SySingleton<ChatManager>.Instance.ChatInChannelType[ ChannelType.open ].Keys.First().id.ToString();
                // (5) チャットメッセージ受信イベント
                Sollevik.ChatSdk.ChatMessage message = new Sollevik.ChatSdk.ChatMessage {
                    channelId   = channelId     ,
                    messages    = new Hashtable { 
                        {"message", sampleMessage }
                    },
                };
                SySingleton<ChatManager>.Instance.OnGetMessages( message );
            }
        }

        if( GUILayout.Button("friend Request message") ) {

            {
                string sampleMessage = "{\"sender\":{\"cid\":\"105947\",\"job_id\":\"1\",\"level\":\"1\",\"name\":\"hoge\",\"avatar\":{\"gender\":\"2\",\"eye\":\"4\",\"eye_color\":\"3\",\"mouth\":\"1\",\"skin_color\":\"3\",\"hair\":\"2\",\"hair_color\":\"8\",\"voice\":\"f04\"}},\"datetime\":\"2015-07-24 19:31:04\",\"text\":\"[bfc1ff]\\u3089\\u308a\\u308b\\u308c\\u308d[-]\",\"command\":\"FriendRequest\"}";

                // Private messages carry the session guid from Global.bridgeSession instead of a
                // channelId and go through OnPrivateMessage.
                Sollevik.ChatSdk.ChatMessage message = new Sollevik.ChatSdk.ChatMessage {
                    guid        = Global.bridgeSession.Guid,
                    messages    = new Hashtable { 
                        {"message", sampleMessage }
                    },
                };
                SySingleton<ChatManager>.Instance.OnPrivateMessage( message );
            }
        }

        if( GUILayout.Button("invite quest message") ) {

            {
                // This uses the same private-message route as the friend request, with command
                // QuestInvite and extra room_id and stage_id fields.
                string sampleMessage = "{\"sender\":{\"cid\":\"105947\",\"job_id\":\"1\",\"level\":\"1\",\"name\":\"hoge\",\"avatar\":{\"gender\":\"2\",\"eye\":\"4\",\"eye_color\":\"3\",\"mouth\":\"1\",\"skin_color\":\"3\",\"hair\":\"2\",\"hair_color\":\"8\",\"voice\":\"f04\"}},\"datetime\":\"2015-07-24 19:34:46\",\"text\":\"[bfc1ff]\\u3089\\u308a\\u308b\\u308c\\u308d[-]\",\"command\":\"QuestInvite\",\"room_id\":123,\"stage_id\":456}";

                Sollevik.ChatSdk.ChatMessage message = new Sollevik.ChatSdk.ChatMessage {
                    guid        = Global.bridgeSession.Guid,
                    messages    = new Hashtable { 
                        {"message", sampleMessage }
                    },
                };
                SySingleton<ChatManager>.Instance.OnPrivateMessage( message );
            }
        }

        if( GUILayout.Button("invite channel message") ) {

            {
                // Command ChannelInvite carries a request_id field and is sent like the other
                // private messages.
                string sampleMessage = "{\"sender\":{\"cid\":\"105947\",\"job_id\":\"1\",\"level\":\"1\",\"name\":\"hoge\",\"avatar\":{\"gender\":\"2\",\"eye\":\"4\",\"eye_color\":\"3\",\"mouth\":\"1\",\"skin_color\":\"3\",\"hair\":\"2\",\"hair_color\":\"8\",\"voice\":\"f04\"}},\"datetime\":\"2015-07-24 19:35:45\",\"text\":\"[bfc1ff]\\u3089\\u308a\\u308b\\u308c\\u308d[-]\",\"command\":\"ChannelInvite\",\"request_id\":111}";

                Sollevik.ChatSdk.ChatMessage message = new Sollevik.ChatSdk.ChatMessage {
                    guid        = Global.bridgeSession.Guid,
                    messages    = new Hashtable { 
                        {"message", sampleMessage }
                    },
                };
                SySingleton<ChatManager>.Instance.OnPrivateMessage( message );
            }
        }
        GUILayout.EndVertical();
        GUILayout.EndArea();

        // Placed after EndArea, this label is laid out from the screen's top-left instead of
        // inside the area; labelText must be assigned in the Inspector.
        GUILayout.Label( "printedSize = " + labelText.printedSize );
    }
}
