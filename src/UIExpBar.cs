/*
 * Drives the player's experience bar, Facebook portrait and start-menu buttons from the current
 * player's save data. In Notification mode, GiveXP adds XP and sets a target value and fill.
 * Update then counts the label and eases the fill toward them, and starts a close timer that
 * raises m_updateVisibility. In DoNotShow mode, Update copies the saved XP, level and fill
 * straight into the bar each frame. The SetVisible methods pick, per screen, between the bar, the
 * level-up button and the other buttons.
 */
using UnityEngine;

public class UIExpBar : MonoBehaviour
{
	public ExpBarType m_expBarType = ExpBarType.Notification;

	[HideInInspector]
	public bool		m_updateVisibility;

	public AudioClip	m_sndExpCount;

	// Referenciar componentes:
	public Transform		m_barPanel;
	public UITextureAlphaMask m_fbPortrait;
	public UISprite		m_expBarSprite;
	public UISprite		m_expBarSpriteGradient;
	public UILabel		m_expLabel;
	public UILabel		m_levelLabel;
	public GameObject	m_loadingFX;
	public AudioClip 	m_sndGivePoints;
	public AudioClip 	m_sndLevelUp;

	// Botón "Start"
	public Transform		m_startFBButton;
	public UILabel		m_startFBButtonLabel;
	public Transform		m_startFBInfoButton;
	public Transform		m_startRankingButton;
	public Transform		m_startLevelUpButton;
	public UILabel		m_startLevelUpLabel;
	public Transform		m_mapReturnButton;
	public Transform		m_mapAchievementsButton;
	public Transform 	m_counterAchievementsPanel;
	public UILabel		m_counterAchievementsLabel;
	public Transform		m_levelUpParticles;
	public Transform		m_xpFeedback;

	[HideInInspector]
	public bool		m_playLevelUpParticles;

	[HideInInspector]
	public bool		m_barNotConnectedVisible;

	/// <summary>
	/// Displayed XP: counted toward m_targetExpValue in Notification mode, copied from save data by
	/// UpdateExpBarStuff.
	/// </summary>
	private double		m_expValue = -1;
	private double		m_targetExpValue;
	private float		m_targetFill;

	/// <summary>
	/// Negative means no countdown is running; a finished count sets it to 1 or 2 seconds.
	/// </summary>
	private float		m_closeTimer = -1;

	public Texture		m_defaultPortrait;
	/// <summary>
	/// Captured at Start from the portrait's alpha texture and put back whenever a new profile
	/// picture is assigned.
	/// </summary>
	private Texture		m_defaultMask;

	private void Start()
	{
		if(m_defaultMask == null){
			m_defaultMask = m_fbPortrait.alphaTexture;
		}
		if (!AMenu.off_ctr) { m_expLabel.transform.localPosition = new Vector3(-188.0f, 100.0f, -100.0f); }
	}

	private void Update()
	{
		float dt = Time.deltaTime;

		UpdateExpBar( dt );

		// When connected, a newly arrived picture is assigned with the portrait hidden for that
		// frame; on the next frame the textures match and the portrait is shown. The loading
		// effect shows while no picture is available.
		if(g_SaveData.m_curPlayer.GetFacebook().IsConnected()){
			Texture2D profilePicture = g_SaveData.m_curPlayer.GetFacebook().GetPictureTex2D();
			if(profilePicture != null &&  m_fbPortrait.mainTexture != profilePicture){
				NGUITools.SetActive( m_fbPortrait.gameObject, false );
				m_fbPortrait.alphaTexture = m_defaultMask;
				m_fbPortrait.mainTexture = profilePicture;
			} else {
				NGUITools.SetActive( m_fbPortrait.gameObject, profilePicture != null );
			}

			NGUITools.SetActive( m_loadingFX, profilePicture == null );
		} else {
			// When disconnected, the default portrait is reassigned only if it differs.
			if(m_fbPortrait.mainTexture != m_defaultPortrait){
				m_fbPortrait.mainTexture = m_defaultPortrait;
			}
			NGUITools.SetActive( m_loadingFX, false );
		}
	}
	
