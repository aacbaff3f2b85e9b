using UnityEngine;

/// <summary>
/// The game scene's settings manager. SettingsReadMgr reads the saved mute flags and sets the
/// mixer levels on Awake; this adds the ducking of the background music while a character's voice
/// line plays (CharMgr.PlayIllustVoice / OnStopIllustVoice).
/// </summary>
public class SettingsMgr : SettingsReadMgr
{
	// Mixer levels in dB: the normal level is the one SettingsReadMgr.Awake sets, -80 is silence.
	protected const float F_BGM_LARGE = -5f;
	protected const float F_BGM_SMALL = -20f;
	protected const float F_BGM_MUTE = -80f;

	[Header("Manager Component")]
	[SerializeField] protected CharMgr charMgr;
	[SerializeField] protected QuestMgr questMgr;
	[SerializeField] protected StorageMgr storageMgr;
	[SerializeField] protected MailMgr mailMgr;
	[SerializeField] protected FlyRewMgr flyRewMgr;
	[SerializeField] protected BookMgr bookMgr;
	[SerializeField] protected DungeonMgr dungeonMgr;
	[SerializeField] protected KanoMgr kanoMgr;
	[SerializeField] protected AttendMgr attendMgr;
	[SerializeField] protected GoalMgr goalMgr;
	[SerializeField] protected AchieveMgr achieveMgr;
	[SerializeField] protected DailyQuestMgr dailyQuestMgr;

	// The settings toggles: each flag is kept in the PlayerPrefs key SettingsReadMgr.Awake reads.
	public void BtnBgmMutePressed()
	{
		bMuteBGM = !bMuteBGM;
		PlayerPrefs.SetInt("bgmmute", bMuteBGM ? 1 : 0);
		PlayerPrefs.Save();
		amxMaster.SetFloat("bgmvolume", bMuteBGM ? F_BGM_MUTE : F_BGM_LARGE);
	}

	public void BtnSeMutePressed()
	{
		bMuteSE = !bMuteSE;
		PlayerPrefs.SetInt("semute", bMuteSE ? 1 : 0);
		PlayerPrefs.Save();
		amxMaster.SetFloat("efmvolume", bMuteSE ? -80 : -8);
		amxMaster.SetFloat("voicevolume", bMuteSE ? -80 : 0);
		amxMaster.SetFloat("uimvolume", bMuteSE ? -80 : 2);
	}

	public void BtnNotificationPressed()
	{
		Global.bNotification = !Global.bNotification;
		PlayerPrefs.SetInt("inotification", Global.bNotification ? 1 : 0);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Language button (an index of Global.arStrLangName): the texts switch and every screen is
	/// labelled again.
	/// </summary>
	public void BtnLanguagePressed(int ilanguage)
	{
		if (ilanguage < 0 || ilanguage >= Global.arStrLangName.Length)
		{
			return;
		}
		Global.iLanguage = ilanguage;
		ChangeLanguage(ilanguage);
	}

	public override void ChangeLanguage(int ilanguagenum, bool bdetail = true)
	{
		base.ChangeLanguage(ilanguagenum, bdetail);
		charMgr.Localization();
		questMgr.Localization();
		storageMgr.Localization();
		mailMgr.Localization();
		flyRewMgr.Localization();
		bookMgr.Localization();
		dungeonMgr.Localization();
		kanoMgr.Localization();
		attendMgr.Localization();
		goalMgr.Localization();
		achieveMgr.Localization(bdetail);
		dailyQuestMgr.Localization(bdetail);
	}

	public void BgmSoundSmall()
	{
		amxMaster.SetFloat("bgmvolume", bMuteBGM ? F_BGM_MUTE : F_BGM_SMALL);
	}

	public void BgmSoundLarge()
	{
		amxMaster.SetFloat("bgmvolume", bMuteBGM ? F_BGM_MUTE : F_BGM_LARGE);
	}
}
