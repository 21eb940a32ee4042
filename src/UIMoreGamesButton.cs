/*
 * Shows an icon for another game and opens that game's page when pressed. The game is picked by an
 * index saved in PlayerPrefs, taken modulo the NewGame count. The button is active only when
 * Billing.m_showNewGames is positive and the endless-mode unlock level is unlocked. It is
 * deactivated when AMenu.off_ctr is false.
 */
using UnityEngine;

public class UIMoreGamesButton : MonoBehaviour
{
    public UITexture m_gameIconTex;
    public Texture2D[] m_gameIcons;
    // Use this for initialization
    void Start()
    {
        bool activate_game = Billing.m_showNewGames > 0 && g_SaveData.m_curPlayer.GetLevel(g_Globals.m_endlessModeUnlockLevel).IsUnlocked();
        NGUITools.SetActive(gameObject, activate_game);
        // Skips past a game with an empty URL before its icon is chosen.
        if (AskForNewGame.GetNewGameURL(GetNewGameToShow()).Length == 0)
            SeekNextGameToShow();
        if (activate_game)
        {
            // m_gameIcons is indexed by NewGame value, so it needs one texture per value.
            m_gameIconTex.mainTexture = m_gameIcons[(int)GetNewGameToShow()];
        }

        if (AMenu.off_ctr)
        {
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    void ButtonPress()
    {
        AskForNewGame.ShowNewGamePage(GetNewGameToShow());
        // Advances after opening the page, so the next press offers another game.
        SeekNextGameToShow();
        m_gameIconTex.mainTexture = m_gameIcons[(int)GetNewGameToShow()];
    }

    public static NewGame GetNewGameToShow()
    {
        // A missing key falls back to GetNewGameDefault. A stored 5 with 3 NewGame values shows
        // value 2.
        return (NewGame)(PlayerPrefs.GetInt(GetPlayerPrefsVarNameGame(), (int)AskForNewGame.GetNewGameDefault()) % System.Enum.GetValues(typeof(NewGame)).Length);
    }

    static string GetPlayerPrefsVarNameGame()
    {
        return "mgb_Android";
    }

    public static void SeekNextGameToShow()
    {
        // Tries at most once per NewGame value. With 3 values and no URL for any, it ends on the
        // index it started from.
        for (int i = 0; i < System.Enum.GetValues(typeof(NewGame)).Length; i++)
        {
            PlayerPrefs.SetInt(GetPlayerPrefsVarNameGame(), (PlayerPrefs.GetInt(GetPlayerPrefsVarNameGame(), (int)AskForNewGame.GetNewGameDefault()) + 1) % System.Enum.GetValues(typeof(NewGame)).Length);
            if (AskForNewGame.GetNewGameURL(GetNewGameToShow()).Length > 0)
                break;
        }
    }
}