	private void UpdateExpBar( float dt )
	{
		switch( m_expBarType )
		{
			case ExpBarType.Notification:
			{
				// Counts up toward the target while the fill eases; the fill is set to its target
				// when the count finishes.
				if(m_targetExpValue > m_expValue){
					m_expValue = g_Misc.InterpolPoints(m_expValue, m_targetExpValue, 8.0f, dt, 1 );
					m_expBarSprite.fillAmount = g_Misc.InterpolReal( m_expBarSprite.fillAmount, m_targetFill, 4.0f, dt );
					m_expBarSpriteGradient.fillAmount = m_expBarSprite.fillAmount;

					m_expLabel.text = g_Misc.PointsToString((int)m_expValue, false)+" \\xp";
				} else if(System.Math.Abs(m_targetExpValue - m_expValue) < 0.001){
					m_expBarSprite.fillAmount = m_targetFill;
					m_expBarSpriteGradient.fillAmount = m_expBarSprite.fillAmount;
					m_targetExpValue = 0;
					m_targetFill = 0;

					// Without a level-up the bar closes after 1 second; a level-up plays the
					// sound, particles and a fill alpha tween and waits 2 seconds.
					if(!m_playLevelUpParticles){
						m_closeTimer = 1;
					} else {
						if(m_sndLevelUp){
							SoundMan.Play(m_sndLevelUp, transform.position);
						}
						m_closeTimer = 2;
						m_levelUpParticles.GetComponent<ParticleSystem>().Play();

						TweenAlpha ta = m_expBarSprite.GetComponent<TweenAlpha>();
						ta.Reset();
						ta.Play(true);
					}
				}

				if(m_closeTimer >= 0){
					m_closeTimer -= dt;
					// The timer stops once negative, so the flag is raised at most once per
					// finished count, and only if no new target is pending by then.
					if(m_closeTimer < 0 && m_targetExpValue <= 0){
						m_updateVisibility = true;
					}
				}
			}
			break;
			
			case ExpBarType.DoNotShow:
			{
				// DoNotShow mode refreshes from save data every frame instead of animating.
				UpdateExpBarStuff();

				// The unread achievement counter is updated only while the not-connected layout is
				// off.
				if(m_barNotConnectedVisible == false){
					int countAchievements = g_SaveData.m_curPlayer.GetAchievements().GetUnreadAchievementList().Count;
					if(countAchievements > 0){
						m_counterAchievementsLabel.text = countAchievements.ToString();
						NGUITools.SetActive(m_counterAchievementsPanel.gameObject, true );
					} else {
						NGUITools.SetActive(m_counterAchievementsPanel.gameObject, false );
					}
				}

			}
			break;
		}

	}

	public void UpdateExpBarStuff()
	{
		// Saved level is 0-based and shown plus one, so saved level 0 reads "1"; the fill is the
		// fraction toward the next level.
		m_expValue = g_SaveData.m_curPlayer.GetXP();

		m_expLabel.text = g_Misc.PointsToString((int)m_expValue, false)+" \\xp";
		m_levelLabel.text = (g_SaveData.m_curPlayer.GetPlayerLevel()+1).ToString();
		m_expBarSprite.fillAmount = g_SaveData.m_curPlayer.GetAmountToNextPlayerLevelUp();
		m_expBarSpriteGradient.fillAmount = m_expBarSprite.fillAmount;
	}

	public void SetVisibleExpBar( bool visible )
	{
		if( m_barPanel != null )
		{
			NGUITools.SetActive( m_barPanel.gameObject, visible );
		}
	}

