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

	public void BgmSoundSmall()
	{
		amxMaster.SetFloat("bgmvolume", bMuteBGM ? F_BGM_MUTE : F_BGM_SMALL);
	}

	public void BgmSoundLarge()
	{
		amxMaster.SetFloat("bgmvolume", bMuteBGM ? F_BGM_MUTE : F_BGM_LARGE);
	}
}
