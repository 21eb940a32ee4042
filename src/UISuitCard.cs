/*
 * Drives one suit card in a suit picker. SetupCard hides or shows the card for the current
 * tutorial stage, stores whether the suit is allowed, enables its button collider and calls
 * EnterCardMode. EnterCardMode first runs LeaveCardMode for the old mode, refreshes the title and
 * border, then sets the tabs, depth and clickability for Story, Challenge or Endless from the save
 * data. In Endless mode a press goes through SuitCardPressed, which writes the selection to
 * g_SaveData.m_game and redraws through SelectSuit. Depth changes are either applied at once or
 * eased each frame in Update through m_repositionZ and m_posZ.
 */
using UnityEngine;
using System;

/// <summary>
/// Suit Mode
/// </summary>
public enum UISuitCardMode {
    Story,
    Challenge,
    Endless,
    /// <summary>
    /// Version has no case in EnterCardMode, so entering it only relocalizes the title, resets the
    /// border colour and restores the idle texture.
    /// </summary>
    Version
}

public class UISuitCard : MonoBehaviour
{
    /// <summary>
    /// Normal color of the card
    /// </summary>
    public Color m_normalColor;

    /// <summary>
    /// Selected color of the card
    /// </summary>
    public Color m_selectedColor;
    
    /// <summary>
    /// Normal border color of the card
    /// </summary>
    public Color m_normalBorderColor;
    
    /// <summary>
    /// Card background sprite
    /// </summary>
    public UISprite m_background;
    
    /// <summary>
    /// Card title label
    /// </summary>
    public UILabel m_title;
    
    /// <summary>
    /// Blue card tab
    /// </summary>
    public Transform m_blueTab;
    
    /// <summary>
    /// Blue card text
    /// </summary>
    public UILabel m_blueTabText;
    
    /// <summary>
    /// Grey card tab (...)
    /// </summary>
    public Transform m_greyTab;
    
    /// <summary>
    /// Grey card text
    /// </summary>
    public UILabel m_greyTabText;
    
    /// <summary>
    /// Current card mode
    /// </summary>
    [HideInInspector]
    public UISuitCardMode m_mode;
    
    /// <summary>
    /// Button to select and deselect an suit
    /// </summary>
    public UIButton m_buttonSelect;
    
    /// <summary>
    /// The border card
    /// </summary>
    public UISprite m_borderCard;
    
    /// <summary>
    /// The bottom img if card is selected
    /// </summary>
    public UISprite m_selectedSprite;
    
    /// <summary>
    /// The loc text in card
    /// </summary>
    public UILabel m_selectedLabel;
    
    /// <summary>
    /// The card suit info
    /// </summary>
    public SuitInfo m_info;
    
    /// <summary>
    /// Value if card if selected/allowed  
    /// </summary>
    [HideInInspector]
    public bool m_isAllowed;
    
    #region Particles
    /// <summary>
    /// Particles of super unlocked
    /// </summary>
    public Transform m_superUnlockParticles = null;
    #endregion
    #region Suit Texture
    /// <summary>
    /// Suit Texture
    /// </summary>
    public UITexture m_suitTexture;

    /// <summary>
    /// Flag to set or not screen offset 
    /// </summary>
    public bool m_suitTextureScreenOffsetHUse = false;

    /// <summary>
    /// Screen offset for suit card 
    /// </summary>
    public int m_suitTextureScreenOffsetH = -136;

    /// <summary>
    /// Max Width for suit card (0 for no limit)
    /// </summary>
    public int m_maxScreenWidth = 1412;

    /// <summary>
    /// Texture idle suit
    /// </summary>
    public Texture2D m_suitNormal;
    #endregion
    #region moveZ
    /// <summary>
    /// Set only by RepositionPosZ when repNow is false; while true, Update eases the local z toward
    /// m_posZ.
    /// </summary>
    bool m_repositionZ = false;
    float m_posZ = 0;
    #endregion
    private float m_superUnlockRepositionTimer = -1.0f;
    #region GoldenSuits
    /// <summary>
    /// Goldem switch
    /// </summary>
    public UIGoldenSwitchSource m_godlenSwitch;
    #endregion