	public void SetVisibleChallengesStuff( bool visible )
	{
		if(m_expBarType == ExpBarType.DoNotShow)
		{
			// The level-up button and the bar share a slot: with a level-up available the button
			// shows and the bar hides, otherwise the reverse, and both hide when visible is false.
			bool isAvail = g_SaveData.m_curPlayer.PlayerLevelUpAvail();
			SetVisibleLevelUpButton(visible && isAvail);
			SetVisibleExpBar ( visible && !isAvail );

			if(m_mapReturnButton != null){
				NGUITools.SetActive( m_mapReturnButton.gameObject, visible );
			}
			if(m_mapAchievementsButton != null){
				// The achievements button also needs some completed percentage above zero.
				NGUITools.SetActive( m_mapAchievementsButton.gameObject, 
				                    (visible && g_SaveData.m_curPlayer.GetAchievements().GetCompletedPercent() > 0f) );
			}
		}
	}

	public void SetVisibleEndlessStuff( bool visible )
	{
		if(m_expBarType == ExpBarType.DoNotShow)
		{
			bool isAvail = g_SaveData.m_curPlayer.PlayerLevelUpAvail();
			SetVisibleLevelUpButton(visible && isAvail);
			SetVisibleExpBar ( visible && !isAvail );
			
			if(m_mapReturnButton != null){
				NGUITools.SetActive( m_mapReturnButton.gameObject, visible );
			}
			if(m_mapAchievementsButton != null){
				NGUITools.SetActive( m_mapAchievementsButton.gameObject, 
				                    (visible && g_SaveData.m_curPlayer.GetAchievements().GetCompletedPercent() > 0f) );
			}
		}
	}

	public void SetVisibleMapStuff( bool visible )
	{
		if(m_expBarType == ExpBarType.DoNotShow)
		{
			// On the map, the bar and level-up button stay hidden until GetLevel(1) reports
			// unlocked; the return and achievements buttons follow visible either way.
			if(g_SaveData.m_curPlayer.GetLevel(1).IsUnlocked())
			{
				bool isAvail = g_SaveData.m_curPlayer.PlayerLevelUpAvail();
				SetVisibleLevelUpButton(visible && isAvail);
				SetVisibleExpBar ( visible && !isAvail );

			} else { // Ocultar todo:

				SetVisibleLevelUpButton( false );
				SetVisibleExpBar ( false );
			}

			if(m_mapReturnButton != null){
				NGUITools.SetActive( m_mapReturnButton.gameObject, visible );
			}
			if(m_mapAchievementsButton != null){
				NGUITools.SetActive( m_mapAchievementsButton.gameObject, 
				                    (visible && g_SaveData.m_curPlayer.GetAchievements().GetCompletedPercent() > 0f) );
			}
		}
	}

	public void SetVisibleStartStuff( bool visible )
	{
		if(m_expBarType == ExpBarType.DoNotShow){
			// Two layouts: with the save data's Facebook connected, the bar and level-up button
			// also need g_FacebookSync connected, else the FB button is relabelled to reconnect.
			// Without it, the connect and info buttons show and the bar, ranking, achievements and
			// counter hide.
			if(g_SaveData.m_curPlayer.GetFacebook().IsConnected()){
				bool isAvail = g_SaveData.m_curPlayer.PlayerLevelUpAvail();

				// True when the sync layer reports no connection, which stops Update from
				// refreshing the achievement counter.
				m_barNotConnectedVisible = !g_FacebookSync.IsConnectedToFacebook();

				SetVisibleLevelUpButton(visible && isAvail && g_FacebookSync.IsConnectedToFacebook());
				
				// Ocultar Exp Bar si hay un botón de Level Up disponible:
				SetVisibleExpBar(visible && !isAvail && g_FacebookSync.IsConnectedToFacebook());

				// Ocultar Botón FB si el jugador habilitó su cuenta:
				if(m_startFBButton != null){
					if(!g_FacebookSync.IsConnectedToFacebook()){
						m_startFBButtonLabel.text = Localization.Localize("Start_FBReconnect");
					}
					NGUITools.SetActive( m_startFBButton.gameObject, (visible && !g_FacebookSync.IsConnectedToFacebook()) );
				}
				// Ocultar Botón de Info si el jugador habilitó su cuenta:
				if(m_startFBInfoButton != null){
					NGUITools.SetActive( m_startFBInfoButton.gameObject, false );
				}
				// Mostrar botón de Ranking, sólo si estoy conectado
				if(m_startRankingButton != null){
					NGUITools.SetActive( m_startRankingButton.gameObject, visible );
				}
				// Mostrar botón de Achievements, sólo si estoy conectado:
				if(m_mapAchievementsButton != null){
					NGUITools.SetActive( m_mapAchievementsButton.gameObject, 
					                    (visible && g_SaveData.m_curPlayer.GetAchievements().GetCompletedPercent() > 0f) );
				}
			}
			else
			{
				m_barNotConnectedVisible = visible;

				SetVisibleLevelUpButton( false );
				SetVisibleExpBar ( false );

				if(m_startRankingButton != null){
					NGUITools.SetActive( m_startRankingButton.gameObject, false );
				}
				if(m_mapAchievementsButton != null){
					NGUITools.SetActive( m_mapAchievementsButton.gameObject, false );
				}
				if(m_startFBButton != null){
					m_startFBButtonLabel.text = Localization.Localize("Start_FBConnect");
					NGUITools.SetActive( m_startFBButton.gameObject, visible );
				}
				if(m_startFBInfoButton != null){
					NGUITools.SetActive( m_startFBInfoButton.gameObject, visible );
				}

				if(m_counterAchievementsPanel != null){
					NGUITools.SetActive( m_counterAchievementsPanel.gameObject, false );
				}
			}
		}
	}

