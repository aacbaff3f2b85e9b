/*
 * Loads saved mute and notification preferences on wake, applies them to the mixer's exposed
 * volume parameters, and sets localized text from the global language index.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using System;
using SimpleSQL;
using Facebook.Unity;

public class SettingsReadMgr : MonoBehaviour {
    #region SoundSettings
    [Header("Sound Settings"), SerializeField]
    protected AudioMixer amxMaster;
    protected bool bMuteBGM, bMuteSE;
    protected bool bPushOff;
    #endregion

    public SettingsReadMgr() {}

    private void Awake() {
        // Flags are true only when the stored value is exactly 1; missing keys default to 0,
        // meaning unmuted.
        bMuteBGM = PlayerPrefs.GetInt("bgmmute", 0).Equals(1);
        bMuteSE = PlayerPrefs.GetInt("semute", 0).Equals(1);
        bPushOff = PlayerPrefs.GetInt("pushoff", 0).Equals(1);

        amxMaster.SetFloat("bgmvolume", bMuteBGM ? -80 : -5);
        amxMaster.SetFloat("efmvolume", bMuteSE ? -80 : -8);
        // The SE flag alone drives effect, voice and UI levels.
        amxMaster.SetFloat("voicevolume", bMuteSE ? -80 : 0);
        amxMaster.SetFloat("uimvolume", bMuteSE ? -80 : 2);

        // Defaults to 1, so notifications start enabled when nothing is stored.
        Global.bNotification = PlayerPrefs.GetInt("inotification", 1).Equals(1);
    }
    /// <summary>
    /// Both parameters are ignored; Global.iLanguage must index Global.arStrLangName.
    /// </summary>
    public virtual void ChangeLanguage(int ilanguagenum, bool bdetail = true) {
        LocalizationText.SetLanguage(Global.arStrLangName[Global.iLanguage]);
    }
}
