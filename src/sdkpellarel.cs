/*
 * Connects the game to the host Android activity and to a remote feature-config file. GetText
 * downloads ini-style text, and SettingConfigValue parses it into shared static state: Appconfig
 * flags, OpenChannelCount and ServerIndex. GetConfigOpen reads those flags. GetIOS_Server_index
 * derives the server id from ServerIndex or the SDK bridge mode, and most native calls pass that
 * id on. The other static methods each fetch UnityPlayer.currentActivity and call a Java method by
 * name, for purchases, help, sharing and character reporting. RunupRechargeReceiver waits about
 * four seconds, then refreshes balance and user data.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using System.Text;
using System.Security.Cryptography;
using System;
using Global = App.Global;
using App.Util;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Linq;

public class sdkpellarel : MonoBehaviour {

	/// <summary>
	/// Pellarel用ユーザID
	/// </summary>
	private static string PellarelId;
    /// <summary>
    /// Each of these public strings holds text equal to its own field name.
    /// </summary>
    public static string
        ButtonTreasurebox = "ButtonTreasurebox",
        SetButton = "SetButton",
        ButtonFootPrint = "ButtonFootPrint",
        SynthesizeButton = "SynthesizeButton",
        rune = "rune",
        ButtonSnsCamera = "ButtonSnsCamera",
        Evolvebreakthrough = "Evolvebreakthrough",
        ShowGuild = "ShowGuild",
        ShowPremium = "ShowPremium",
        ShowToken = "ShowToken",
        DailyMission = "DailyMission",
        jobChangeLabelSub =  "jobChangeLabelSub",
        ButtonMileage = "ButtonMileage",
        EventMission = "EventMission",
        AnimaButtons07 = "AnimaButtons07",
        AnimaButtons08 = "AnimaButtons08",
        AnimaButtons09 = "AnimaButtons09",
        AnimaButtons = "AnimaButtons",
        runeAnalyzeButton = "runeAnalyzeButton",
        Labyrinth = "Labyrinth",
        LabyrinthStr = "LabyrinthStr",
        GooglePlayGames = "GooglePlayGames";


    // #Push ServerID
    public static int OpenChannelCount = 2;
    /// <summary>
    /// Starts at 0. CharacterInfo raises it to 1 on first use and stops reporting once it is above
    /// 2.
    /// </summary>
    public static int CharacterInfoCount;
	/// <summary>
	/// A value of 0 means the server id comes from the SDK bridge mode instead. It is set only from
	/// the TESTSERVER config entry.
	/// </summary>
	public static int ServerIndex;


    /// <summary>
    /// Only logs the server id the component would use; nothing is sent to the native side here.
    /// </summary>
    void Start(){

        int ios_sid = GetIOS_Server_index();
        string sid = ios_sid.ToString();
        Debug.Log("-------pellarel class load : SID = " + sid);
    }

	/// <summary>
	/// Passes the activity object itself as the second argument, alongside the server id string.
	/// </summary>
	public void FormStartMessage()
	{
        int ios_sid = GetIOS_Server_index();
        string sid = ios_sid.ToString();
        AndroidJavaClass jc1 = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject obj = jc1.GetStatic<AndroidJavaObject>("currentActivity"); 
        obj.Call("StartRootActivity", sid,obj);

	}

    void OnGUI()
    {
    }

    public void FormIOSMessage(string pellarelId)
	{

	}

    /// <summary>
    /// Coroutine that must run through a MonoBehaviour or a wrapper. The server id decides which
    /// config file is fetched.
    /// </summary>
    public static IEnumerator GetText()
    {
        Debug.Log("Inside Coroutine");
        int ios_sid = GetIOS_Server_index();
        string sid = ios_sid.ToString();
        string url = null;
        // Server id 1 selects the test config file; any other id, including the production default
        // 2, selects the production file.
        if (sid.Equals("1"))
        {
            url = "http://testcdn.config-host.example/mobileconfig/odtest/odinsconfig.ini";
            Debug.LogError(url);
        }
        else
        {
            url = "http://cdn.config-host.example/mobileconfig/odpro/odinsconfig.ini";
            Debug.LogError(url);
        }
        Debug.Log("Before UnityWebRequest");
        UnityWebRequest www = UnityWebRequest.Get(url);
        yield return www.Send();
        Debug.Log("After UnityWebRequest");
        // When the download fails, the error is only logged. The defaults stay in place:
        // OpenChannelCount 2 and an empty Appconfig, so GetConfigOpen returns false for every key.
        if (www.isError)
        {
            Debug.Log("Error while Receiving: " + www.error);
        }
        
        else
        {
            SettingConfigValue(www.downloadHandler.text);
        }
    }

    /// <summary>
    /// A null request is ignored. Otherwise each line is checked on its own, so lines that fail the
    /// checks are skipped without affecting the others.
    /// </summary>
    public static void SettingConfigValue(string request)
    {
        if (request != null)
        {
            string[] lines = request.Split('\n');
            for (int i = 0; i <= lines.Count() - 1; i++)
            {

                // A line is used only when it contains both ';' and '=' at a position past the
                // first character. Only the text before the first ';' counts.
                if (lines[i].IndexOf('#') < 1 && lines[i].IndexOf(";") >= 1 && lines[i].IndexOf('=') >= 1)
                {
                    int dataEndIndex = lines[i].IndexOf(';');
                    string data = lines[i].Substring(0, dataEndIndex);
                    if (data.IndexOf('=') >= 1)
                    {
                        // Only the first two '=' pieces are used. For example, "Labyrinth = on;"
                        // gives key "LABYRINTH" and value "on".
                        string[] dataArray = data.Split('=');
                        string title = dataArray[1].Trim();
                        string keyField = dataArray[0].Trim();
                        bool result = false;
                        // Any value other than "on", in any letter case, is stored as false.
                        if (title.ToUpper().Equals("ON"))
                        {
                            result = true;
                        }
                        // Keys are compared upper-cased, so "openChannelCount" also matches here.
                        if (keyField.ToUpper().Equals("OPENCHANNELCOUNT"))
                        {
                            Debug.LogError("-----------------"+title.Trim());
                            try
                            {
                                OpenChannelCount = int.Parse(title);
                            }
                            catch
                            {
                                // A value that is not an integer falls back to the default of 2.
                                OpenChannelCount = 2;
                            }
                        }else if (keyField.ToUpper().Equals("TESTSERVER"))
                        {
                            Debug.LogError("-----------------"+title.Trim());
                            try
                            {
                                  // A positive value is pushed to the native side at once through
                                  // ReSetServiceIndex.
                                  ServerIndex = int.Parse(title);

                                Debug.LogError("-----------------" + ServerIndex.ToString().Trim());
                                ReSetServiceIndex();
                            }
                            catch
                            {
                                // On a parse failure, 0 makes GetIOS_Server_index fall back to the
                                // bridge mode.
                                ServerIndex = 0;
                            }
                        }
                        else
                        {
                            // Keys are stored upper-cased, and GetConfigOpen upper-cases its
                            // argument the same way before lookup.
                            Appconfig.Add(keyField.ToUpper(), result);
                            Debug.LogError(keyField.ToUpper()+"="+dataArray[1].Trim());
                        }

                    }
                }
            }

        }
    }

    public static void ReSetServiceIndex()
    {
        // Zero or negative values send nothing to the native side.
        if (ServerIndex > 0)
        {
            SetServerId();
        }
    }

    private static Dictionary<string,bool> _appConfig;

    public static Dictionary<string, bool> Appconfig
    {
        get
        {
            // Created empty on first access, so readers never see null.
            return _appConfig ?? (_appConfig = new Dictionary<string, bool>());
        }
    }
    /// <summary>
    /// Loads build-index scene 1 before telling the activity which server id to use.
    /// </summary>
    public void RunupLoginReceiver(string pellarelId)
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(1);
        int ios_sid = GetIOS_Server_index();
        string sid = ios_sid.ToString();
        AndroidJavaClass jc1 = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject obj = jc1.GetStatic<AndroidJavaObject>("currentActivity");
        obj.Call("SetServerIndex", sid);


    }

    private static bool isthirdparty;

    protected Sollevik.IPlatform platform;

    public static bool GetPkName()
    {

        return isthirdparty;
    }

    public static bool GetConfigOpen(string type)
    {
        // A missing key logs an error and counts as off.
        if (Appconfig.ContainsKey(type.ToUpper()))
        {
            Debug.Log(" List: " +Appconfig[type.ToUpper()]);
            return Appconfig[type.ToUpper()];
        }
        else
        {
            Debug.LogError(type + " NO KEY IN DIR");
            return false;
        }
        
    }

    public void RunupRechargeReceiver(string rechargestatic)
    {
        Debug.Log("------RunupRechargeReceiver 1#-----" + rechargestatic.ToString());

        // The argument is only logged; the refresh runs on this component's coroutine.
        StartCoroutine(waiter());	
    }

    public static void ShowDialog()
    {
        AndroidJavaClass jc1 = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject obj = jc1.GetStatic<AndroidJavaObject>("currentActivity");
        obj.Call("ShowDialog", "0");

    }

	IEnumerator waiter(){
		float counter = 0;
	    float waitTime = 4f;

    // Adds each frame's delta time until at least 4 seconds have passed. For example, at 60 fps
    // this takes about 240 frames.
    while (counter < waitTime){
		  counter += Time.deltaTime;
		  Debug.Log("---We have waited for: " + counter + " seconds");
		  yield return null;
	}
        // Started through CoroutineWrapper rather than this component, so the refresh does not run
        // on this object's coroutine.
        CoroutineWrapper.BeginCoroutine(OnUserUpdate());
        yield return null;
    }
	
	/// <summary>
	/// ユーザー設定（課金ログインで利用）
	/// </summary>
	/// <returns>結果</returns>
	private IEnumerator OnUserUpdate()
	{
		// Each step is awaited in turn, so the own-user request starts only after the balance
		// request finishes. Push tags are set last, after both.
		yield return CoroutineWrapper.BeginCoroutine( Global.UserService.RequestOrbBalance() );
		yield return CoroutineWrapper.BeginCoroutine(Global.UserService.RequestOwnUser(false));
		Global.UserService.SetOrbPushTags();
		yield break;
	}

    public static string GetPellarelUid()
    {

        // Asks the activity once and caches the answer. A null answer leaves the cache empty, so
        // the next call asks again.
        if (PellarelId == null)
        {
            AndroidJavaClass jc1 = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject obj = jc1.GetStatic<AndroidJavaObject>("currentActivity");
            PellarelId = obj.Call<string>("GetPellarelUid");
        }
	    return PellarelId;
	}
    /// <summary>
    /// Returns ServerIndex when it is nonzero; otherwise 2 in "production" bridge mode and 1 in any
    /// other mode.
    /// </summary>
    public static int GetIOS_Server_index()
    {
        int iossid = 2;
        if (ServerIndex == 0)
        {
            Sollevik.SdkConfig config = Sollevik.SdkConfig.Config;
            string bridgeMode = config.BridgeMode;
            if (bridgeMode != "production")
            {
                iossid = 1;
            }
        }
        else
        {
            iossid = ServerIndex;
        }
        return iossid;
    }

    /// <summary>
    /// ファンミリーヘルプページへのリンクを開く
    /// </summary>
    public static void OpenPellarelHelp()
	{
        AndroidJavaClass jc1 = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject obj = jc1.GetStatic<AndroidJavaObject>("currentActivity");
        obj.Call("OpenPellarelHelp", "0");

	}

	public static void FacebookShare()
	{
        AndroidJavaClass jc1 = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject obj = jc1.GetStatic<AndroidJavaObject>("currentActivity");
        obj.Call("SMSShare", "0");

	}
    
    // #Push ServerID リセット
    public static void SetServerId()
    {
        int ios_sid = GetIOS_Server_index();
        string sid = ios_sid.ToString();
        AndroidJavaClass jc1 = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject obj = jc1.GetStatic<AndroidJavaObject>("currentActivity");
        obj.Call("SetServerIndex", sid);
    }


	/// <summary>
	/// 課金リクエストする
	/// </summary>
	/// <param name="PurchaseId">課金ID</param>
    public static void Call_Recharge(string PurchaseId)
    {
        AndroidJavaClass jc1 = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject obj = jc1.GetStatic<AndroidJavaObject>("currentActivity");
        obj.Call("Call_Recharge", PurchaseId);
    }
    private static string STARTKEY = "YOUR_START_KEY";
    private static string ENDKEY = "YOUR_END_KEY";

    /// <summary>
    /// Reports the character to the native side with a timestamp and a signature. Nothing happens
    /// when the nickname is null.
    /// </summary>
    public static void CharacterInfo()
    {
        if (Global.UserService.OwnUser.nickname != null)
        {
            if (Global.UserService.OwnUser.cid.ToString() != null)
            {
                // Accounts with this exact nickname are never reported.
                if (Global.UserService.OwnUser.nickname.Equals("123456789"))
                {
                    
                    return;//if testAccount, reture
                }
                if (CharacterInfoCount == 0)
                {
                    CharacterInfoCount = 1;
                }
                // Once the count is above 2, no further reports are sent.
                if (CharacterInfoCount > 2)
                {
                    //if Create Role Count more than 2 or Info exite, reture
                    return;
                }

                int ios_sid = GetIOS_Server_index();
                string sid = ios_sid.ToString();
                DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                // Whole seconds since the Unix epoch in UTC, cast to int. The same value is both
                // hashed and sent.
                int cur_time = (int)(System.DateTime.UtcNow - epochStart).TotalSeconds;
                string roleid = Global.UserService.OwnUser.cid.ToString();

                // The signature input joins the role id, the start key, the timestamp and the end
                // key, in that order.
                string tpinfostr = roleid + STARTKEY + cur_time + ENDKEY;


                // Create a new instance of the MD5CryptoServiceProvider object.
                MD5 md5Hash = MD5.Create();

                // Convert the input string to a byte array and compute the hash.
                string retHash = GetMD5Hash(md5Hash, tpinfostr);

                // GetMD5Hash returns lowercase hex, so the signature is sent as 32 upper-case hex
                // characters.
                retHash = retHash.ToUpper();


                AndroidJavaClass jc1 = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject obj = jc1.GetStatic<AndroidJavaObject>("currentActivity");
                // The second argument is muid and cid joined by "_", not the bare role id used in
                // the hash.
                obj.Call("CreateCharacter", Global.UserService.OwnUser.nickname,
                    Global.UserService.OwnUser.muid + "_" + Global.UserService.OwnUser.cid.ToString(),
                    retHash, cur_time.ToString());
            }
        }
    }

    /// <summary>
    /// Hashes the UTF-8 bytes of the input and returns the 16-byte digest as hex.
    /// </summary>
    private static string GetMD5Hash(MD5 md5Hash, string input)
    {

        // Convert the input string to a byte array and compute the hash.
        byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

        // Create a new Stringbuilder to collect the bytes
        // and create a string.
        StringBuilder sBuilder = new StringBuilder();

        // Loop through each byte of the hashed data 
        // and format each one as a hexadecimal string.
        for (int i = 0; i < data.Length; i++)
        {
            // "x2" writes two lowercase digits per byte and keeps the leading zero, so 0x0A
            // becomes "0a".
            sBuilder.Append(data[i].ToString("x2"));
        }

        // Return the hexadecimal string.
        return sBuilder.ToString();
    }

}
