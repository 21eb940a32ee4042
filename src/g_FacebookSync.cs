using System;
using UnityEngine;
using Facebook.Unity;

public static class g_FacebookSync
{
    /// <summary>
    /// m_state starts at Null and nothing shown changes it, so IsConnectionReady stays false.
    /// </summary>
    private static FacebookState m_state = FacebookState.Null;

    private static bool m_gotUserInfo = false;
    private static bool m_gotUserFriends = false;
    private static string m_lastFbUserId = string.Empty;
    private static string m_lastFbUserName = string.Empty;
    /// <summary>
    /// These flags are only read here, never set, so IsTryingToConnect and IsConnectionError stay
    /// false.
    /// </summary>
    private static bool m_tryingToConnect = false;
    private static bool m_gotFBLoginError = false;
    private static bool m_firstStart = true;

    public static FacebookState GetState()
    {
        return m_state;
    }

    
    /// <summary>
    /// Reads the SDK login flag directly, so it can be true while m_state is not Ready.
    /// </summary>
    public static bool IsConnectedToFacebook()
    {
        return FB.IsLoggedIn;
    }

    public static bool IsConnectionReady()
    {
        return m_state == FacebookState.Ready;
    }

    public static bool IsConnectionError()
    {
        return m_gotFBLoginError;
    }

    public static bool IsTryingToConnect()
    {
        return m_tryingToConnect;
    }

    /// <summary>
    /// Always returns false and changes no state, so callers never see a connection attempt start.
    /// </summary>
    public static bool ConnectToFB()
    {
        return false;
    }

    public static void DisconnectFB()
    {
    }

    private static void LeaveState(FacebookState newState)
    {
    }
    
    private static void EnterState(FacebookState newState)
    {
    }
    
    /// <summary>
    /// Update, Awake and the callbacks have empty bodies.
    /// </summary>
    public static void Update()
    {
    }

    private static void CallbackOnGetUserInfo(IGraphResult result)
    {
    }

    private static void CallbackOnGetUserFriends(IGraphResult result)
    {
    }

    public static void Awake()
    {
    }


    private static void OnHideUnity(bool isGameShown)
    {
    }

    private static void onInitComplete()
    {
    }
    
    private static void appRequestCallback(IAppRequestResult result)
    {
    }
    
    private static void appShareCallback(IShareResult result)
    {
    }

    /// <summary>
    /// Only "&amp;nbsp;" entities are removed; other tags or entities pass through unchanged. A
    /// null text throws.
    /// </summary>
    static string RemoveStringTags(string text)
    {
        return text.Replace("&nbsp;", string.Empty);
    }

    public static void InviteFriend(string title, string msg)
    {
    }

    public static void Share(string name, string link, string caption, string description, string picture)
    {
    }
}