    void Awake()
    {
        // Indexes SuitsAssets.m_suitTags by the gadget's integer value, so m_info must be assigned
        // and its gadget must fall inside that array.
        m_godlenSwitch.m_goldenSwitch = SuitsAssets.m_suitTags[(int)m_info.m_gadget] == SuitTag.Golden;
    }

    void Start()
    {
        // Set suit card's texture
        if(m_suitTextureScreenOffsetHUse)
        {
            // The width is only stretched to the screen when the flag is set in the inspector;
            // otherwise the prefab's scale is kept.
            SuitTextureWidth();
        }
       
        m_suitTexture.mainTexture = m_suitNormal;
        m_title.text = m_info.GetLocalizedName();
    }

    void OnEnable()
    {
        // Runs on every activation, so the texture scale follows the current Screen size each time
        // the card is shown again.
        if (m_suitTextureScreenOffsetHUse)
        {
            SuitTextureWidth();
        }
    }

    void Update()
    {
        if (m_repositionZ)
        {
            Vector3 p = transform.localPosition;
            // Moves z toward m_posZ through g_Misc.InterpolReal with a factor of 20 and the
            // frame's delta time.
            p.z = g_Misc.InterpolReal(p.z, m_posZ, 20, Time.deltaTime);
            transform.localPosition = p;
            // Once within 0.5 units the card snaps exactly onto the target and the flag is
            // cleared, so Update stops touching the position.
            if (Mathf.Abs(m_posZ - p.z) < 0.5f)
            {
                p.z = m_posZ;
                transform.localPosition = p;
                m_repositionZ = false;
            }
            // The width is recomputed every frame while the card moves.
            if (m_suitTextureScreenOffsetHUse)
            {
                SuitTextureWidth();
            }
        }
        
   }

    // Check if the card is unlocked and return true or false
    private bool IsUnlocked()
    {
        // Either the game-wide suit state or the current player's suit type being anything other
        // than Locked is enough to count the suit as unlocked.
        return (g_SaveData.m_game.GetSuitState(m_info.m_gadget) != SuitState.Locked || 
                g_SaveData.m_curPlayer.GetSuitType(m_info.m_gadget) != SuitType.Locked);
    }