	public void SetVisibleLevelUpButton( bool visible )
	{
		if(m_expBarType == ExpBarType.DoNotShow && m_startLevelUpButton != null )
		{
			NGUITools.SetActive( m_startLevelUpButton.gameObject, visible );
			// The saved level is shown plus one, so the next level is plus two: at saved level 0
			// the label offers level 2.
			m_startLevelUpLabel.text = string.Format(Localization.Localize("XPBar_LevelUpTo"), g_SaveData.m_curPlayer.GetPlayerLevel()+2);

			// The button tween plays only at saved level 0, forward when shown and backward when
			// hidden.
			if(g_SaveData.m_curPlayer.GetPlayerLevel() == 0){
				m_startLevelUpButton.GetComponent<TweenPosition>().Reset();
				m_startLevelUpButton.GetComponent<TweenPosition>().Play(visible);
			}
		}
	}

	public void LevelUp()
	{
		g_SaveData.m_curPlayer.IncPlayerLevel();
	}

	public void GiveXP(int xp, bool isVisible)
	{
		if(m_expBarType == ExpBarType.Notification)
		{
			// Syncs with save data before AddXP, so m_expValue holds the old total and the target
			// is old plus xp: 450 + 100 counts from 450 to 550.
			UpdateExpBarStuff();

			g_SaveData.m_curPlayer.AddXP(xp);

			if(m_sndGivePoints){
				SoundMan.Play(m_sndGivePoints , this.transform.position);
			}

			m_targetFill = g_SaveData.m_curPlayer.GetAmountToNextPlayerLevelUp();
			m_targetExpValue = m_expValue + xp;

			m_updateVisibility = !isVisible;
			// Particles are armed only when the new fill is exactly full and the bar's current
			// fill is still below it.
			m_playLevelUpParticles = (m_targetFill == 1 && m_expBarSprite.fillAmount < m_targetFill);

			TweenAlpha ta = m_expBarSprite.GetComponent<TweenAlpha>();
			TweenAlpha ta2 = m_xpFeedback.GetComponent<TweenAlpha>();
			
			// The fill alpha tween is stopped, then replayed only if the bar is already full; the
			// "+xp" feedback tween always replays.
			ta.Reset();
			ta.enabled = false;
			
			if(m_expBarSprite.fillAmount >= 1){
				ta.Reset();
				ta.Play(true);
			}
			
			m_xpFeedback.GetComponent<UILabel>().text = "+"+g_Misc.PointsToString(xp, false);
			ta2.Reset();
			ta2.Play(true);

		}
	}
}
