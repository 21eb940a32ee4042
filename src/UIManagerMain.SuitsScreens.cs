/*
 * Fills in the suits selection screen either for a selected challenge level or for endless play,
 * and asks for daily rewards at most once per day. The challenge path shows the level number, star
 * and sticker state and a free pass popup on exclusive levels, enables only the suit cards the
 * level allows, and picks which suit to center on. The endless path hides the star and sticker
 * widgets, shows a help dialog and enables every card. Both reset m_storySuitTutorial to Null,
 * route card select buttons to this manager, and center the list only when m_centerSuitList is
 * set, clearing it afterwards.
 */
using UnityEngine;
using HutongGames.PlayMaker;

public partial class UIManagerMain : UIManager 
{
    void ScreenSuitsChallenge()
    {
        Transform screenSuits = FindTransform("ScreenSuits", transform);
        Transform barsSuits = FindTransform("ScreenSuitsBars", transform);
        Transform panelBG = FindTransform("PanelBG", screenSuits);
        

        Transform titleT = FindTransform("WorldName", barsSuits);
        titleT.GetComponent<UILabel>().text = string.Format(Localization.Localize("Suits_Level_Num"), 
                                                                             g_AllChallenges.GetSelLevelNum());
        // GetSelLevelNum is one-based, so level 3 reads saved slot GetLevel(2).
        LevelSaveData levelSave = g_AllChallenges.GetSelChallengeBase().GetLevel(g_AllChallenges.GetSelLevelNum() - 1);

        NGUITools.SetActive(m_suitsScreenStars.gameObject, true);
        UICheckbox[] stars =  new UICheckbox[3];
        // The array slot, not the object name, sets which star index a checkbox shows: slot 0 is
        // CheckStar_3 and slot 2 is CheckStar_1, and slot c drives both GetStarAt(c) and
        // HasStar(c).
        stars[0] = FindTransform("CheckStar_3", barsSuits).GetComponent<UICheckbox>();
        stars[2] = FindTransform("CheckStar_1", barsSuits).GetComponent<UICheckbox>();
        stars[1] = FindTransform("CheckStar_2", barsSuits).GetComponent<UICheckbox>();
        for (int c=0; c<stars.Length; c++)
        {
            // The star type comes from the selected entry in g_AllLevels, while the earned state
            // comes from the g_AllChallenges save, so both must point at the same level.
            bool goldStar =  g_AllLevels.m_challengeLevels[g_AllLevels.GetSelChallengeLevelIndex()].GetStarAt(c) == StarType.Golden;
            string background =  goldStar ? "StarGold_off": "Star_off";
            string checker = goldStar ? "StarGold_on": "Star_on";
            
            stars[c].isChecked = levelSave.HasStar(c);
            FindTransform("Background", stars[c].transform).GetComponent<UISprite>().spriteName = background;
            FindTransform("On", stars[c].transform).GetComponent<UISprite>().spriteName = checker;
        }

        LevelData levelData = g_AllLevels.GetSelLevel();
        bool exclusiveLevel = levelData.IsExclusiveLevel();

        NGUITools.SetActive(m_suitStickerCheck.gameObject, true);
        // Yes and No are driven by the same check, so exactly one of them is visible.
        NGUITools.SetActive(m_suitStickerCheck.Find("Yes").gameObject, levelSave.CheckStickersPackTaken());
        NGUITools.SetActive(m_suitStickerCheck.Find("No").gameObject, !levelSave.CheckStickersPackTaken());

        // Endless records
        Transform panel = FindTransform("PanelAchievements", barsSuits);
        NGUITools.SetActive(FindTransform("ButtonLevelRanking", panel).gameObject, true);

        // popup
        Transform msgFreepass = FindTransform("LabelTitle", m_suitsFreePassBG);
        Transform msgFreepass2 = FindTransform("LabelMessage", m_suitsFreePassBG);
        NGUITools.SetActive(msgFreepass.gameObject, exclusiveLevel);
        NGUITools.SetActive(msgFreepass2.gameObject, exclusiveLevel);

        NGUITools.SetActive(m_suitsTutorialDialog.gameObject, false);
        NGUITools.SetActive(m_btCloseSuitsTutorialDialog.gameObject, false);
        NGUITools.SetActive(FindTransform("Label", panelBG).gameObject, !exclusiveLevel);
        m_storySuitTutorial = StorySuitTutorial.Null;

        // Nullable candidates handed to Center; each stays null when no card fits its rule.
        Gadget? exclusiveGad = null;
        Gadget? selGad = null;
        Gadget? selectableGad = null;

        foreach(Transform suitTr in m_suitPrefabs){
            if(!suitTr)
                continue;

            UISuitCard card = suitTr.GetComponent<UISuitCard>();
            SuitInfo suiti = suitTr.GetComponent<SuitInfo>();
            bool enableCard = false;
            
            // With no allowed suit list, the inner loop is skipped and every card is set up
            // disabled.
            if(levelData.m_allowedSuits != null)
              foreach (GadgetLevel gadLev in levelData.m_allowedSuits)
            {
                SuitType suitType = g_SaveData.m_curPlayer.GetSuitType(gadLev.m_gadget);
                // A card is enabled only when its gadget is in the level's allowed list; break
                // stops at the first match.
                if (gadLev.m_gadget == suiti.m_gadget)
                {
                    // mark free pass suit
                    if (exclusiveLevel){
                        m_suitsFreePassText = Localization.Localize("Suits_Freepass_Msg");
                        UILabel msgFreepass2Label = msgFreepass2.GetComponent<UILabel>();
                        msgFreepass2Label.text = string.Format(m_suitsFreePassText, suiti.GetLocalizedName());
                        exclusiveGad = suiti.m_gadget;
                    }
                    // mark last selected suit
                    else if (!selGad.HasValue && g_SaveData.m_game.GetLastSelSuit() == suiti.m_gadget){
                        selGad = suiti.m_gadget;
                        selectableGad = null;
                    }
                    // first selectable suit
                    else if (!selectableGad.HasValue && !selGad.HasValue){
                        selectableGad = suiti.m_gadget;
                    }
                    
                    enableCard = true;
                    break;
                }
            }
            // Select button messages go to this manager's game object.
            card.m_buttonSelect.GetComponent<UIButtonMessage>().target = base.gameObject;
            card.SetupCard(UISuitCardMode.Challenge, enableCard, StorySuitTutorial.Null);
        }

        if (m_centerSuitList)
        {
            // The flag is cleared first so the list is centered once per request, not on every
            // refresh.
            m_centerSuitList = false;
            m_suitsList.GetComponent<AdjustSuitsGrid>().Center(exclusiveGad, selGad, selectableGad);
        }
    }

