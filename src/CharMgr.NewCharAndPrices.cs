/*
 * Runs the character gacha purchase against the server and then plays the reveal of the character
 * it returns. SvPostGachaChar waits for connectivity and a refreshed token, posts the request up
 * to four times, and copies the returned character and goods into DataMgr and the character list
 * UI. It then starts ShowCharNew, passing along how long the player already waited. ShowCharNew
 * plays a staged reveal that SkipNewEvent can cut short; ShowEtcNewEvent then completes whatever
 * stages were skipped. The file also holds level-up price helpers, an event popup check and the
 * sign-out used on a multi-login error.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Spine.Unity;
using ScottGarland;

public partial class CharMgr : MonoBehaviour
{
    #region NONE_INSPECTOR
    /// <summary>
    /// Local position given to the large spine animator each time ShowCharNew loads a character for
    /// the reveal.
    /// </summary>
    static readonly Vector3 v3PosNewChar = new Vector3(0f, -42f, 0f);
    static readonly Vector3 v3PosStarUp = new Vector3(0f, 40f, 0f);
    static readonly Vector3 v3PosBtnNewLeft = new Vector3(-128f, -480f, 0f);
    static readonly Vector3 v3PosBtnNewMid = new Vector3(0f, -480f, 0f);
    static readonly Vector3 v3PosCharStat = new Vector3(-194f, -8f, 0f);
    static readonly Vector3 v3PosCharEquip = new Vector3(6f, -280f, 0f);

    /// <summary>
    /// Coroutine that performs one gacha pull; igachatype selects once, multi or another type, and
    /// ionlystar is sent unchanged in the request body. The caller is expected to have set bLoading
    /// and shown the cover, because every exit path here tears them down. The fdelayed total
    /// (connectivity waits, token waits and request time) is handed to ShowCharNew so the reveal
    /// can skip some of its padding.
    /// </summary>
    IEnumerator SvPostGachaChar(int igachatype = 0, int ionlystar = -1)
    {
        bool bdupchar = false;
        float fdelayed = 0;
        int index = 0;

        // Polls every 0.5 s until the device reports some reachability, adding each wait to
        // fdelayed.
        gameUIMgr.CheckNetwork();
        while (Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.5f);
            fdelayed += 0.5f;
        }

        // RefreshUserToken leaves iRefreshUserToken at -1 while it is pending, so this polls every
        // 0.1 s until it resolves; any result other than 0 is treated as failure inside the loop
        // below.
        DataMgr.Instance.RefreshUserToken();
        while (DataMgr.Instance.iRefreshUserToken == -1)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.1f);
            fdelayed += 0.1f;
        }

        SelroLin.JsonCharGoodsData data = null;
        // Loop bound i <= 3 allows four attempts (i = 0..3). Each failure branch uses 'continue'
        // while i < 3 and shows a restart popup on the last attempt; a fully valid response
        // reaches the 'break' at the bottom.
        for (int i = 0; i <= 3; i++)
        {
            // The token is read again on every attempt, and a refresh failure or an empty token
            // ends the coroutine at once with no further retries.
            string strtoken = DataMgr.Instance.GetAccessToken();
            if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(strtoken))
            {
                Debug.Log(DataMgr.Instance.iRefreshUserToken);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"), -1, null, null);
                gameUIMgr.HideCover();
                ptcCharShop.Stop();
                bLoading = false;
                yield break;
            }

            UnityWebRequest request = new UnityWebRequest("https://game-api.example/api/v1/data/char/gacha", UnityWebRequest.kHttpVerbPOST);
            request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(new SelroLin.jCharGachaBody(igachatype, ionlystar))));
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
            request.SetRequestHeader("Access-Token", strtoken);
            request.SetRequestHeader("Content-Type", "application/json");

            float clbeftime = Time.realtimeSinceStartup;
            // Request time is measured with realtimeSinceStartup so the reveal's pacing is
            // unaffected by timeScale.
            yield return request.Send();
            fdelayed += Time.realtimeSinceStartup - clbeftime;

            // An unfinished request, a transport error or an empty body all count as one failed
            // attempt; the request is disposed before retrying so each attempt builds a new one.
            if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text))
            {
                Debug.Log("Error: RecvDataFromServer");
                request.Dispose();
                if (i < 3)
                    continue;

                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_networkrestart"), -1, null, null);
                gameUIMgr.HideCover();
                ptcCharShop.Stop();
                bLoading = false;
                yield break;
            }

            string strresult = request.downloadHandler.text.Trim();
            Debug.Log("================RESULT_START================");
            Debug.Log(strresult);
            Debug.Log("================RESULT_END================");
            request.Dispose();

            // Every response is first parsed as a possible error envelope; parse exceptions are
            // swallowed because a successful payload is not expected to match it, and a missing
            // errors object or code 0 means "not an error".
            SelroLin.ReqError error = null;
            try
            {
                error = JsonUtility.FromJson<SelroLin.ReqError>(strresult);
            }
            catch { }

            if (error != null && error.errors != null && error.errors.code != 0)
            {
                // Each known code ends the pull with its own popup. ERROR_NOT_ENOUGH_DIA picks a
                // different message per gacha type, and only ONCE offers a shortcut to the diamond
                // shop. The 'continue' in the default case applies to the enclosing for loop, so
                // unknown codes are retried like network failures.
                switch (error.errors.code)
                {
                    case (int)E_RESULT_CODE.ERROR_3RD_PARTY_SIGN_IN:
                        SignOut();
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
                        gameUIMgr.HideCover();
                        ptcCharShop.Stop();
                        yield break;

                    case (int)E_RESULT_CODE.ERROR_NOT_ENOUGH_DIA:
                        if (igachatype == (int)E_GACHA_TYPE.ONCE)
                        {
                            gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), (int)E_POPUP2_BTN2.GOTO_SHOPDIA, LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"), gameUIMgr.GoToShopDia);
                        }
                        else if (igachatype == (int)E_GACHA_TYPE.MULTI)
                        {
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_nossummon"), (int)E_POPUP1_BTN1.NEGO_GUIDE, LocalizationText.GetText("all_ok"));
                        }
                        else
                        {
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_nonsummon"), (int)E_POPUP1_BTN1.NEGO_GUIDE, LocalizationText.GetText("all_ok"));
                        }
                        gameUIMgr.HideCover();
                        ptcCharShop.Stop();
                        bLoading = false;
                        yield break;

                    case (int)E_RESULT_CODE.ERROR_DATA_REQUEST:
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invalidrequest"), -1, null, null);
                        gameUIMgr.HideCover();
                        ptcCharShop.Stop();
                        bLoading = false;
                        yield break;

                    case (int)E_RESULT_CODE.ERROR_USER_DATA:
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invaliddata"), -1, null, null);
                        gameUIMgr.HideCover();
                        ptcCharShop.Stop();
                        bLoading = false;
                        yield break;

                    default:
                        if (i < 3)
                            continue;

                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null, null);
                        gameUIMgr.HideCover();
                        ptcCharShop.Stop();
                        bLoading = false;
                        yield break;
                }
            }

            try
            {
                // Failing to parse the success payload counts as one attempt, the same as a
                // network failure.
                data = JsonUtility.FromJson<SelroLin.JsonCharGoodsData>(strresult);
            }
            catch (System.Exception e)
            {
                Debug.Log("ERROR JSON PARSE: " + e.StackTrace);

                if (i < 3)
                    continue;

                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null, null);
                gameUIMgr.HideCover();
                ptcCharShop.Stop();
                bLoading = false;
                yield break;
            }

            // A response without goods or without diamond data is treated as incomplete and
            // retried, so everything after the loop can rely on data.goods and data.charData being
            // present.
            if (data == null || data.goods == null || data.goods.GameDia == null || data.goods._GameDia.Length <= 0)
            {
                if (i < 3)
                    continue;

                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null, null);
                gameUIMgr.HideCover();
                ptcCharShop.Stop();
                bLoading = false;
                yield break;
            }

            break;
        }

        // The server decides whether the pull is new; a duplicate only raises CharCount and never
        // overwrites local progression.
        bdupchar = !data.isNewChar;
        int itempid = data.charData.ID;
        // charDataList is normally ordered so that position equals ID. When the entry at position
        // itempid holds a larger ID, the search walks downward; when it holds a smaller one, it
        // walks upward. Example: ID 20 sitting at position 19 means position 20 holds ID 21, so
        // the scan goes down and stops at 19.
        if (DataMgr.Instance.charDataList[itempid].ID == itempid)
        {
            index = itempid;
        }
        else if (DataMgr.Instance.charDataList[itempid].ID > itempid)
        {
            for (int i = itempid - 1; i >= 0; i--)
            {
                if (DataMgr.Instance.charDataList[i].ID == itempid)
                {
                    index = i;
                    break;
                }
            }
        }
        else if (DataMgr.Instance.charDataList[itempid].ID < itempid)
        {
            for (int i = itempid + 1; i < DataMgr.Instance.charDataList.Length; i++)
            {
                if (DataMgr.Instance.charDataList[i].ID == itempid)
                {
                    index = i;
                    break;
                }
            }
        }

        // For a new character the server's progression fields (rein step, stars, skill, ability
        // and equipment levels) become the local values before stats are derived below.
        if (!bdupchar)
        {
            DataMgr.Instance.charDataList[index].ReinStep = data.charData.ReinStep;
            DataMgr.Instance.charDataList[index].CurStar = data.charData.CurStar;
            DataMgr.Instance.charDataList[index].PasvLevel = data.charData.PasvLevel;
            DataMgr.Instance.charDataList[index].ActvLevel = data.charData.ActvLevel;
            DataMgr.Instance.charDataList[index].KanoLevel = data.charData.KanoLevel;
            DataMgr.Instance.charDataList[index].arAbilLevel[0] = data.charData.AbilLevel1;
            DataMgr.Instance.charDataList[index].arAbilLevel[1] = data.charData.AbilLevel2;
            DataMgr.Instance.charDataList[index].arAbilLevel[2] = data.charData.AbilLevel3;
            DataMgr.Instance.charDataList[index].arAbilLevel[3] = data.charData.AbilLevel4;
            DataMgr.Instance.charDataList[index].arAbilLevel[4] = data.charData.AbilLevel5;
            DataMgr.Instance.charDataList[index].arEquipLevel[0] = data.charData.EquipLevel1;
            DataMgr.Instance.charDataList[index].arEquipLevel[1] = data.charData.EquipLevel2;
            DataMgr.Instance.charDataList[index].arEquipLevel[2] = data.charData.EquipLevel3;
            DataMgr.Instance.charDataList[index].arEquipLevel[3] = data.charData.EquipLevel4;
        }

        if (igachatype == (int)E_GACHA_TYPE.ONCE)
        {
            AnalyticsMgr.EventUseDia("CharGacha", DataMgr.constData.PRICE_CharGacha);
        }

        // CharCount and goods are applied for both new and duplicate pulls, so the spent diamonds
        // and the owned count always match the server reply.
        DataMgr.Instance.charDataList[index].CharCount = data.charData.CharCount;
        gameMgr.SetGoods(data.goods);

        if (bdupchar)
        {
            Debug.Log("Dup Character Gacha: " + DataMgr.Instance.charDataList[index].Name);
            connectDBMgr.UpdateCharDataCount(DataMgr.Instance.charDataList[index].ID, DataMgr.Instance.charDataList[index].CharCount, false);
        }
        else
        {
            Debug.Log("New Character Gacha: " + DataMgr.Instance.charDataList[index].Name);

            // Level is forced to 1 before attack, defense, HP and price are calculated, because
            // every Calc call below reads Level together with the ReinStep and CurStar copied
            // above.
            DataMgr.Instance.charDataList[index].Level = 1;

            charNoneItemList[index].gameObject.SetActive(true);

            int iwtype = DataMgr.Instance.charDataList[index].WType;
            int ictype = DataMgr.Instance.charDataList[index].CType;
            int iptype = DataMgr.Instance.charDataList[index].PType;

            charItemList[index].SetInfo(DataMgr.Instance.charDataList[index].Name,
                                        iwtype,
                                        ictype,
                                        iptype,
                                        DataMgr.Instance.charDataList[index].CurStar);
            charItemList[index].SetInfo(DataMgr.Instance.charDataList[index].Path);

            DataMgr.Instance.charDataList[index].CurAtk = DataMgr.Instance.CalcCharAtk(DataMgr.Instance.charDataList[index].BaseAtk,
                                                                                       DataMgr.Instance.charDataList[index].Level,
                                                                                       DataMgr.Instance.charDataList[index].ReinStep,
                                                                                       DataMgr.Instance.charDataList[index].BaseStar,
                                                                                       DataMgr.Instance.charDataList[index].CurStar);

            DataMgr.Instance.charDataList[index].CurDef = DataMgr.Instance.CalcCharDef(DataMgr.Instance.charDataList[index].BaseDef,
                                                                                       DataMgr.Instance.charDataList[index].Level,
                                                                                       DataMgr.Instance.charDataList[index].ReinStep,
                                                                                       DataMgr.Instance.charDataList[index].BaseStar,
                                                                                       DataMgr.Instance.charDataList[index].CurStar);

            DataMgr.Instance.charDataList[index].CurHp = DataMgr.Instance.CalcCharHp(DataMgr.Instance.charDataList[index].BaseHp,
                                                                                     DataMgr.Instance.charDataList[index].Level,
                                                                                     DataMgr.Instance.charDataList[index].ReinStep,
                                                                                     DataMgr.Instance.charDataList[index].BaseStar,
                                                                                     DataMgr.Instance.charDataList[index].CurStar);

            DataMgr.Instance.charDataList[index].CurPrice = DataMgr.Instance.CalcCharLvUpPrice(DataMgr.Instance.charDataList[index].CurStar, DataMgr.Instance.charDataList[index].Level);

            // IndexAtState is the character's position inside iCharNoneList, so it must be set
            // after Add; Count - 1 is the slot just appended.
            DataMgr.Instance.iCharNoneList.Add(index);
            DataMgr.Instance.charDataList[index].IndexAtState = DataMgr.Instance.iCharNoneList.Count - 1;

            ++DataMgr.Instance.iHaveCharCnt;

            // Daily & Achieve Data (Highest At Char)
            if (DataMgr.Instance.charDataList[index].Level > DataMgr.playData.HighestCharLv)
            {
                DataMgr.playData.HighestCharLv = DataMgr.Instance.charDataList[index].Level;
                achieveMgr.ReInitItem((int)E_ACHIEVE_TYPE.HIGHEST_LEVEL);
            }
            if (DataMgr.Instance.charDataList[index].ReinStep > DataMgr.playData.HighestCharRein)
            {
                DataMgr.playData.HighestCharRein = DataMgr.Instance.charDataList[index].ReinStep;
                achieveMgr.ReInitItem((int)E_ACHIEVE_TYPE.HIGHEST_REIN);
            }
            if (DataMgr.Instance.charDataList[index].CurStar > DataMgr.playData.HighestCharStar)
            {
                DataMgr.playData.HighestCharStar = DataMgr.Instance.charDataList[index].CurStar;
            }

            connectDBMgr.UpdateCharDataLevel(DataMgr.Instance.charDataList[index].ID,
                                              DataMgr.Instance.charDataList[index].Level,
                                              DataMgr.Instance.charDataList[index].CharCount,
                                              false);

            // Displayed stats are the base Cur values scaled by each stat manager's total percent
            // for this slot; only the formatted strings reach the UI, and the stored Cur values
            // stay unscaled.
            BigInteger biatk = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurAtk, Singleton<AAtkMgr>.Instance.GetTotalPercent(index));
            BigInteger bidef = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurDef, Singleton<ADefMgr>.Instance.GetTotalPercent(index));
            BigInteger bihp = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurHp, Singleton<AHpMgr>.Instance.GetTotalPercent(index));

            charNoneItemList[index].SetStat(DataMgr.Instance.charDataList[index].ReinStep,
                                             DataMgr.Instance.charDataList[index].Level);
            charItemList[index].SetStat(DataMgr.Instance.charDataList[index].ReinStep,
                                         DataMgr.Instance.charDataList[index].Level,
                                         biatk.ToStringFormat(),
                                         bidef.ToStringFormat(),
                                         bihp.ToStringFormat());

            // biPriceList caches the discounted price of one level up; GetAllLvUpPrice later sums
            // these cached entries. The level-up button needs enough gold and a level below the
            // cap for the current star count.
            biPriceList[index] = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurPrice, Singleton<CPriceMgr>.Instance.GetDecPercent());
            charItemList[index].SetPrice(biPriceList[index].ToStringFormat());
            charItemList[index].SetBtnLvUp(DataMgr.playData.GameGold >= biPriceList[index],
                                            DataMgr.Instance.charDataList[index].Level < DataMgr.constData.ar_CharMaxLevel[DataMgr.Instance.charDataList[index].CurStar]);

            // Marks the slot as new, then refreshes the empty slots, the quest entries and the
            // scroll view so the newly owned character appears in the list.
            iNewList.Add(index);
            charNoneItemList[index].SetNew(true);
            ReInitEmptyNoneItems();
            questMgr.ReInitCharItem(index);
            svCharItem.ResetPosition();
            questMgr.ReInitCharItemState(index);

            // Kano Level Up
            kanoMgr.AddKanoChar(index);
        }

        AnalyticsMgr.EventCharGet(DataMgr.Instance.charDataList[index].Path, DataMgr.Instance.charDataList[index].CharCount);

        // The promotion threshold comes from a table indexed by base star then current star.
        // Example: a threshold of 10 with CharCount 12 and CurStar 3 enables promotion; CurStar 6
        // disables it whatever the count.
        int iprice = DataMgr.constData.arW_DupProm[DataMgr.Instance.charDataList[index].BaseStar][DataMgr.Instance.charDataList[index].CurStar];
        bool bprom = DataMgr.Instance.charDataList[index].CurStar < 6 && DataMgr.Instance.charDataList[index].CharCount >= iprice;
        charNoneItemList[index].SetProm(bprom);
        charItemList[index].SetProm(bprom);

        ReInitBuyItemInfo(index);
        
        // The reveal starts as a separate coroutine, so the daily quest and retry bookkeeping
        // below run immediately without waiting for the animation.
        StartCoroutine(ShowCharNew(index, bdupchar, false, true, fdelayed));

        // Daily Quest Data
        ++DataMgr.dailyData.CharGacha;
        dailyQuestMgr.ReInitItem((int)E_DAILY_TYPE.CHAR_GACHA);
        // The retry type recorded matches the gacha type of this pull, with any type other than
        // ONCE or MULTI recorded as NONPROB.
        if (igachatype == (int)E_GACHA_TYPE.ONCE)
            SetGachaRetry((int)E_RETRY_TYPE.USER_CHAR_GACHA_ONCE);
        else if (igachatype == (int)E_GACHA_TYPE.MULTI)
            SetGachaRetry((int)E_RETRY_TYPE.USER_CHAR_GACHA_MULTI);
        else
            SetGachaRetry((int)E_RETRY_TYPE.USER_CHAR_GACHA_NONPROB);

        bLoading = false;
    }

    /// <summary>
    /// Staged reveal of the character at index. Stage 0 pads the wait, stage 1 fades in the popup,
    /// stage 2 shows the full group and plays the voice, and the last stage shows the spine
    /// animation. After each wait bSkipNewEvent is checked and, if set, ShowEtcNewEvent finishes
    /// the remaining stages; the number passed tells it how many stages have already run.
    /// </summary>
    IEnumerator ShowCharNew(int index, bool bdup, bool bbuy, bool bgacha, float fdelayed)
    {
        iNewStarChar = index;
        goGroupNew.SetActive(true);
        goGroupStarUp.SetActive(false);

        // iCharNewGet is the index ShowCharNewInfo later opens.
        iCharNewGet = index;

        // Voice Preload
        string strpath = DataMgr.Instance.charDataList[index].Path;
        DataMgr.Instance.PreloadAssetVoice(strpath);
        AudioClip audioclip = DataMgr.Instance.GetVoiceGacha(strpath);
        asIllustVoice.clip = audioclip;
        // The previous large skeleton is cleared and detached before its bundle is unloaded; the
        // bundle name is the asset name without the "_SkeletonData" suffix.
        if (skAnimator.SkeletonDataAsset != null)
        {
            string asskeletonname = skAnimator.skeletonDataAsset.name.Replace("_SkeletonData", string.Empty);
            skAnimator.skeletonDataAsset.Clear();
            skAnimator.skeletonDataAsset = null;

            DataMgr.Instance.UnloadAssetCharLargeAnim(asskeletonname, true);
        }
        iAssetBundleNewChar = index;

        SkeletonDataAsset skdata = DataMgr.Instance.GetSkDataCharLargeAnim(strpath);
        RuntimeAnimatorController rac = DataMgr.Instance.GetControllerCharLargeAnim(strpath);
        animator.runtimeAnimatorController = rac;
        skAnimator.skeletonDataAsset = skdata;
        // Initialize and Rebind run after both the controller and the skeleton are assigned, so
        // the animator binds to the new skeleton and not the one just unloaded.
        skAnimator.Initialize(true);
        animator.Rebind();

        skAnimator.transform.localPosition = v3PosNewChar;

        asNewChar.Play();
        bSkipNewEvent = false;

        // Padding is 0.3 s plus 0.5 s for each of the 0.5, 1.0 and 1.5 thresholds that fdelayed
        // reaches. Example: fdelayed 1.2 adds two steps, 0.3 + 0.5 + 0.5 = 1.3 s; fdelayed 0.2
        // waits only 0.3 s. Longer earlier waits therefore get more padding.
        yield return new WaitForSecondsRealtime(0.3f);
        if (bSkipNewEvent)
        {
            ShowEtcNewEvent(0, index, bdup, bbuy, bgacha);
            yield break;
        }
        if (fdelayed >= 0.5f)
        {
            yield return new WaitForSecondsRealtime(0.5f);
            if (bSkipNewEvent)
            {
                ShowEtcNewEvent(0, index, bdup, bbuy, bgacha);
                yield break;
            }
        }
        if (fdelayed >= 1.0f)
        {
            yield return new WaitForSecondsRealtime(0.5f);
            if (bSkipNewEvent)
            {
                ShowEtcNewEvent(0, index, bdup, bbuy, bgacha);
                yield break;
            }
        }
        if (fdelayed >= 1.5f)
        {
            yield return new WaitForSecondsRealtime(0.5f);
            if (bSkipNewEvent)
            {
                ShowEtcNewEvent(0, index, bdup, bbuy, bgacha);
                yield break;
            }
        }

        ptcCharShop.Stop();
        goGroupAll.SetActive(false);
        // A duplicate shows the promotion group in place of the new-character group and badge.
        goGroupCharNew.SetActive(!bdup);
        goCharNewBadge.SetActive(!bdup);
        goGroupCharProm.SetActive(bdup);
        goSpineCharNew.SetActive(false);

        int istar = DataMgr.Instance.charDataList[index].BaseStar;
        int iwtype = DataMgr.Instance.charDataList[index].WType;
        int ictype = DataMgr.Instance.charDataList[index].CType;
        int iptype = DataMgr.Instance.charDataList[index].PType;

        // Base star 4 or higher selects the bubble, yellow particles, purple circle and high
        // colour; lower stars get blue particles, the blue circle and the low colour.
        goCharNewBubble.SetActive(istar >= 4);
        goPtcYellow.SetActive(istar >= 4);
        goPtcBlue.SetActive(istar < 4);
        if (istar >= 4)
        {
            sprCharNewCircle.spriteName = "fx_lightpurple";
            sprCharNewLight.color = Global.CLR_NewCharHigh;
        }
        else
        {
            sprCharNewCircle.spriteName = "fx_lightblue";
            sprCharNewLight.color = Global.CLR_NewCharLow;
        }
        ui2dCharNewType.spriteName = Global.arStr_IconPType[iptype];
        lblCharNewType.text = LocalizationText.GetText(Global.arStr_CPWType[ictype][iptype][iwtype]);
        lblCharNewName.text = DataMgr.Instance.charDataList[index].Name;
        lblCharNewCV.text = string.Format("CV {0}", LocalizationText.GetText(string.Format("char_cv_{0:000}", DataMgr.Instance.charDataList[index].ID)));
        //starcnt
        for (int i = 0; i < arGoCharNewStar.Length; ++i)
        {
            // Shows one star object for each base star; the table is repositioned so only the
            // active stars are laid out.
            arGoCharNewStar[i].SetActive(i < istar);
        }
        tblCharNewStar.repositionNow = true;

        if (bdup)
        {
            lblCharPromCnt.text = "1";
            tblCharPromCnt.repositionNow = true;
        }

        twaCharNew.ResetToBeginning();
        // Alpha is reset to 0 before the popup opens so the tween fades in from invisible; the
        // wait below lasts for the tween's delay plus duration.
        pnCharNew.alpha = 0f;
        gameUIMgr.OpenPopupCharNew();
        twaCharNew.PlayForward();

        yield return new WaitForSecondsRealtime(twaCharNew.delay + twaCharNew.duration);
        if (bSkipNewEvent)
        {
            ShowEtcNewEvent(1, index, bdup, bbuy, bgacha);
            yield break;
        }
        goGroupAll.SetActive(true);

        // The voice plays only if GetVoiceGacha returned a clip.
        if (asIllustVoice.clip != null)
        {
            asIllustVoice.Play();
        }

        yield return new WaitForSecondsRealtime(0.5f);
        if (bSkipNewEvent)
        {
            ShowEtcNewEvent(2, index, bdup, bbuy, bgacha);
            yield break;
        }
        goSpineCharNew.SetActive(true);
        // The blink state is set only while the animator is active, because SetInteger on a
        // disabled animator has no effect.
        if (animator.isActiveAndEnabled) animator.SetInteger("iState", (int)E_NEWCHAR_ANIM_STATE.EYEBLINK);

        yield return new WaitForSecondsRealtime(0.2f);
        advConnectMgr.OnTutoCheck((int)E_TUTORIAL.PROMOTION);
        gameUIMgr.HideCover();
        // Clearing the flag at the end keeps a late skip request from carrying over to the next
        // reveal.
        bSkipNewEvent = false;
    }

    /// <summary>
    /// Only raises the flag; ShowCharNew checks it after each of its waits.
    /// </summary>
    public void SkipNewEvent()
    {
        bSkipNewEvent = true;
    }

    /// <summary>
    /// Brings the reveal to its final state from the stage named by iprocess: 0 builds the whole
    /// popup at full alpha, 1 only shows the group and animation, and 2 only shows the animation.
    /// Each 'if' is cumulative, so lower values run every later block as well. ShowCharNew passes
    /// its duplicate flag as bprom.
    /// </summary>
    public void ShowEtcNewEvent(int iprocess, int index, bool bprom, bool bbuy, bool bgacha)
    {
        // The voice starts here if it has not played yet, so a skip still plays the clip once.
        if (asIllustVoice.clip != null && !asIllustVoice.isPlaying)
        {
            asIllustVoice.Play();
        }

        if (iprocess < 1)
        {
            ptcCharShop.Stop();

            goGroupCharNew.SetActive(!bprom);
            goCharNewBadge.SetActive(!bprom);
            goGroupCharProm.SetActive(bprom);

            int istar = DataMgr.Instance.charDataList[index].BaseStar;
            int iwtype = DataMgr.Instance.charDataList[index].WType;
            int ictype = DataMgr.Instance.charDataList[index].CType;
            int iptype = DataMgr.Instance.charDataList[index].PType;

            goCharNewBubble.SetActive(istar >= 4);
            goPtcYellow.SetActive(istar >= 4);
            goPtcBlue.SetActive(istar < 4);
            if (istar >= 4)
            {
                sprCharNewCircle.spriteName = "fx_lightpurple";
                sprCharNewLight.color = Global.CLR_NewCharHigh;
            }
            else
            {
                sprCharNewCircle.spriteName = "fx_lightblue";
                sprCharNewLight.color = Global.CLR_NewCharLow;
            }
            ui2dCharNewType.spriteName = Global.arStr_IconPType[iptype];
            lblCharNewType.text = LocalizationText.GetText(Global.arStr_CPWType[ictype][iptype][iwtype]);
            lblCharNewName.text = DataMgr.Instance.charDataList[index].Name;
            lblCharNewCV.text = string.Format("CV {0}", LocalizationText.GetText(string.Format("char_cv_{0:000}", DataMgr.Instance.charDataList[index].ID)));
            //starcnt
            for (int i = 0; i < arGoCharNewStar.Length; ++i)
            {
                arGoCharNewStar[i].SetActive(i < istar);
            }
            tblCharNewStar.repositionNow = true;
            if (bprom)
            {
                lblCharPromCnt.text = "1";
                tblCharPromCnt.repositionNow = true;
            }

            pnCharNew.alpha = 1f;
            gameUIMgr.OpenPopupCharNew();
        }

        if (iprocess < 2)
        {
            goGroupAll.SetActive(true);
        }

        if (iprocess < 3)
        {
            goSpineCharNew.SetActive(true);
            if (animator.isActiveAndEnabled) animator.SetInteger("iState", (int)E_NEWCHAR_ANIM_STATE.EYEBLINK);
            gameUIMgr.HideCover();
        }

        advConnectMgr.OnTutoCheck((int)E_TUTORIAL.PROMOTION);
        bSkipNewEvent = false;
    }

    /// <summary>
    /// Closes the reveal, mail and buy popups, switching to the character menu first when the index
    /// screen is showing, and records both return flags so closing the info view can come back. It
    /// then opens level info for the last revealed index.
    /// </summary>
    public void ShowCharNewInfo()
    {
        gameUIMgr.ClosePopupCharNewNoUnload();
        gameUIMgr.ClosePopupMailOnly();
        gameUIMgr.CloseCharBuyOnly();
        if (gameUIMgr.IsIndex())
        {
            gameUIMgr.BtnBotMenuPressed((int)E_BOTTOM_MENU.CHAR);
            gameUIMgr.SetReturnIndex(true);
        }
        gameUIMgr.SetReturnCharNew(true);

        BtnCharInfoLv1Pressed(iCharNewGet);
    }

    /// <summary>
    /// Returns the discounted cost of raising index by iaddlv levels, with the step count clamped
    /// at the star-based cap. Example: Level 95, cap 100, iaddlv 10 becomes 5; the accumulated
    /// price for those levels is then multiplied by the price-discount percent.
    /// </summary>
    protected BigInteger GetMultiLvUpPrice(int index, long iaddlv)
    {
        if (DataMgr.Instance.charDataList[index].Level + iaddlv > DataMgr.constData.ar_CharMaxLevel[DataMgr.Instance.charDataList[index].CurStar])
        {
            iaddlv = DataMgr.constData.ar_CharMaxLevel[DataMgr.Instance.charDataList[index].CurStar] - DataMgr.Instance.charDataList[index].Level;
        }
        return BigInteger.MultiplyFloat(DataMgr.Instance.CalcCharLvUpPriceAccum(DataMgr.Instance.charDataList[index].CurStar, DataMgr.Instance.charDataList[index].Level, iaddlv), Singleton<CPriceMgr>.Instance.GetDecPercent());
    }

    /// <summary>
    /// Adds the cached single-level price of every battle-list character that is below its level
    /// cap; characters at the cap add nothing, and an empty list returns 0.
    /// </summary>
    protected BigInteger GetAllLvUpPrice()
    {
        BigInteger biprice = new BigInteger(0L);
        for (int i = 0; i < DataMgr.Instance.iCharBattleList.Count; ++i)
        {
            int index = DataMgr.Instance.iCharBattleList[i];
            if (DataMgr.Instance.charDataList[index].Level >= DataMgr.constData.ar_CharMaxLevel[DataMgr.Instance.charDataList[index].CurStar])
            {
                continue;
            }

            biprice = biprice + biPriceList[index];
        }
        return biprice;
    }

    /// <summary>
    /// Fills and opens the event popup for the character at index 17. It returns early if network
    /// time is not available, if the current time is at or past the event end, or if that character
    /// is already owned (Level above 0).
    /// </summary>
    void CheckEventOpen()
    {
        if (!TimeUtils.IsNetworkTime() || TimeUtils.NowInstant() >= Global.Event_OpenDateEnd || DataMgr.Instance.charDataList[17].Level > 0)
        {
            return;
        }

        string strname = DataMgr.Instance.charDataList[17].Name;
        string strpath = DataMgr.Instance.charDataList[17].Path;
        int istar = DataMgr.Instance.charDataList[17].BaseStar;
        int iwtype = DataMgr.Instance.charDataList[17].WType;
        int ictype = DataMgr.Instance.charDataList[17].CType;
        int iptype = DataMgr.Instance.charDataList[17].PType;
        lblEventOpenCharName.text = strname;
        sprEventOpenCharType.spriteName = Global.arStr_IconPType[iptype];
        for (int i = 0; i < arGoEventOpenStar.Length; i++)
        {
            arGoEventOpenStar[i].SetActive(i < istar);
        }
        sprEventOpenCharBg.spriteName = Global.arStr_IconBg[istar];
        tblEventOpenStar.repositionNow = true;

        sprEventOpenDiaIcon.atlas = DataMgr.Instance.GetAtlasShopIcon();
        sprEventOpenDiaIcon.spriteName = "dia2";
        lblEventOpenDiaName.text = LocalizationText.GetText("goods_dia");
        // The diamond amount 1000 is formatted into the localized count template.
        lblEventOpenDiaCnt.text = string.Format(LocalizationText.GetText("all_cntea"), 1000);

        lblEventOpenDate.text = string.Format("이벤트 기간: {0:yyyy.MM.dd} ~ {1:yyyy.MM.dd}", Global.Event_OpenDateStart, Global.Event_OpenDateEnd);
        sprEventOpenCharIcon.spriteName = strpath;

        gameUIMgr.OpenPopupEventOpen();
    }

    /// <summary>
    /// Signs out of Firebase Auth if its default instance exists, then resets stored prefs; it is
    /// called on the multi-login error before the game exits.
    /// </summary>
    void SignOut()
    {
        Firebase.Auth.FirebaseAuth auth = Firebase.Auth.FirebaseAuth.DefaultInstance;
        if (auth != null) auth.SignOut();
        Global.ResetPrefs();
    }
    #endregion
}