    // Initialize mode in this card
    private void EnterCardMode(UISuitCardMode newMode)
    {
        // Leave current mode in case it have one
        LeaveCardMode();

        // Set mode
        m_mode = newMode;
        // These common resets run before the mode switch, so each branch starts from the plain
        // title, normal border and idle texture.
        LocalizeCard();
        ResetColors();
        m_suitTexture.mainTexture = m_suitNormal;
        
        // Check if suit is soon available or blocked and set it as actived or not
        bool suitBlocked = (SuitsAssets.m_suitSoon[(int)m_info.m_gadget] || SuitsAssets.m_suitBlocked[(int)m_info.m_gadget]);

        switch (m_mode)
        {
            // In story mode
            case UISuitCardMode.Story:
				// Story mode never shows a selected state, so the selection sprite and label are
				// hidden up front.
				NGUITools.SetActive(m_selectedSprite.gameObject, false);
				NGUITools.SetActive(m_selectedLabel.gameObject, false);
                // Only an allowed suit that is neither coming soon nor blocked gets raised to z
                // -600 and tabs based on its unlock state; otherwise it stays at z 0 with a grey
                // tab and no collider.
                if (m_isAllowed && !suitBlocked)
                {
                    // With repNow true the z is set at once and no eased move is started.
                    RepositionPosZ(-600, true);
                    bool suitState = IsUnlocked();
                    // The None gadget never counts as new; other suits are new while their
                    // game-wide state is UnlockedNew.
                    bool newSuit = m_info.m_gadget != Gadget.None && g_SaveData.m_game.GetSuitState(m_info.m_gadget) == SuitState.UnlockedNew;

                    // Show text if suit wasn't from new tutorial or if suit wasn't unlocked at all
                    if (!newSuit && !suitState && !g_AllLevels.GetSelLevel().IsExclusiveLevel()) 
                    {
                        // Reached for a locked suit that is not new, on a level that is not
                        // exclusive: both tabs are cleared, then the blue tab shows the unlock
                        // text.
                        NGUITools.SetActive(m_greyTab.gameObject, false);
                        NGUITools.SetActive(m_blueTab.gameObject, false);
                        if (!suitState)
                        {
                            m_blueTabText.text = Localization.Localize("SuitCard_Unlock");
                            NGUITools.SetActive(m_blueTab.gameObject, true);
                        }                        
                    }
                    else if (g_AllLevels.GetSelLevel().IsExclusiveLevel())
                    {
                        // On an exclusive level the blue free-pass tab wins over the new and
                        // unlocked cases.
                        m_blueTabText.text = Localization.Localize("Suits_Card_Freepass");
                        NGUITools.SetActive(m_greyTab.gameObject, false);
                        NGUITools.SetActive(m_blueTab.gameObject, true);
                    }
                    else if (newSuit)
                    {
                        // For a new suit the text is written, but both tabs stay hidden here.
                        m_blueTabText.text = Localization.Localize("Suits_Card_New");
                        NGUITools.SetActive(m_greyTab.gameObject, false);
                        NGUITools.SetActive(m_blueTab.gameObject, false);
                    }
                    else
                    {
                        NGUITools.SetActive(m_greyTab.gameObject, false);
                        NGUITools.SetActive(m_blueTab.gameObject, g_AllLevels.GetSelLevel().IsExclusiveLevel());
                    }
                }
                else
                {
                    RepositionPosZ(0, true);
                    NGUITools.SetActive(m_greyTab.gameObject, true);
                    NGUITools.SetActive(m_blueTab.gameObject, false);
                    // suitBlocked picks the coming-soon text; otherwise the card is grey only
                    // because m_isAllowed is false.
                    m_greyTabText.text = (suitBlocked ? Localization.Localize("Suit_ComingSoon") : Localization.Localize("Suits_Card_Not_Available"));
                    // With the collider off the card ignores presses until SetupCard or SelectSuit
                    // turns it back on.
                    m_buttonSelect.GetComponent<Collider>().enabled = false;
                }
                break;

            // In challenge mode
            case UISuitCardMode.Challenge:
				NGUITools.SetActive(m_selectedSprite.gameObject, false);
				NGUITools.SetActive(m_selectedLabel.gameObject, false);
                // Same as the Story branch except the last else, which hides the blue tab outright
                // instead of tying it to the exclusive-level check.
                if (m_isAllowed && !suitBlocked)
                {
				    RepositionPosZ(-600, true);
					bool suitState = IsUnlocked();
					bool newSuit = m_info.m_gadget != Gadget.None && g_SaveData.m_game.GetSuitState(m_info.m_gadget) == SuitState.UnlockedNew;

					// Show text if suit wasn't from new tutorial or if suit wasn't unlocked at all
					if (!newSuit && !suitState && !g_AllLevels.GetSelLevel().IsExclusiveLevel()) 
					{
                        NGUITools.SetActive(m_greyTab.gameObject, false);
						NGUITools.SetActive(m_blueTab.gameObject, false);
						if (!suitState)
						{
							m_blueTabText.text = Localization.Localize("SuitCard_Unlock");
							NGUITools.SetActive(m_blueTab.gameObject, true);
						}                        
					}
                    else if (g_AllLevels.GetSelLevel().IsExclusiveLevel())
                    {
                        m_blueTabText.text = Localization.Localize("Suits_Card_Freepass");
                        NGUITools.SetActive(m_greyTab.gameObject, false);
                        NGUITools.SetActive(m_blueTab.gameObject, true);
                    }
					else if (newSuit)
					{
						m_blueTabText.text = Localization.Localize("Suits_Card_New");
                        NGUITools.SetActive(m_greyTab.gameObject, false);
						NGUITools.SetActive(m_blueTab.gameObject, false);
					}
					else
					{
						NGUITools.SetActive(m_greyTab.gameObject, false);
						NGUITools.SetActive(m_blueTab.gameObject, false);
					}
                }
                else
                {
                    RepositionPosZ(0, true);
                    NGUITools.SetActive(m_greyTab.gameObject, true);
                    NGUITools.SetActive(m_blueTab.gameObject, false);
                    m_greyTabText.text = (suitBlocked ? Localization.Localize("Suit_ComingSoon") : Localization.Localize("Suits_Card_Not_Available"));
                    m_buttonSelect.GetComponent<Collider>().enabled = false;
                }
                break;

            // In endless mode
            case UISuitCardMode.Endless:
			    // Endless mode raises the card without checking m_isAllowed; only suitBlocked can
			    // ground it.
			    RepositionPosZ(-600, true);
				NGUITools.SetActive(m_greyTab.gameObject, false);
                
                if (!suitBlocked)
                {
                    if (this.IsUnlocked())
                    {
                        // Restores the selection stored in the game save, so the card reflects
                        // earlier choices.
                        SelectSuit(g_SaveData.m_game.IsSuitSelected(m_info.m_gadget));
                    }
                    else
                    {
                        // SelectSuit hides the blue tab, so the unlock tab has to be shown after
                        // it. SelectSuit also re-enables the collider, so a locked card can still
                        // be pressed.
                        SelectSuit(false);
                        m_blueTabText.text = Localization.Localize("SuitCard_Unlock");
                        NGUITools.SetActive(m_blueTab.gameObject, true);
						NGUITools.SetActive(m_selectedSprite.gameObject, false);
						NGUITools.SetActive(m_selectedLabel.gameObject, false);                  
                    }                    
                }
                else
                {
                    RepositionPosZ(0, true);
                    NGUITools.SetActive(m_greyTab.gameObject, true);
                    NGUITools.SetActive(m_blueTab.gameObject, false);
                    // This branch runs only when suitBlocked is true, so the grey tab always reads
                    // Suit_ComingSoon here.
                    m_greyTabText.text = (suitBlocked ? Localization.Localize("Suit_ComingSoon") : Localization.Localize("Suits_Card_Not_Available"));
                    m_buttonSelect.GetComponent<Collider>().enabled = false;
                }
                break;
        }
    }
    
