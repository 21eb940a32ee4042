using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

public static class g_FacebookSync
{
    /// <summary>
    /// Null until the user's info and friends are read after a login, then RetrieveInfoServer
    /// while SyncGame syncs the user's player with the server, then Ready.
    /// </summary>
    private static FacebookState m_state = FacebookState.Null;

    private static bool m_gotUserInfo = false;
    private static bool m_gotUserFriends = false;
    private static string m_lastFbUserId = string.Empty;
    private static string m_lastFbUserName = string.Empty;
    private static List<string> m_lastFbFriendIds = new List<string>();
    /// <summary>
    /// m_tryingToConnect is set from ConnectToFB until the user's info is read or the attempt
    /// fails; m_gotFBLoginError tells that the last attempt failed.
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
    /// Starts a login with read permissions (with a session already open, only the reading of
    /// the user's info). Returns false while an attempt runs or before the SDK is initialised.
    /// </summary>
    public static bool ConnectToFB()
    {
        if (m_tryingToConnect || !FB.IsInitialized)
        {
            return false;
        }

        m_tryingToConnect = true;
        m_gotFBLoginError = false;

        if (FB.IsLoggedIn)
        {
            RequestUserInfo();
        }
        else
        {
            FB.LogInWithReadPermissions(new List<string>() { "public_profile", "user_friends" }, CallbackOnLogin);
        }
        return true;
    }

    /// <summary>
    /// The caller sets the local player as the current one first.
    /// </summary>
    public static void DisconnectFB()
    {
        FB.LogOut();
        EnterState(FacebookState.Null);
    }

    private static void LeaveState(FacebookState newState)
    {
        // Logged out: the user read last is forgotten.
        if (newState == FacebookState.Null)
        {
            m_gotUserInfo = false;
            m_gotUserFriends = false;
            m_lastFbUserId = string.Empty;
            m_lastFbUserName = string.Empty;
            m_lastFbFriendIds.Clear();
        }
    }
    
    private static void EnterState(FacebookState newState)
    {
        LeaveState(newState);
        m_state = newState;

        if (newState == FacebookState.RetrieveInfoServer)
        {
            // The user's player (new the first time) becomes the current one, with the friends'
            // ids; SyncGame syncs it at once and the server answers with the friends' saves.
            PlayerSaveData player = g_SaveData.GetPlayerDataByFbId(m_lastFbUserId);
            if (player == null)
            {
                player = new PlayerSaveData(m_lastFbUserId, m_lastFbUserName);
                g_SaveData.SetPlayerDataByFbId(m_lastFbUserId, player);
            }
            player.GetFacebook().SetName(m_lastFbUserName);
            foreach (string friendId in m_lastFbFriendIds)
            {
                player.AddFriend(friendId);
            }
            player.m_immediateSync = true;
            g_SaveData.m_curPlayer = player;
            g_SaveData.Save();
            m_tryingToConnect = false;
        }
    }
    
    /// <summary>
    /// Pumped by SyncGame once the server's address is known. On the first update a save linked
    /// to Facebook connects again; the connection is Ready once the first sync has come back (or
    /// at once where syncing is off, as in the album).
    /// </summary>
    public static void Update()
    {
        if (m_firstStart && FB.IsInitialized)
        {
            m_firstStart = false;
            if (g_SaveData.m_curPlayer.GetFacebook().IsConnected())
            {
                ConnectToFB();
            }
        }

        if (m_state == FacebookState.RetrieveInfoServer && !SyncGame.g_awaitingSync &&
            (!g_SaveData.m_curPlayer.m_immediateSync || !SyncGame.g_syncEnabled))
        {
            EnterState(FacebookState.Ready);
        }
    }

    private static void RequestUserInfo()
    {
        m_gotUserInfo = false;
        m_gotUserFriends = false;
        FB.API("/me?fields=id,name", HttpMethod.GET, CallbackOnGetUserInfo);
        FB.API("/me/friends?fields=id,name", HttpMethod.GET, CallbackOnGetUserFriends);
    }

    private static void CallbackOnLogin(ILoginResult result)
    {
        if (result.Error != null || result.Cancelled || !FB.IsLoggedIn)
        {
            Console.LogError("FB login failed: " + (result.Cancelled ? "cancelled" : result.Error));
            m_gotFBLoginError = true;
            m_tryingToConnect = false;
            return;
        }

        RequestUserInfo();
    }

    private static void CallbackOnGetUserInfo(IGraphResult result)
    {
        if (result.Error != null)
        {
            OnUserInfoError(result.Error);
            return;
        }

        m_lastFbUserId = result.ResultDictionary["id"].ToString();
        m_lastFbUserName = result.ResultDictionary["name"].ToString();
        m_gotUserInfo = true;

        if (m_gotUserFriends)
        {
            EnterState(FacebookState.RetrieveInfoServer);
        }
    }

    private static void CallbackOnGetUserFriends(IGraphResult result)
    {
        if (result.Error != null)
        {
            OnUserInfoError(result.Error);
            return;
        }

        m_lastFbFriendIds.Clear();
        foreach (object friend in (List<object>)result.ResultDictionary["data"])
        {
            m_lastFbFriendIds.Add(((Dictionary<string, object>)friend)["id"].ToString());
        }
        m_gotUserFriends = true;

        if (m_gotUserInfo)
        {
            EnterState(FacebookState.RetrieveInfoServer);
        }
    }

    // The attempt fails (once, though both requests answer) and the session is closed.
    private static void OnUserInfoError(string error)
    {
        if (!m_tryingToConnect)
        {
            return;
        }

        Console.LogError("FB user info: " + error);
        m_gotFBLoginError = true;
        m_tryingToConnect = false;
        FB.LogOut();
        EnterState(FacebookState.Null);
    }

    public static void Awake()
    {
        if (!FB.IsInitialized)
        {
            FB.Init(onInitComplete, OnHideUnity);
        }
    }


    private static void OnHideUnity(bool isGameShown)
    {
        // The game is paused while a Facebook view covers it.
        Time.timeScale = isGameShown ? 1.0f : 0.0f;
    }

    private static void onInitComplete()
    {
        Console.Log("FB initialised, logged in: " + FB.IsLoggedIn);
    }
    
    private static void appRequestCallback(IAppRequestResult result)
    {
        // Each friend invited gives a sticker pack, up to 10 in all.
        if (result.Error == null && !result.Cancelled && result.To != null)
        {
            g_SaveData.m_curPlayer.AddInvitedFriends(new List<string>(result.To).Count);
            g_SaveData.Save();
        }
    }
    
    private static void appShareCallback(IShareResult result)
    {
        if (result.Error != null)
        {
            Console.LogError("FB share: " + result.Error);
        }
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
        FB.AppRequest(RemoveStringTags(msg), null, null, null, null, string.Empty, RemoveStringTags(title), appRequestCallback);
    }

    public static void Share(string name, string link, string caption, string description, string picture)
    {
        FB.FeedShare(string.Empty, new Uri(link), RemoveStringTags(name), RemoveStringTags(caption), RemoveStringTags(description), new Uri(picture), string.Empty, appShareCallback);
    }
}
