/*
 * Runs a character screen. Two coroutines post gear equip and unequip requests to the server. On
 * success they copy the server's counts into DataMgr, into local storage via connectDBMgr and into
 * the stat UI. The other methods fill the info, story and illustration popups for the character in
 * iCurChar, and move characters between the none, battle and quest lists. Both coroutines first
 * wait for network reachability and a token refresh, then make up to four request attempts. The
 * SetCharState methods move a character by calling RemoveCharState and then AddCharState, which
 * keep each list sorted by character index and each IndexAtState equal to its position.
 */
using System;
using System.Collections;
using UnityEngine;
using SelroLin;

public partial class CharMgr : MonoBehaviour
{
    /// <summary>
    /// Equips gearDataList[index] into slot gtype of charDataList[charindex]. Local data changes
    /// only after the server accepts the request and its reply parses into a jIdLvBody.
    /// </summary>
    private IEnumerator SvPostSetGear(int charindex, int gtype, int index)
    {
        // ibefindex becomes the gearDataList index of the gear already in the slot, or stays -1.
        // arEquipLevel holds a gear ID (the end of this method stores the new gear's ID there), so
        // the ID is mapped through arIGearIDToIndex; a negative entry means the slot is empty.
        int ibefindex = -1;
        if (DataMgr.Instance.charDataList[charindex].arEquipLevel[gtype] >= 0)
        {
            ibefindex = DataMgr.Instance.arIGearIDToIndex[DataMgr.Instance.charDataList[charindex].arEquipLevel[gtype]];
        }

        Debug.Log("SvPostSetGear Begin: " + DataMgr.Instance.charDataList[charindex].ID + " - " + gtype + " : " + DataMgr.Instance.gearDataList[index].ID);

        // Polls reachability every half second, so the coroutine stays suspended for as long as
        // the device is offline.
        gameUIMgr.CheckNetwork();
        while (Application.internetReachability == NetworkReachability.NotReachable)
        { //check internet reachability
            yield return YieldInstructionCache.WaitForSeconds(0.5f);
        }
        // iRefreshUserToken stays -1 while the refresh is pending and is polled every 0.1 seconds.
        // A value of zero counts as success below; any other value ends the coroutine with the
        // invalid-user popup.
        DataMgr.Instance.RefreshUserToken();
        while (DataMgr.Instance.iRefreshUserToken == -1)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.1f);
        }

        jIdLvBody data = null;
        // i runs from 0 to 3, so there are up to four attempts. Each failure branch retries only
        // while i < 3 and shows a popup on the fourth failure. Success breaks out with data set,
        // so data is non-null after the loop.
        for (int i = 0; i <= 3; ++i)
        {
            string header_value = DataMgr.Instance.GetAccessToken();
            // This is checked on every attempt, although the token is refreshed only once, before
            // the loop.
            if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(header_value))
            {
                Debug.Log(DataMgr.Instance.iRefreshUserToken);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"));
                CoverMgr.CoverRelease();
                bLoading = false;
                yield break;
            }

            UnityEngine.Networking.UnityWebRequest www = new UnityEngine.Networking.UnityWebRequest("https://game.example/api/v1/data/gear/setgear", "POST");
            // The body holds the character ID, the slot and the new gear's ID, serialized by
            // JsonUtility and sent as UTF-8.
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(new jIdLvBody(DataMgr.Instance.charDataList[charindex].ID, gtype, DataMgr.Instance.gearDataList[index].ID)));
            www.uploadHandler = (UnityEngine.Networking.UploadHandler)new UnityEngine.Networking.UploadHandlerRaw(bodyRaw);
            www.downloadHandler = (UnityEngine.Networking.DownloadHandler)new UnityEngine.Networking.DownloadHandlerBuffer();
            www.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
            www.SetRequestHeader("Access-Token", header_value);
            www.SetRequestHeader("Content-Type", "application/json");
            // Yielding the send operation resumes the coroutine when the request finishes.
            yield return www.Send();

            // A transport error or an empty body counts as a failed attempt. The request is
            // disposed because each attempt builds a new one.
            if (www.isDone == false || www.isError == true || string.IsNullOrEmpty(www.downloadHandler.text))
            {
                Debug.Log("Error: RecvDataFromServer");
                www.Dispose();
                if (i < 3)
                {
                    continue;
                }
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_networkrestart"));
                CoverMgr.CoverRelease();
                bLoading = false;
                yield break;
            }
            string strresult = www.downloadHandler.text.Trim();
            Debug.Log("================RESULT_START================");
            Debug.Log(strresult);
            Debug.Log("================RESULT_END================");
            www.Dispose();

            // The reply is first read as an error envelope. A parse failure is swallowed so that a
            // normal reply falls through, and only a non-zero errors.code counts as a server
            // error.
            ReqError error = null;
            try
            {
                error = JsonUtility.FromJson<ReqError>(strresult);
            }
            catch { }
            if (error != null && error.errors != null && error.errors.code != 0)
            {
                // Codes 4, 6, 7 and 9 end at once with their own popups. Code 4 also calls SignOut
                // and passes GameFinish to the popup button; code 7 passes GoToShopDia. Any other
                // code is retried like a network failure.
                switch (error.errors.code)
                {
                    case 4:
                        SignOut();
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
                        CoverMgr.CoverRelease();
                        yield break;
                    case 7:
                        gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 1, LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"), gameUIMgr.GoToShopDia);
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                    case 6:
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invalidrequest"));
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                    case 9:
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_nochar"));
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                    default:
                        if (i < 3)
                        {
                            continue;
                        }
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                }
            }
            // The same reply is parsed a second time, into the type that was sent, to read the
            // server's results.
            try
            {
                data = JsonUtility.FromJson<jIdLvBody>(strresult);
            }
            catch (Exception e)
            {
                Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
                if (i < 3)
                {
                    continue;
                }
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
                CoverMgr.CoverRelease();
                bLoading = false;
                yield break;
            }

            if (data == null)
            {
                if (i < 3)
                {
                    continue;
                }
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
                CoverMgr.CoverRelease();
                bLoading = false;
                yield break;
            }

            break;
        }

        // A non-negative dataId from the server is taken as the ID of the gear that left the slot,
        // and it replaces the locally derived ibefindex.
        if (data.dataId >= 0)
        {
            ibefindex = DataMgr.Instance.arIGearIDToIndex[data.dataId];
        }

        // The slot now holds the new gear's ID. Example: moving gear ID 12 into a slot that held
        // ID 7 gives gear 12 the count dataLv2, and gives the gear at arIGearIDToIndex[7] the
        // count dataLv.
        DataMgr.Instance.charDataList[charindex].arEquipLevel[gtype] = DataMgr.Instance.gearDataList[index].ID;
        DataMgr.Instance.gearDataList[index].EquipCount = data.dataLv2;

        // With an empty slot and no dataId, ibefindex stays -1 and only the new gear's count
        // changes.
        if (ibefindex >= 0 && ibefindex < DataMgr.Instance.gearDataList.Length)
        {
            DataMgr.Instance.gearDataList[ibefindex].EquipCount = data.dataLv;
        }

        // Local storage is written to match memory: the character's slot first, then the one or
        // two gear counts that changed.
        connectDBMgr.UpdateCharDataEquip(DataMgr.Instance.charDataList[charindex].ID, gtype, DataMgr.Instance.gearDataList[index].ID, false);

        connectDBMgr.UpdateGearDataEquip(DataMgr.Instance.gearDataList[index].ID, DataMgr.Instance.gearDataList[index].EquipCount, false);

        if (ibefindex >= 0 && ibefindex < DataMgr.Instance.gearDataList.Length)
        {
            connectDBMgr.UpdateGearDataEquip(DataMgr.Instance.gearDataList[ibefindex].ID, DataMgr.Instance.gearDataList[ibefindex].EquipCount, false);
        }

        // Slot effects are recomputed first, then stats, then the slot UI, so the shown stats
        // include the new gear.
        DataMgr.Instance.SetEfcCharEquip(charindex, gtype);
        SetCharStat();
        ReInitCharEquip(gtype);

        // The cover and bLoading are released only after every update has run.
        CoverMgr.CoverRelease();
        bLoading = false;
    }

    /// <summary>
    /// Removes the gear from slot gtype. index must be the list index of the gear now in that slot,
    /// because its EquipCount is set from the reply. The wait, token and retry handling matches
    /// SvPostSetGear.
    /// </summary>
    private IEnumerator SvPostUnsetGear(int charindex, int gtype, int index)
    {
        Debug.Log("SvPostUnsetGear Begin");

        gameUIMgr.CheckNetwork();
        while (Application.internetReachability == NetworkReachability.NotReachable)
        { //check internet reachability
            yield return YieldInstructionCache.WaitForSeconds(0.5f);
        }
        DataMgr.Instance.RefreshUserToken();
        while (DataMgr.Instance.iRefreshUserToken == -1)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.1f);
        }

        jIdLvBody data = null;
        for (int i = 0; i <= 3; ++i)
        {
            string header_value = DataMgr.Instance.GetAccessToken();
            if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(header_value))
            {
                Debug.Log(DataMgr.Instance.iRefreshUserToken);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"));
                CoverMgr.CoverRelease();
                bLoading = false;
                yield break;
            }

            UnityEngine.Networking.UnityWebRequest www = new UnityEngine.Networking.UnityWebRequest("https://game.example/api/v1/data/gear/unsetgear", "POST");
            // Only the character ID and the slot are sent; no gear ID goes in this body.
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(new jIdLvBody(DataMgr.Instance.charDataList[charindex].ID, gtype)));
            www.uploadHandler = (UnityEngine.Networking.UploadHandler)new UnityEngine.Networking.UploadHandlerRaw(bodyRaw);
            www.downloadHandler = (UnityEngine.Networking.DownloadHandler)new UnityEngine.Networking.DownloadHandlerBuffer();
            www.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
            www.SetRequestHeader("Access-Token", header_value);
            www.SetRequestHeader("Content-Type", "application/json");
            yield return www.Send();

            if (www.isDone == false || www.isError == true || string.IsNullOrEmpty(www.downloadHandler.text))
            {
                Debug.Log("Error: RecvDataFromServer");
                www.Dispose();
                if (i < 3)
                {
                    continue;
                }
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_networkrestart"));
                CoverMgr.CoverRelease();
                bLoading = false;
                yield break;
            }
            string strresult = www.downloadHandler.text.Trim();
            Debug.Log("================RESULT_START================");
            Debug.Log(strresult);
            Debug.Log("================RESULT_END================");
            www.Dispose();

            ReqError error = null;
            try
            {
                error = JsonUtility.FromJson<ReqError>(strresult);
            }
            catch { }
            if (error != null && error.errors != null && error.errors.code != 0)
            {
                switch (error.errors.code)
                {
                    case 4:
                        SignOut();
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
                        CoverMgr.CoverRelease();
                        yield break;
                    case 7:
                        gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 1, LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"), gameUIMgr.GoToShopDia);
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                    case 6:
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invalidrequest"));
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                    case 9:
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_nochar"));
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                    default:
                        if (i < 3)
                        {
                            continue;
                        }
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                }
            }
            try
            {
                data = JsonUtility.FromJson<jIdLvBody>(strresult);
            }
            catch (Exception e)
            {
                Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
                if (i < 3)
                {
                    continue;
                }
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
                CoverMgr.CoverRelease();
                bLoading = false;
                yield break;
            }

            if (data == null)
            {
                if (i < 3)
                {
                    continue;
                }
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
                CoverMgr.CoverRelease();
                bLoading = false;
                yield break;
            }

            break;
        }

        // -1 marks the slot as empty, which is the negative value SvPostSetGear tests before
        // mapping an ID.
        DataMgr.Instance.charDataList[charindex].arEquipLevel[gtype] = -1;

        // Only one gear count changes here, and it is taken from dataLv.
        DataMgr.Instance.gearDataList[index].EquipCount = data.dataLv;

        connectDBMgr.UpdateCharDataEquip(DataMgr.Instance.charDataList[charindex].ID, gtype, -1, false);
        connectDBMgr.UpdateGearDataEquip(DataMgr.Instance.gearDataList[index].ID, DataMgr.Instance.gearDataList[index].EquipCount, false);

        // Same recompute order as the equip path: effects, then stats, then the slot UI.
        DataMgr.Instance.SetEfcCharEquip(charindex, gtype);
        SetCharStat();
        ReInitCharEquip(gtype);

        CoverMgr.CoverRelease();
        bLoading = false;
    }

    /// <summary>
    /// Setting iCurChar to -1 makes the popup methods below return early until a character is
    /// chosen again.
    /// </summary>
    public void CloseCharInfoPp()
    {
        iCurChar = -1;
        charInfoSpinePp.UnloadChar();
    }

    /// <summary>
    /// A negative index is ignored. Otherwise the info popup opens in show-only mode, filled with
    /// base values in the order skills, info, stats, ability.
    /// </summary>
    public void BtnCharInfoLv1PpPressed(int index)
    {
        if (index < 0)
        {
            return;
        }
        iCurChar = index;
        bInfoShowOnly = true;
        gameUIMgr.OpenPopupCharInfo();
        SetCharSkillLv1Pp();
        SetCharInfoLv1Pp();
        SetCharStatLv1Pp();
        SetCharAbilLv1Pp();
    }

    private void SetCharInfoLv1Pp()
    {
        if (iCurChar < 0)
        {
            return;
        }
        // The local names do not match the fields: pType holds WType and type holds PType, so the
        // text table is indexed [CType][PType][WType].
        int pType = DataMgr.Instance.charDataList[iCurChar].WType;
        int cType = DataMgr.Instance.charDataList[iCurChar].CType;
        int type = DataMgr.Instance.charDataList[iCurChar].PType;
        charInfoSpinePp.SetChar(DataMgr.Instance.charDataList[iCurChar].Path);
        ui2dCharInfoTypePp.spriteName = Global.arStr_IconPType[type];
        ui2dCharInfoCTypePp.spriteName = Global.arStr_IconCTypeBg2[cType];
        ui2dCharInfoCTypePp.MakePixelPerfect();
        // The reinforcement label is fixed at "+1" in this view.
        lblCharInfoReinPp.text = string.Format("+{0:#,0}", 1);
        lblCharInfoTypePp.text = LocalizationText.GetText(Global.arStr_CPWType[cType][type][pType]);
        lblCharInfoNamePp.text = DataMgr.Instance.charDataList[iCurChar].Name;
        lblCharInfoCVPp.text = string.Format("CV {0}", LocalizationText.GetText(string.Format("char_cv_{0:000}", DataMgr.Instance.charDataList[iCurChar].ID)));
        int iStar = DataMgr.Instance.charDataList[iCurChar].BaseStar;
        // Star objects are active up to BaseStar. With BaseStar 3 and five objects, the first
        // three show.
        for (int i = 0; i < arGoCharInfoStarPp.Length; ++i)
        {
            arGoCharInfoStarPp[i].SetActive(i < iStar);
        }

        // The gradient flag on the illustration sprite is set only when Level is 0.
        if (DataMgr.Instance.charDataList[iCurChar].Level == 0)
        {
            sp2dIllust.applyGradient = true;
        }
        else
        {
            sp2dIllust.applyGradient = false;
        }
    }

    private void SetCharStatLv1Pp()
    {
        if (iCurChar < 0)
        {
            return;
        }
        // Base values are shown here, not current ones.
        lblCharInfoAtkPp.text = DataMgr.Instance.charDataList[iCurChar].BaseAtk.ToStringFormat();
        lblCharInfoDefPp.text = DataMgr.Instance.charDataList[iCurChar].BaseDef.ToStringFormat();
        lblCharInfoHpPp.text = DataMgr.Instance.charDataList[iCurChar].BaseHp.ToStringFormat();
        // "#,0.00" always gives two decimals, so 1.5 prints as "1.50".
        lblCharInfoSpdPp.text = string.Format("{0:#,0.00}", DataMgr.Instance.charDataList[iCurChar].AtkTime);
        lblCharInfoMovPp.text = string.Format("{0:#,0.00}", DataMgr.Instance.charDataList[iCurChar].MoveSpd);
        // CrtRate and AvoidRate print as stored with a percent sign (15 gives "15 %"). CrtPow and
        // DamDec use P0, which multiplies by 100 (0.25 shows as 25 percent), so the two pairs are
        // stored on different scales.
        lblCharInfoCrtPp.text = string.Format("{0:#,0} %", DataMgr.Instance.charDataList[iCurChar].CrtRate);
        lblCharInfoCrtPowPp.text = string.Format("{0:P0}", DataMgr.Instance.charDataList[iCurChar].CrtPow);
        lblCharInfoArgPp.text = string.Format("{0:#,0.0}", DataMgr.Instance.charDataList[iCurChar].AtkRange);
        lblCharInfoAvdPp.text = string.Format("{0:#,0} %", DataMgr.Instance.charDataList[iCurChar].AvoidRate);
        lblCharInfoDamDecPp.text = string.Format("{0:P0}", DataMgr.Instance.charDataList[iCurChar].DamDec);
    }

    private void SetCharSkillLv1Pp()
    {
        if (iCurChar < 0)
        {
            return;
        }
        // The skill fields index skillDataList directly. Item 0 gets the passive skill and item 1
        // the active one; the 0/1 arguments and GetSkillText's second argument tell them apart.
        int iPassive = DataMgr.Instance.charDataList[iCurChar].PassiveSkill;
        int iActive = DataMgr.Instance.charDataList[iCurChar].ActiveSkill;
        arCharSkillItemPp[0].SetInfo(DataMgr.Instance.skillDataList[iPassive].Path, DataMgr.Instance.skillDataList[iPassive].Name, 0, 0, Singleton<StringMgr>.Instance.GetSkillText(iPassive, 0));
        arCharSkillItemPp[1].SetInfo(DataMgr.Instance.skillDataList[iActive].Path, DataMgr.Instance.skillDataList[iActive].Name, 1, 1, Singleton<StringMgr>.Instance.GetSkillText(iActive, 1));
    }

    /// <summary>
    /// Shows ability slot 4 only, valued at level 1 with level 2 as the next value, both scaled by
    /// BaseStar. There is no iCurChar check here, so a valid iCurChar is required; its only caller
    /// shown, BtnCharInfoLv1PpPressed, checks the index first.
    /// </summary>
    private void SetCharAbilLv1Pp()
    {
        int iAbil = 4;
        int iAbilType = DataMgr.Instance.charDataList[iCurChar].arAbilType[iAbil];
        int iAbilLevel = 1;

        //현재 값.
        float fCurVal = DataMgr.Instance.CalcCharAbilValue(iAbil, iAbilLevel, iAbilType, DataMgr.Instance.charDataList[iCurChar].BaseStar);

        charAbilItemPp.SetInfo(LocalizationText.GetText(Global.arStrAbilName[iAbil]));

        //다음 레벨 값.
        float fNextVal = DataMgr.Instance.CalcCharAbilValue(iAbil, iAbilLevel + 1, iAbilType, DataMgr.Instance.charDataList[iCurChar].BaseStar);

        // The level label uses the character's stored arAbilLevel[4], while the two values come
        // from the fixed levels 1 and 2.
        charAbilItemPp.SetLevelDesc(DataMgr.Instance.charDataList[iCurChar].arAbilLevel[iAbil], Singleton<StringMgr>.Instance.GetAbilText(iAbilType, fCurVal, fNextVal, false));
    }

    public void OpenCharStory()
    {
        if (iCurChar < 0)
        {
            return;
        }
        // Text keys pad the ID to three digits, so ID 7 gives "char_sa_007" and "char_sb_007".
        lblStoryTitle.text = LocalizationText.GetText(string.Format("char_sa_{0:000}", DataMgr.Instance.charDataList[iCurChar].ID));
        lblStoryCon.text = LocalizationText.GetText(string.Format("char_sb_{0:000}", DataMgr.Instance.charDataList[iCurChar].ID));
        gameUIMgr.OpenPopupStory();
    }

    /// <summary>
    /// Shows CurStar, unlike the info popup, which shows BaseStar. The voice assets and the sprite
    /// loaded here are unloaded by CloseCharIllust for the same iCurChar, so iCurChar must not
    /// change in between.
    /// </summary>
    public void OpenCharIllust()
    {
        if (iCurChar < 0)
        {
            return;
        }
        lblIllustName.text = DataMgr.Instance.charDataList[iCurChar].Name;
        int iStar = DataMgr.Instance.charDataList[iCurChar].CurStar;
        for (int i = 0; i < arGoIllustStar.Length; ++i)
        {
            arGoIllustStar[i].SetActive(i < iStar);
        }
        // The voice is preloaded so that PlayIllustVoice can fetch the clip.
        DataMgr.Instance.PreloadAssetVoice(DataMgr.Instance.charDataList[iCurChar].Path);
        sp2dIllust.sprite2D = DataMgr.Instance.GetSpriteCharIllust(DataMgr.Instance.charDataList[iCurChar].Path);
        lblIllustArea.text = LocalizationText.GetText(string.Format("area{0:000}", DataMgr.Instance.charDataList[iCurChar].Area));
        lblIllustStoryTitle.text = LocalizationText.GetText(string.Format("char_da_{0:000}", DataMgr.Instance.charDataList[iCurChar].ID));
        lblIllustStory.text = LocalizationText.GetText(string.Format("char_db_{0:000}", DataMgr.Instance.charDataList[iCurChar].ID));
        gameUIMgr.OpenPopupIllust();
    }

    public void CloseCharIllust()
    {
        if (iCurChar < 0)
        {
            return;
        }
        // Stops the voice and restores BGM directly, because the restore that Invoke scheduled may
        // not have fired yet. The sprite reference is cleared before its asset is unloaded.
        if (asIllustVoice.isPlaying)
        {
            asIllustVoice.Stop();
        }

        OnStopIllustVoice();
        sp2dIllust.sprite2D = null;
        DataMgr.Instance.UnloadAssetVoice(DataMgr.Instance.charDataList[iCurChar].Path);
        DataMgr.Instance.UnloadCharIllust(DataMgr.Instance.charDataList[iCurChar].Path);
    }

    public void PlayIllustVoice()
    {
        if (iCurChar < 0)
        {
            return;
        }
        if (asIllustVoice.isPlaying)
        {
            asIllustVoice.Stop();
        }
        // BGM is lowered before the clip is fetched, and any playing voice restarts from the
        // beginning.
        settingsMgr.BgmSoundSmall();
        asIllustVoice.clip = DataMgr.Instance.GetVoiceCatchphrase(DataMgr.Instance.charDataList[iCurChar].Path);
        if (asIllustVoice.clip != null)
        {
            asIllustVoice.Play();
            // BGM is restored by name-based Invoke after the clip's length in seconds, so renaming
            // OnStopIllustVoice would break this without a compile error.
            Invoke("OnStopIllustVoice", asIllustVoice.clip.length);
        }
    }

    public void OnStopIllustVoice()
    {
        settingsMgr.BgmSoundLarge();
    }

    /// <summary>
    /// Moves the character to state 0; nothing happens if it is already there. After the lists
    /// change, the info button, the current tab, the empty items and the battle slot buttons are
    /// refreshed.
    /// </summary>
    public void SetCharStateNone(int index)
    {
        if (DataMgr.Instance.charDataList[index].CharState == 0)
        {
            return;
        }
        RemoveCharState(index);
        AddCharState(index, 0);
        SetBtnCharInfo();
        ReInitCurTab();
        ReInitEmptyItems();

        SetBtnBattleSlot();
    }
    /// <summary>
    /// Same as SetCharStateNone but for state 1.
    /// </summary>
    public void SetCharStateBattle(int index)
    {
        if (DataMgr.Instance.charDataList[index].CharState == 1)
        {
            return;
        }
        RemoveCharState(index);
        AddCharState(index, 1);
        SetBtnCharInfo();
        ReInitCurTab();
        ReInitEmptyItems();

        SetBtnBattleSlot();
    }
    /// <summary>
    /// The quest move skips the button and tab refreshes done by the other two moves, but a
    /// fighter sent to a quest frees a battle slot, so the slot rows and the count are redrawn.
    /// </summary>
    public void SetCharStateQuest(int index, int iquestindex)
    {
        // An early return when the character is already on a quest means iquestindex is not
        // updated in that case.
        if (DataMgr.Instance.charDataList[index].CharState == 2)
        {
            return;
        }
        RemoveCharState(index);
        AddCharState(index, 2, iquestindex);
        ReInitEmptyItems();
        SetBtnBattleSlot();
    }

    public void ActionSetBattle()
    {
        // Moves the character whose index is held in iTempChar into the battle state.
        SetCharStateBattle(iTempChar);
    }

    /// <summary>
    /// Takes the character out of the list for its current state. List.Remove removes by value, and
    /// the remaining entries are renumbered: [2,5,9] minus 5 gives [2,9], and character 9's
    /// IndexAtState goes from 2 to 1. CharState stays -1 until AddCharState runs; an unknown state
    /// changes nothing.
    /// </summary>
    protected void RemoveCharState(int index)
    {
        switch (DataMgr.Instance.charDataList[index].CharState)
        {
            case 0:
                DataMgr.Instance.iCharNoneList.Remove(index);
                for (int j = 0; j < DataMgr.Instance.iCharNoneList.Count; ++j)
                {
                    if (DataMgr.Instance.charDataList[DataMgr.Instance.iCharNoneList[j]].IndexAtState != j)
                    {
                        DataMgr.Instance.charDataList[DataMgr.Instance.iCharNoneList[j]].IndexAtState = j;
                    }
                }
                DataMgr.Instance.charDataList[index].CharState = -1;
                DataMgr.Instance.charDataList[index].IndexAtState = 0;

                questMgr.ReInitCharItemState(index);
                break;
            case 1:
                DataMgr.Instance.iCharBattleList.Remove(index);
                for (int j = 0; j < DataMgr.Instance.iCharBattleList.Count; ++j)
                {
                    if (DataMgr.Instance.charDataList[DataMgr.Instance.iCharBattleList[j]].IndexAtState != j)
                    {
                        DataMgr.Instance.charDataList[DataMgr.Instance.iCharBattleList[j]].IndexAtState = j;
                    }
                }
                DataMgr.Instance.charDataList[index].CharState = -1;
                DataMgr.Instance.charDataList[index].IndexAtState = 0;

                questMgr.ReInitCharItemState(index);
                // Leaving battle also calls SetAllLvUp, as joining battle does.
                SetAllLvUp();
                break;
            case 2:
                DataMgr.Instance.iCharQuestList.Remove(index);
                for (int j = 0; j < DataMgr.Instance.iCharQuestList.Count; ++j)
                {
                    if (DataMgr.Instance.charDataList[DataMgr.Instance.iCharQuestList[j]].IndexAtState != j)
                    {
                        DataMgr.Instance.charDataList[DataMgr.Instance.iCharQuestList[j]].IndexAtState = j;
                    }
                }
                DataMgr.Instance.charDataList[index].CharState = -1;
                DataMgr.Instance.charDataList[index].IndexAtState = 0;

                // Leaving a quest also clears it in questMgr and resets the character's quest
                // index to -1.
                questMgr.SetCharNone(index);
                questMgr.ReInitCharItemState(index);

                DataMgr.Instance.iCharQuestIndexList[index] = -1;
                break;
            default:
                return;
        }
    }

    /// <summary>
    /// Adds the character to the list for charstate, keeping the list ascending by character index.
    /// The character must not already be in that list, which is why callers run RemoveCharState
    /// first. The state is then persisted, and the charItemList entry is active only for battle.
    /// </summary>
    protected void AddCharState(int index, int charstate, int iquestindex = 0)
    {
        bool bSortDone = false;
        switch (charstate)
        {
            case 0:
                if (DataMgr.Instance.iCharNoneList.Count < 1)
                {
                    DataMgr.Instance.iCharNoneList.Add(index);
                    DataMgr.Instance.charDataList[index].IndexAtState = 0;
                }
                else
                {
                    for (int j = 0; j < DataMgr.Instance.iCharNoneList.Count; ++j)
                    {
                        // Inserts at the first larger entry, then rewrites IndexAtState for it and
                        // every later entry as the loop walks the grown list. Adding 5 to [2,9]
                        // inserts at j=1 and gives 5→1 and 9→2, leaving 2 untouched.
                        if (!bSortDone && DataMgr.Instance.iCharNoneList[j] > index)
                        {
                            DataMgr.Instance.iCharNoneList.Insert(j, index);
                            bSortDone = true;
                        }
                        if (bSortDone)
                        {
                            DataMgr.Instance.charDataList[DataMgr.Instance.iCharNoneList[j]].IndexAtState = j;
                        }
                    }
                    // With no larger entry, the index goes to the end and takes the last position.
                    if (!bSortDone)
                    {
                        DataMgr.Instance.iCharNoneList.Add(index);
                        DataMgr.Instance.charDataList[index].IndexAtState = DataMgr.Instance.iCharNoneList.Count - 1;
                    }
                }
                DataMgr.Instance.charDataList[index].CharState = 0;
                connectDBMgr.UpdateCharDataState(DataMgr.Instance.charDataList[index].ID, 0, false);
                charItemList[index].gameObject.SetActive(false);
                charNoneItemList[index].SetCharState(0);
                CheckBattleOrder();
                break;
            case 1:
                if (DataMgr.Instance.iCharBattleList.Count < 1)
                {
                    DataMgr.Instance.iCharBattleList.Add(index);
                    DataMgr.Instance.charDataList[index].IndexAtState = 0;
                }
                else
                {
                    for (int j = 0; j < DataMgr.Instance.iCharBattleList.Count; ++j)
                    {
                        if (!bSortDone && DataMgr.Instance.iCharBattleList[j] > index)
                        {
                            DataMgr.Instance.iCharBattleList.Insert(j, index);
                            bSortDone = true;
                        }
                        if (bSortDone)
                        {
                            DataMgr.Instance.charDataList[DataMgr.Instance.iCharBattleList[j]].IndexAtState = j;
                        }
                    }
                    if (!bSortDone)
                    {
                        DataMgr.Instance.iCharBattleList.Add(index);
                        DataMgr.Instance.charDataList[index].IndexAtState = DataMgr.Instance.iCharBattleList.Count - 1;
                    }
                }
                DataMgr.Instance.charDataList[index].CharState = 1;
                connectDBMgr.UpdateCharDataState(DataMgr.Instance.charDataList[index].ID, 1, false);
                charItemList[index].gameObject.SetActive(true);
                charNoneItemList[index].SetCharState(1);
                // Only the battle state passes the index to CheckBattleOrder, and it also calls
                // SetAllLvUp.
                CheckBattleOrder(index);
                SetAllLvUp();
                break;
            case 2:
                if (DataMgr.Instance.iCharQuestList.Count < 1)
                {
                    DataMgr.Instance.iCharQuestList.Add(index);
                    DataMgr.Instance.charDataList[index].IndexAtState = 0;
                }
                else
                {
                    for (int j = 0; j < DataMgr.Instance.iCharQuestList.Count; ++j)
                    {
                        if (!bSortDone && DataMgr.Instance.iCharQuestList[j] > index)
                        {
                            DataMgr.Instance.iCharQuestList.Insert(j, index);
                            bSortDone = true;
                        }
                        if (bSortDone)
                        {
                            DataMgr.Instance.charDataList[DataMgr.Instance.iCharQuestList[j]].IndexAtState = j;
                        }
                    }
                    if (!bSortDone)
                    {
                        DataMgr.Instance.iCharQuestList.Add(index);
                        DataMgr.Instance.charDataList[index].IndexAtState = DataMgr.Instance.iCharQuestList.Count - 1;
                    }
                }
                DataMgr.Instance.charDataList[index].CharState = 2;
                // The quest index is stored per character and is 0 when the caller omits it.
                DataMgr.Instance.iCharQuestIndexList[index] = iquestindex;
                connectDBMgr.UpdateCharDataState(DataMgr.Instance.charDataList[index].ID, 2, false);
                charItemList[index].gameObject.SetActive(false);
                charNoneItemList[index].SetCharState(2);
                CheckBattleOrder();
                break;
            default:
                return;
        }
    }
}