    /// <summary>
    /// Runs against the mode being left, before m_mode is overwritten. Only Endless has cleanup,
    /// which clears the visual selection without touching the saved selection.
    /// </summary>
    private void LeaveCardMode() 
    {
        // Do stuff depending on current mode
        switch (m_mode)
        {
            case UISuitCardMode.Endless:
                // Set suit card as disabled
                this.SelectSuit(false);
                break;
        }
    }

    public void SuitTextureWidth()
    {
        // Scales a virtual height of 2048 by the aspect ratio: at 1920x1080 this gives 3640,
        // clamped to 1412 by the default limit, and the default offset of -136 leaves an x scale
        // of 1276.
        int screenWidth = (int)(2048.0f * Screen.width / Screen.height);
        if (m_maxScreenWidth > 0)
        {
            screenWidth = Mathf.Min(screenWidth, m_maxScreenWidth);
        }
        m_suitTexture.transform.localScale = new Vector3 (screenWidth + m_suitTextureScreenOffsetH, m_suitTexture.transform.localScale.y, m_suitTexture.transform.localScale.z);
        // The horizontal UV width equals the quad's width to height ratio, centred by starting at
        // (1 - t) / 2. For example, t = 0.8 samples from 0.1 to 0.9.
        float t = m_suitTexture.transform.localScale.x / m_suitTexture.transform.localScale.y;
        m_suitTexture.uvRect = new Rect ((1.0f-t)*0.5f, 0.0f, t, 1.0f);
    }

    /// <summary>
    /// With repNow true only the z is written and m_repositionZ is left as is, so an eased move
    /// already running keeps going toward the earlier m_posZ.
    /// </summary>
    public void RepositionPosZ(float posZ,bool repNow = false)
    {
        if (repNow)
        {
            this.transform.localPosition = new Vector3(this.transform.localPosition.x, this.transform.localPosition.y, posZ);
        }
        else
        {
            m_posZ = posZ;
            m_repositionZ = true;
        }
    }