    void ScreenSuitsEndless()
    {
        Transform screenSuits = FindTransform("ScreenSuits", transform);
        Transform barsSuits = FindTransform("ScreenSuitsBars", transform);
        Transform panelBG = FindTransform("PanelBG", screenSuits);
        

        Transform titleT = FindTransform("WorldName", barsSuits);
        titleT.GetComponent<UILabel>().text = Localization.Localize("Endless_HelpSuitsTitle");

        // Endless records
        Transform panel = FindTransform("PanelAchievements", barsSuits);

        // popup
        Transform msgFreepass = FindTransform("LabelTitle", m_suitsFreePassBG);
        Transform msgFreepass2 = FindTransform("LabelMessage", m_suitsFreePassBG);
        NGUITools.SetActive(FindTransform("Label", panelBG).gameObject, false);
        NGUITools.SetActive(msgFreepass.gameObject, false);
        NGUITools.SetActive(msgFreepass2.gameObject, false);

        // Hide star stuff
        NGUITools.SetActive(m_suitsScreenStars.gameObject, false);
        NGUITools.SetActive(m_suitStickerCheck.gameObject, false);


        UILabel msgSuitsTitle = FindTransform("LabelTitle", m_suitsTutorialDialog).GetComponent<UILabel>();
        UILabel msgSuitsMsg   = FindTransform("LabelMessage", m_suitsTutorialDialog).GetComponent<UILabel>();
        UILabel msgSuitsNoTitle     = FindTransform("LabelNoTitle", m_suitsTutorialDialog).GetComponent<UILabel>();
        msgSuitsTitle.text = "";
        msgSuitsMsg.text = "";
        msgSuitsNoTitle.text = Localization.Localize("Endless_HelpSuits");
        m_storySuitTutorial = StorySuitTutorial.Null;

        // The endless tutorial flag is dropped when the player has no endless record above zero.
        if (m_showEndlessSuitTutorial && 
            g_SaveData.m_curPlayer.GetEndlessRecord() <= 0)
        {
            m_showEndlessSuitTutorial = false;
        }

        // Unlike the challenge path, which hides it, the help dialog is always shown here, with
        // only the untitled label filled.
        NGUITools.SetActive(m_suitsTutorialDialog.gameObject, true);
        
        m_updateEndlessButton = true;

        // scroll to suit just purchased
        if (m_userPurchasedSuit){
            // The purchase flag is consumed and a one second timer started for scrolling to the
            // bought suit.
            m_userPurchasedSuit = false;
            m_suitPurchasedTimer = 1.0f; // 1 second
        }

        foreach (Transform suitTr in m_suitPrefabs)
        {
            if(!suitTr)
                continue;
            
            UISuitCard card = suitTr.GetComponent<UISuitCard>();
            card.m_buttonSelect.GetComponent<UIButtonMessage>().target = base.gameObject;
            // Every card is enabled in endless mode, with no allowed suit filter.
            card.SetupCard(UISuitCardMode.Endless, 
                                   true, StorySuitTutorial.Null);
        }

        if (m_centerSuitList)
        {
            m_centerSuitList = false;
            // No preferred suit is passed, so centering gets no candidate.
            m_suitsList.GetComponent<AdjustSuitsGrid>().Center(null, null, null);
        }
    }

    void CheckForDailyRewards()
    {
        int today = DailyRewardsInfo.Today();
        if (m_lastRequestDailyRewardsDay != today)
        {
            // The day is stored only when the request call returns true, so a failed call leaves
            // it unchanged and the next check retries.
            if (SyncGame.RequestDailyRewards(g_SaveData.m_game.GetLanguageName()))
                m_lastRequestDailyRewardsDay = today;
        }
    }

}