    /// <summary>
    /// Flag to change the button if a suit card has been selected and put a blue background if isnt
    /// </summary>
    public void SelectSuit(bool selected)
    {
        bool newSuit = m_info.m_gadget != Gadget.None && g_SaveData.m_game.GetSuitState(m_info.m_gadget) == SuitState.UnlockedNew;
        // Every branch hides the blue tab. The new-suit branch only differs by preloading the
        // tab's text.
        if (selected)
		{
			NGUITools.SetActive(m_blueTab.gameObject, false);
			NGUITools.SetActive(m_selectedSprite.gameObject, true);
			NGUITools.SetActive(m_selectedLabel.gameObject, true);
		}
		else if (!selected && newSuit)
		{
			m_blueTabText.text = Localization.Localize("Suits_Card_New");
			NGUITools.SetActive(m_blueTab.gameObject, false);
			NGUITools.SetActive(m_selectedSprite.gameObject, false);
			NGUITools.SetActive(m_selectedLabel.gameObject, false);
		}
		else if (!selected && !newSuit)
		{
			NGUITools.SetActive(m_blueTab.gameObject, false);
			NGUITools.SetActive(m_selectedSprite.gameObject, false);
			NGUITools.SetActive(m_selectedLabel.gameObject, false);
		}
		{
			// A selected card gets a white border; an unselected one goes back to
			// m_normalBorderColor.
			m_borderCard.color = (!selected ? m_normalBorderColor : Color.white);
		}
		// Overrides the sprite state set in the branches above, so only the label depends on them.
		NGUITools.SetActive(m_selectedSprite.gameObject, selected);
        m_suitTexture.mainTexture = m_suitNormal;
        // Re-enables the collider that SuitCardPressed disabled.
        m_buttonSelect.GetComponent<Collider>().enabled = true;
    }

    public void ResetColors()
    {
        m_borderCard.color = m_normalBorderColor;
    }

    /// <summary>
    /// Disables input, asks the save data to flip the selection, then redraws from the stored value
    /// rather than the requested one, so the card shows what the save actually holds. Returns true
    /// in every case.
    /// </summary>
    public bool SuitCardPressed(bool selected, bool isNew)
    {
        m_buttonSelect.GetComponent<Collider>().enabled = false;
        g_SaveData.m_game.SuitSelect(m_info.m_gadget, !selected);
        this.SelectSuit(g_SaveData.m_game.IsSuitSelected(m_info.m_gadget));
        return true;
    }

    /// <summary>
    /// Localize suit card names and tabs
    /// </summary>
    public void LocalizeCard()
    {
        // Reads the SuitInfo on this same GameObject rather than m_info, so that component must be
        // present here.
        SuitInfo base_suit = transform.GetComponent<SuitInfo>();

        m_title.text = (base_suit.GetLocalizedName());
          
    }
    
    /// <summary>
    /// Tutorial filtering: Stage_2 keeps only the Arrow card, Stage_3 keeps None and Arrow, and
    /// Stage_4 keeps None, Arrow and Bomb. Any other value activates the card.
    /// </summary>
    public void SetupCard(UISuitCardMode mode, bool isAllowed, StorySuitTutorial suitTutorial = StorySuitTutorial.Null)
    {
        if (suitTutorial == StorySuitTutorial.Stage_2)
        {
            if (m_info.m_gadget != Gadget.Arrow)
            {
	            NGUITools.SetActive(gameObject, false);
                // Returning early skips m_isAllowed and EnterCardMode, so a hidden card keeps its
                // previous setup.
                return;
            }
        }
        else if (suitTutorial == StorySuitTutorial.Stage_3)
        {
            if (m_info.m_gadget != Gadget.None && m_info.m_gadget != Gadget.Arrow)
            {
	            NGUITools.SetActive(gameObject, false);
                return;
            }
        }
        else if (suitTutorial == StorySuitTutorial.Stage_4)
        {
            // On level 4 the Bomb card is forced active. Elsewhere it is hidden until the player's
            // level 4 is unlocked, but hidden Bomb cards are still set up below. The None and
            // Arrow cards keep whatever active state they already had.
            if (g_AllLevels.GetSelLevel().m_levelNum == 4)
            {
                if (m_info.m_gadget == Gadget.Bomb)
                {
					NGUITools.SetActive(gameObject, true);
                }
            }
            else if (m_info.m_gadget == Gadget.Bomb && !g_SaveData.m_curPlayer.GetLevel(4).IsUnlocked())
            {
                NGUITools.SetActive(gameObject, false);
            }

            if (m_info.m_gadget != Gadget.None && m_info.m_gadget != Gadget.Arrow && m_info.m_gadget != Gadget.Bomb)
            {
	            NGUITools.SetActive(gameObject, false);
                return;
            }            
        }
        else
        {
	        NGUITools.SetActive(gameObject, true);
        }

        m_isAllowed = isAllowed;
        // The collider is enabled before EnterCardMode, because the blocked and not-allowed
        // branches disable it again.
        m_buttonSelect.GetComponent<Collider>().enabled = true;
        EnterCardMode(mode);
    }

}
