/*
 * Runs the character shop and star-up popup for CharMgr. SetBuyItemInfo fills the buy slots from
 * DataMgr.Instance.charBuyDataList, and it rolls new offers through RefreshBuyItem when that list
 * is missing, too short, or repeats a character in its first two slots. A purchase starts at
 * BuyNewChar, which checks diamonds and opens a confirm popup. The popup's callback,
 * ActionBuyChar, checks again and starts the SvPostBuyChar coroutine. The fields iBuyIndex and
 * iCurCharBuy carry the chosen character and slot between those steps, and bLoading turns away new
 * purchases while a request is in progress. ShowStarUp separately plays a timed star promotion
 * sequence, and StopAndUnloadVoice releases the voice that ShowStarUp preloaded.
 */
using ScottGarland;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public partial class CharMgr : MonoBehaviour
{
    //////////////////////////////////////////////////
     private IEnumerator ShowStarUp(int index)
    {
        // StopAndUnloadVoice reads this later to unload the same character's voice; it skips the
        // unload when the value is negative.
        iNewStarChar = index;

        goGroupNew.SetActive(false);
        goSpineCharNew.SetActive(true);
        goGroupStarUp.SetActive(true);
        trfStarUpBig.gameObject.SetActive(false);

        int istar = DataMgr.Instance.charDataList[index].CurStar;
        int ibasestar = DataMgr.Instance.charDataList[index].BaseStar;
        // True only for the first promotion above the base star. With BaseStar 3 and CurStar 4 it
        // is true; with CurStar 5 and the same base it is false.
        bool bfirstup = (istar - ibasestar == 1);
        int iwtype = DataMgr.Instance.charDataList[index].WType;
        int ictype = DataMgr.Instance.charDataList[index].CType;
        int iptype = DataMgr.Instance.charDataList[index].PType;
        string charpath = DataMgr.Instance.charDataList[index].Path;

        // The voice is preloaded before GetVoiceGacha reads the clip. The clip can still be null,
        // and it is checked again before playing.
        DataMgr.Instance.PreloadAssetVoice(charpath);
        asIllustVoice.clip = DataMgr.Instance.GetVoiceGacha(charpath);

        if (skAnimator.SkeletonDataAsset != null)
        {
            // The name must be read before Clear and the null assignment, because afterwards the
            // asset is no longer reachable. Stripping the _SkeletonData suffix gives the key that
            // UnloadAssetCharLargeAnim takes.
            string JunkNameOnly = skAnimator.skeletonDataAsset.name.Replace("_SkeletonData", string.Empty);

            skAnimator.skeletonDataAsset.Clear();
            skAnimator.skeletonDataAsset = null;

            DataMgr.Instance.UnloadAssetCharLargeAnim(JunkNameOnly, true);
        }

        /////////////////////////////////////////////////////////////////////////////////////////
        iAssetBundleNewChar = index;

        // The skeleton and the controller both come from the same path key. The controller is set
        // first, then the skeleton is assigned and re-initialised, and Rebind runs last so the
        // Animator binds to the rebuilt skeleton.
        Spine.Unity.SkeletonDataAsset skdata = DataMgr.Instance.GetSkDataCharLargeAnim(charpath);
        RuntimeAnimatorController animcon = DataMgr.Instance.GetControllerCharLargeAnim(charpath);

        animator.runtimeAnimatorController = animcon;

        skAnimator.skeletonDataAsset = skdata;
        skAnimator.Initialize(true);
        animator.Rebind();

        // The reset to state 0 is sent only while the Animator is active and enabled.
        if (animator.isActiveAndEnabled)
			animator.SetInteger("iState", 0);

        skAnimator.transform.localPosition = v3PosStarUp;

        /////////////////////////////////////////////////////////////////////////////////////////
        goGroupAll.SetActive(false);

        //each info
        ui2dStarUpType.spriteName = Global.arStr_IconPType[iptype];
        // The type label comes from a three-level table indexed by class type, then property type,
        // then weapon type.
        lblStarUpType.text = LocalizationText.GetText(Global.arStr_CPWType[ictype][iptype][iwtype]);
        lblStarUpName.text = DataMgr.Instance.charDataList[index].Name;
        // The voice-actor key pads the ID to three digits, so ID 7 reads char_cv_007.
        lblStarUpCV.text = string.Format("CV {0}", LocalizationText.GetText(string.Format("char_cv_{0:000}", DataMgr.Instance.charDataList[index].ID)));
        lblStarUp.text = string.Format(LocalizationText.GetText("char_starup"), istar);
        if (bfirstup)
        {
            // A first promotion uses the taller layout, which has room for the passive skill row.
            // Every later promotion hides that row and uses the compact 172 height.
            trfGroupStarUpStat.localPosition = new Vector3(0.0f, 84.0f, 0.0f);
            sprStarUpStatBg.height = 332;
            ui2dStarUpSkill0.gameObject.SetActive(true);
            ui2dStarUpSkill0.spriteName = DataMgr.Instance.skillDataList[DataMgr.Instance.charDataList[index].PassiveSkill].Path;
            lblStarUpSkill0.text = Singleton<StringMgr>.Instance.CombineAllString(DataMgr.Instance.skillDataList[DataMgr.Instance.charDataList[index].PassiveSkill].Name, LocalizationText.GetText("all_passive"));
        }
        else
        {
            trfGroupStarUpStat.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            sprStarUpStatBg.height = 172;
            ui2dStarUpSkill0.gameObject.SetActive(false);
        }
        // The before values are recomputed with the same base, level and reinforcement, but at one
        // star lower. The after values are the stored current stats. For CurStar 4, the before
        // column is computed at star 3.
        lblStarUpAtkBef.text = DataMgr.Instance.CalcCharAtk(DataMgr.Instance.charDataList[index].BaseAtk, DataMgr.Instance.charDataList[index].Level, DataMgr.Instance.charDataList[index].ReinStep, ibasestar, istar - 1).ToStringFormat();
        lblStarUpDefBef.text = DataMgr.Instance.CalcCharDef(DataMgr.Instance.charDataList[index].BaseDef, DataMgr.Instance.charDataList[index].Level, DataMgr.Instance.charDataList[index].ReinStep, ibasestar, istar - 1).ToStringFormat();
        lblStarUpHpBef.text = DataMgr.Instance.CalcCharHp(DataMgr.Instance.charDataList[index].BaseHp, DataMgr.Instance.charDataList[index].Level, DataMgr.Instance.charDataList[index].ReinStep, ibasestar, istar - 1).ToStringFormat();
        lblStarUpAtkAft.text = DataMgr.Instance.charDataList[index].CurAtk.ToStringFormat();
        lblStarUpDefAft.text = DataMgr.Instance.charDataList[index].CurDef.ToStringFormat();
        lblStarUpHpAft.text = DataMgr.Instance.charDataList[index].CurHp.ToStringFormat();
        for (int i = 0; i < arGoStarUpStar.Length; i++)
        {
            // Lights only the stars held before this promotion. With istar 4, elements 0 to 2 are
            // on and the rest are off. The extra star is trfStarUpBig, which is shown later.
            arGoStarUpStar[i].SetActive(i < istar - 1);
        }
        // Flags the table to lay out its children again, since the set of active stars just
        // changed.
        tblStarUpStar.repositionNow = true;

        //each anim
        trfStarUpStar.localPosition = twpStarUpStar.from;

        // Each tween is rewound, and its target is moved to the tween's start value, so reopening
        // the popup replays from the beginning.
        twpStarUpStar.ResetToBeginning();

        trfStarUpBig.localScale = twsStarUpBig.from;
        twsStarUpBig.ResetToBeginning();

        twaCharNew.ResetToBeginning();
        // The panel starts fully transparent before the popup opens, so twaCharNew fades it in.
        pnCharNew.alpha = 0.0f;
        gameUIMgr.OpenPopupCharNew();
        twaCharNew.PlayForward();

        // Each wait lasts the delay plus the duration of the tween just started. The waits use
        // real time, so they are not scaled by Time.timeScale.
        yield return new WaitForSecondsRealtime(twaCharNew.delay + twaCharNew.duration);

        // The popup content is shown only after the fade has finished.
        goGroupAll.SetActive(true);

        if (asIllustVoice.clip != null)
            asIllustVoice.Play();

        yield return new WaitForSecondsRealtime(0.5f);
        twpStarUpStar.PlayForward();

        yield return new WaitForSecondsRealtime(twpStarUpStar.delay + twpStarUpStar.duration);

        // Waits one more frame before trfStarUpEmpty's world position is read below.
        yield return null;

        // The big star is placed at the empty slot's world position, then scaled in from
        // twsStarUpBig.from.
        trfStarUpBig.position = trfStarUpEmpty.position;

        trfStarUpBig.gameObject.SetActive(true);
        twsStarUpBig.PlayForward();

       yield return new WaitForSecondsRealtime(twsStarUpBig.delay + twsStarUpBig.duration);

        // The cover is hidden only after the last tween has finished.
        gameUIMgr.HideCover();
    }

    // Btn
    public void HideCharStarUp()
    {
        // Closes the star-up popup and returns to the character info view.
        gameUIMgr.ClosePopupCharNew();
        ShowCharInfoUp();
    }

    public void StopAndUnloadVoice()
    {
        // Stops the illustration voice if it is playing. It unloads the voice only when ShowStarUp
        // has set iNewStarChar to a valid index.
        if (asIllustVoice.isPlaying)
        {
            asIllustVoice.Stop();
        }

        if (iNewStarChar >= 0)
        {
            DataMgr.Instance.UnloadAssetVoice(DataMgr.Instance.charDataList[iNewStarChar].Path);
        }
    }

    #region CharBuy
    /// <summary>
    /// Wires each buy slot with its own position, a back-reference to this manager and its sounds
    /// before any data is shown. SetBuyItemInfo then fills those slots.
    /// </summary>
    protected void CreateBuyItems()
    {
        for (int i = 0; i < arCharBuyItem.Length; i++)
        {
            arCharBuyItem[i].SetIndex(i);
            arCharBuyItem[i].SetCharMgr(this);
            arCharBuyItem[i].Localization();
            arCharBuyItem[i].SetSound(asBuy, asCommon);
        }

        SetBuyItemInfo();
    }

    public void SetBuyItemInfo()
    {
        // The offer list is regenerated when it is null, has fewer than two entries, or has the
        // same character in slots 0 and 1.
        if (DataMgr.Instance.charBuyDataList == null || DataMgr.Instance.charBuyDataList.Length < 2 || DataMgr.Instance.charBuyDataList[0].CharIndex == DataMgr.Instance.charBuyDataList[1].CharIndex)
        {
            // Resets the stored rows, reloads them, and lets RefreshBuyItem roll new characters.
            // RefreshBuyItem calls back into this method, and when it returns, the loop below runs
            // again on the same list.
            connectDBMgr.ResetCharBuyData();
            DataMgr.Instance.charBuyDataList = connectDBMgr.GetCharBuyData().ToArray();
            RefreshBuyItem();
        }

        for (int i = 0; i < DataMgr.Instance.charBuyDataList.Length; i++)
        {
            // CharIndex holds a character ID, not a list position. CharIDToIndex converts it into
            // the index that charDataList uses.
            int charcode = DataMgr.Instance.charBuyDataList[i].CharIndex;
            if (charcode >= DataMgr.Instance.charDataList.Length)
                continue;

            charcode = DataMgr.Instance.CharIDToIndex(charcode);

            // indexMgr keeps its own per-slot copy of the offered character and of its bought
            // flag.
            indexMgr.SetBuyChar(i, charcode);

            arCharBuyItem[i].SetInfo(DataMgr.Instance.charDataList[charcode].Name, LocalizationText.GetText(string.Format("char_cv_{0:000}", DataMgr.Instance.charDataList[charcode].ID)), DataMgr.Instance.charDataList[charcode].Path, DataMgr.Instance.charDataList[charcode].WType, DataMgr.Instance.charDataList[charcode].CType, DataMgr.Instance.charDataList[charcode].PType, DataMgr.Instance.charDataList[charcode].BaseStar);
            arCharBuyItem[i].SetStat(DataMgr.Instance.charDataList[charcode].BaseAtk.ToStringFormat(), DataMgr.Instance.charDataList[charcode].BaseDef.ToStringFormat(), DataMgr.Instance.charDataList[charcode].BaseHp.ToStringFormat());
            arCharBuyItem[i].SetHave(DataMgr.Instance.charDataList[charcode].Level > 0, DataMgr.Instance.charDataList[charcode].CharCount);
            indexMgr.SetBuyCharComp(i, DataMgr.Instance.charBuyDataList[i].CharBuy);

            // A bought slot is disabled. An unbought slot shows the diamond price, looked up by
            // the character's base star.
            if (DataMgr.Instance.charBuyDataList[i].CharBuy)
            {
                arCharBuyItem[i].SetBuyable(false);
            }
            else
            {
                arCharBuyItem[i].SetPrice(DataMgr.constData.arPRICE_CharDia[DataMgr.Instance.charDataList[charcode].BaseStar].ToStringFormatComma(), 1);
            }
        }
    }

    /// <summary>
    /// index is a position in charDataList. Slots are matched by character ID, so every slot
    /// offering that character gets the new owned flag and count.
    /// </summary>
    protected void ReInitBuyItemInfo(int index)
    {
        for (int i = 0; i < DataMgr.Instance.charBuyDataList.Length; i++)
        {
            if (DataMgr.Instance.charDataList[index].ID == DataMgr.Instance.charBuyDataList[i].CharIndex)
            {
                arCharBuyItem[i].SetHave(DataMgr.Instance.charDataList[index].Level > 0, DataMgr.Instance.charDataList[index].CharCount);
            }
        }
    }

    public void BtnRefreshPressed()
    {
    }

    public void BtnRefreshDiaPressed()
    {
    }

    public void ActionRefreshChar()
    {
    }

    /// <summary>
    /// Re-rolls every offer and clears its bought flag. Slot 0 draws from pool newCharIndexWList[3]
    /// and every other slot draws from pool 4. The integer Random.Range excludes its upper bound,
    /// so a pool of 5 gives picks 0 to 4. A pool must not be empty, because Random.Range(0, 0)
    /// returns 0 and indexing an empty list throws.
    /// </summary>
    public void RefreshBuyItem()
    {
        for (int i = 0; i < DataMgr.Instance.charBuyDataList.Length; i++)
        {
            if (i < 1)
            {
                int idx = Random.Range(0, DataMgr.Instance.newCharIndexWList[3].Count);
                DataMgr.Instance.charBuyDataList[i].CharIndex = DataMgr.Instance.newCharIndexWList[3][idx];
            }
            else
            {
                int idx = Random.Range(0, DataMgr.Instance.newCharIndexWList[4].Count);
                DataMgr.Instance.charBuyDataList[i].CharIndex = DataMgr.Instance.newCharIndexWList[4][idx];
            }

            DataMgr.Instance.charBuyDataList[i].CharBuy = false;
            // Each re-rolled slot is written back to the database as not bought before the UI is
            // refilled.
            connectDBMgr.UpdateCharBuyData(DataMgr.Instance.charBuyDataList[i].ID, DataMgr.Instance.charBuyDataList[i].CharIndex, false, false);
        }

        SetBuyItemInfo();
    }

    // Btn
    public void BuyNewChar(int buyindex)
    {
        // bLoading is set from ActionBuyChar until the purchase coroutine ends, so repeated taps
        // are ignored.
        if (bLoading)
            return;

        iCurCharBuy = buyindex;

        // The slot and the converted list index are kept in fields for ActionBuyChar, which the
        // confirm popup calls later. A negative index means the ID is unknown, so the slot is
        // disabled instead.
        iBuyIndex = DataMgr.Instance.CharIDToIndex(DataMgr.Instance.charBuyDataList[iCurCharBuy].CharIndex);
        if (iBuyIndex < 0)
        {
            arCharBuyItem[iCurCharBuy].SetBuyable(false);
            return;
        }

        // If diamonds are short, a popup offers the diamond shop. Otherwise a confirm popup is
        // opened with ActionBuyChar as its accept action.
        if (DataMgr.playData.GameDia < DataMgr.constData.arPRICE_CharDia[DataMgr.Instance.charDataList[iBuyIndex].BaseStar])
        {
            gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 1, LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"), gameUIMgr.GoToShopDia, null);
        }
        else
        {
            gameUIMgr.OpenPopupUseDia(DataMgr.constData.arPRICE_CharDia[DataMgr.Instance.charDataList[iBuyIndex].BaseStar], new System.Action(ActionBuyChar), null, null);
        }
    }

    public void BuyNewCharInfo(int buyindex)
    {
        if (bLoading)
        {
            return;
        }

        // Closes only the buy list and sets the return flags, so the character info screen goes
        // back to the buy list rather than the new-character view.
        gameUIMgr.CloseCharBuyOnly();
        gameUIMgr.SetReturnCharNew(false);
        gameUIMgr.SetReturnCharBuy(true);

        // Passes the stored character ID without converting it to a list index.
        BtnCharInfoLv1Pressed(DataMgr.Instance.charBuyDataList[buyindex].CharIndex);
    }

    public void ActionBuyChar()
    {
        // Both checks run again because time passes while the confirm popup is open: the
        // connection or the diamond count may have changed.
        if (iBuyIndex < 0)
            return;
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"), -1, null, null);
            return;
        }
        if (DataMgr.playData.GameDia < DataMgr.constData.arPRICE_CharDia[DataMgr.Instance.charDataList[iBuyIndex].BaseStar])
        {
            gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 1, LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"), gameUIMgr.GoToShopDia, null);
            return;
        }
        SetGachaRetry(-1);
        bLoading = true;

        gameUIMgr.ShowCover();
        ptcCharShop.Play();

        // The list index and the slot are passed as values, so the coroutine keeps them even if
        // the fields change during the request.
        StartCoroutine(SvPostBuyChar(iBuyIndex, iCurCharBuy));
    }

    /// <summary>
    /// Sends one buy request and applies the server's result. bdia only controls whether
    /// diamond-use analytics is sent. fdelayed adds up the real time spent waiting for the network,
    /// the token and the request, and it is handed to ShowCharNew.
    /// </summary>
    IEnumerator SvPostBuyChar(int index, int itemindex, bool bdia = true)
    {
        bool bdupchar = false;
        float fdelayed = 0.0f;

        gameUIMgr.CheckNetwork();

        // Polls every 0.5 seconds until the device reports a connection, adding each wait to
        // fdelayed.
        while (Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.5f);

            fdelayed = fdelayed + 0.5f;
        }

        DataMgr.Instance.RefreshUserToken();
        // RefreshUserToken leaves iRefreshUserToken at -1 while the refresh is pending. Only 0
        // with a non-empty access token lets the request proceed.
        while (DataMgr.Instance.iRefreshUserToken == -1)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.1f);

            fdelayed = fdelayed + 0.1f;
        }

        SelroLin.JsonCharGoodsData jsoncharbuy = null;
        // Allows up to four attempts, iloop 0 to 3. Network failures, unknown error codes, parse
        // failures and incomplete goods data retry until iloop reaches 3 and then show a restart
        // popup. Known error codes stop at once.
        for (int iloop = 0; iloop < 4; iloop++)
        {
            string strat = null;
            strat = DataMgr.Instance.GetAccessToken();
            if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(strat))
            {
                Debug.Log(DataMgr.Instance.iRefreshUserToken);

                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"), -1, null, null);
                gameUIMgr.HideCover();
                ptcCharShop.Stop();
                bLoading = false;
                yield break;
            }

            UnityWebRequest request = new UnityWebRequest("https://game-api.example/api/v1/data/char/buy", "POST");
            // The body carries the character ID taken from charDataList, so index must be a list
            // position, not an ID.
            request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(new SelroLin.jIdLvBody(DataMgr.Instance.charDataList[index].ID))));
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
            request.SetRequestHeader("Access-Token", strat);
            request.SetRequestHeader("Content-Type", "application/json");
            // Adds the real time spent waiting on the request to fdelayed.
            float fbeftime = Time.realtimeSinceStartup;
            yield return request.Send();
            fdelayed = fdelayed + (Time.realtimeSinceStartup - fbeftime);

            // An unfinished request, a transport error and an empty body are all treated as failed
            // attempts.
            if (request.isDone == false || request.isError || string.IsNullOrEmpty(request.downloadHandler.text))
            {
                Debug.Log("Error: RecvDataFromServer");

                request.Dispose();

                if (iloop < 3)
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

            SelroLin.ReqError jsonerrormsg = null;
            try
            {
                // The reply is first read as an error shape. If it does not parse, jsonerrormsg
                // stays null and the code goes on to read it as purchase data.
                jsonerrormsg = JsonUtility.FromJson<SelroLin.ReqError>(strresult);
            }
            catch
            {

            }

            if (jsonerrormsg != null)
            {
                if (jsonerrormsg.errors != null)
                {
                    if (jsonerrormsg.errors.code != 0)
                    {
                        // Inside this switch, continue applies to the enclosing for loop and
                        // starts the next attempt. A code of 0 falls through to the purchase
                        // parse.
                        switch (jsonerrormsg.errors.code)
                        {
                            case (int)SelroLin.ErrorCode.Multiple_Login:
                                // On a login elsewhere, the user is signed out, and the popup's
                                // button finishes the game.
                                SignOut();
                                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
                                gameUIMgr.HideCover();
                                ptcCharShop.Stop();
                                yield break;
                            case (int)SelroLin.ErrorCode.Not_Enough_Fee:
                                gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 1, LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"), gameUIMgr.GoToShopDia, null);
                                gameUIMgr.HideCover();
                                ptcCharShop.Stop();
                                bLoading = false;
                                yield break;
                            case (int)SelroLin.ErrorCode.SYS_INVALID_REQUEST:
                                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invalidrequest"), -1, null, null);
                                gameUIMgr.HideCover();
                                ptcCharShop.Stop();
                                bLoading = false;
                                yield break;
                            case (int)SelroLin.ErrorCode.SYS_INVALID_DATA:
                                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invaliddata"), -1, null, null);
                                gameUIMgr.HideCover();
                                ptcCharShop.Stop();
                                bLoading = false;
                                yield break;
                            default:
                                if (iloop < 3)
                                    continue;
                                
                                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null, null);
                                gameUIMgr.HideCover();
                                ptcCharShop.Stop();
                                bLoading = false;
                                yield break;
                        }
                    }
                }
            }

            try
            {
                jsoncharbuy = JsonUtility.FromJson<SelroLin.JsonCharGoodsData>(strresult);
            }
            catch (System.Exception e)
            {
                Debug.Log("ERROR JSON PARSE: " + e.StackTrace);

                if (iloop < 3)
                    continue;
                
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null, null);
                gameUIMgr.HideCover();
                ptcCharShop.Stop();
                bLoading = false;
                yield break;
            }

            // A reply without goods or diamond data counts as a failed attempt. Reaching the break
            // means jsoncharbuy holds a complete result.
            if (jsoncharbuy == null || jsoncharbuy.goods == null || jsoncharbuy.goods.GameDia == null || jsoncharbuy.goods._GameDia.Length <= 0)
            {
                if (iloop < 3)
                    continue;
                
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null, null);
                gameUIMgr.HideCover();
                ptcCharShop.Stop();
                bLoading = false;
                yield break;
            }
            
            break;
        }

        // The server's isNewChar decides the branch. Only a new character copies its growth fields
        // from the server; a duplicate changes only its count.
        bdupchar = !jsoncharbuy.isNewChar;

        if (!bdupchar)
        {
            DataMgr.Instance.charDataList[index].ReinStep = jsoncharbuy.charData.ReinStep;
            DataMgr.Instance.charDataList[index].CurStar = jsoncharbuy.charData.CurStar;
            DataMgr.Instance.charDataList[index].PasvLevel = jsoncharbuy.charData.PasvLevel;
            DataMgr.Instance.charDataList[index].ActvLevel = jsoncharbuy.charData.ActvLevel;
            DataMgr.Instance.charDataList[index].KanoLevel = jsoncharbuy.charData.KanoLevel;
            DataMgr.Instance.charDataList[index].arAbilLevel[0] = jsoncharbuy.charData.AbilLevel1;
            DataMgr.Instance.charDataList[index].arAbilLevel[1] = jsoncharbuy.charData.AbilLevel2;
            DataMgr.Instance.charDataList[index].arAbilLevel[2] = jsoncharbuy.charData.AbilLevel3;
            DataMgr.Instance.charDataList[index].arAbilLevel[3] = jsoncharbuy.charData.AbilLevel4;
            DataMgr.Instance.charDataList[index].arAbilLevel[4] = jsoncharbuy.charData.AbilLevel5;
            DataMgr.Instance.charDataList[index].arEquipLevel[0] = jsoncharbuy.charData.EquipLevel1;
            DataMgr.Instance.charDataList[index].arEquipLevel[1] = jsoncharbuy.charData.EquipLevel2;
            DataMgr.Instance.charDataList[index].arEquipLevel[2] = jsoncharbuy.charData.EquipLevel3;
            DataMgr.Instance.charDataList[index].arEquipLevel[3] = jsoncharbuy.charData.EquipLevel4;
        }

        if (bdia)
            AnalyticsMgr.EventUseDia("CharBuy", DataMgr.constData.arPRICE_CharDia[DataMgr.Instance.charDataList[index].BaseStar]);

        // CharCount is taken from the server in both branches.
        DataMgr.Instance.charDataList[index].CharCount = jsoncharbuy.charData.CharCount;

        //goldgem, exp
        gameMgr.SetGoods(jsoncharbuy.goods);

        // A duplicate only writes its new count to the local database.
        if (bdupchar)
        {
            Debug.Log("Dup Character Purchased: " + DataMgr.Instance.charDataList[index].Name);

            connectDBMgr.UpdateCharDataCount(DataMgr.Instance.charDataList[index].ID, DataMgr.Instance.charDataList[index].CharCount, false);
        }
        else
        {
            Debug.Log("New Character Purchased: " + DataMgr.Instance.charDataList[index].Name);

            // A new character starts at level 1. Its list item is enabled, and its stats and
            // level-up price are computed from the base values.
            DataMgr.Instance.charDataList[index].Level = 1L;

            charNoneItemList[index].gameObject.SetActive(true);

            int iwtype = DataMgr.Instance.charDataList[index].WType;
            int ictype = DataMgr.Instance.charDataList[index].CType;
            int iptype = DataMgr.Instance.charDataList[index].PType;

            charItemList[index].SetInfo(DataMgr.Instance.charDataList[index].Name, iwtype, ictype, iptype, DataMgr.Instance.charDataList[index].CurStar);
            charItemList[index].SetInfo(DataMgr.Instance.charDataList[index].Path);

            DataMgr.Instance.charDataList[index].CurAtk = DataMgr.Instance.CalcCharAtk(DataMgr.Instance.charDataList[index].BaseAtk, DataMgr.Instance.charDataList[index].Level, DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].BaseStar, DataMgr.Instance.charDataList[index].CurStar);
            DataMgr.Instance.charDataList[index].CurDef = DataMgr.Instance.CalcCharDef(DataMgr.Instance.charDataList[index].BaseDef, DataMgr.Instance.charDataList[index].Level, DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].BaseStar, DataMgr.Instance.charDataList[index].CurStar);
            DataMgr.Instance.charDataList[index].CurHp = DataMgr.Instance.CalcCharHp(DataMgr.Instance.charDataList[index].BaseHp, DataMgr.Instance.charDataList[index].Level, DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].BaseStar, DataMgr.Instance.charDataList[index].CurStar);
            DataMgr.Instance.charDataList[index].CurPrice = DataMgr.Instance.CalcCharLvUpPrice(DataMgr.Instance.charDataList[index].CurStar, DataMgr.Instance.charDataList[index].Level);

            // IndexAtState records the character's position in iCharNoneList, which is its last
            // slot right after the Add.
            DataMgr.Instance.iCharNoneList.Add(index);
            DataMgr.Instance.charDataList[index].IndexAtState = DataMgr.Instance.iCharNoneList.Count - 1;
            DataMgr.Instance.iHaveCharCnt++;

            // Each highest-value record is raised only if the new character exceeds it.
            // Achievements are refreshed for level and reinforcement, but not for star.
            if (DataMgr.Instance.charDataList[index].Level > DataMgr.playData.HighestCharLv)
            {
                DataMgr.playData.HighestCharLv = DataMgr.Instance.charDataList[index].Level;
                achieveMgr.ReInitItem((int)OnceEventType.Stat_HighestCharLv);
            }
            if (DataMgr.Instance.charDataList[index].ReinStep > DataMgr.playData.HighestCharRein)
            {
                DataMgr.playData.HighestCharRein = DataMgr.Instance.charDataList[index].ReinStep;
                achieveMgr.ReInitItem((int)OnceEventType.Stat_HighestCharReinforce);
            }
            if (DataMgr.Instance.charDataList[index].CurStar > DataMgr.playData.HighestCharStar)
            {
                DataMgr.playData.HighestCharStar = DataMgr.Instance.charDataList[index].CurStar;
            }

            // Writes the new level and count to the local database.
            connectDBMgr.UpdateCharDataLevel(DataMgr.Instance.charDataList[index].ID, DataMgr.Instance.charDataList[index].Level, DataMgr.Instance.charDataList[index].CharCount, false);

            // The displayed stats are the current stats scaled by each bonus manager's total
            // percent for this character.
            BigInteger biatk = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurAtk, Singleton<AAtkMgr>.Instance.GetTotalPercent(index));
            BigInteger bidef = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurDef, Singleton<ADefMgr>.Instance.GetTotalPercent(index));
            BigInteger bihp = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurHp, Singleton<AHpMgr>.Instance.GetTotalPercent(index));

            charNoneItemList[index].SetStat(DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].Level);
            charItemList[index].SetStat(DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].Level, biatk.ToStringFormat(), bidef.ToStringFormat(), bihp.ToStringFormat());

            // The level-up price is scaled by the discount percent and cached in biPriceList. The
            // button is enabled when gold covers that price and the level is below the maximum for
            // the current star.
            biPriceList[index] = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurPrice, Singleton<CPriceMgr>.Instance.GetDecPercent());
            charItemList[index].SetPrice(biPriceList[index].ToStringFormat());
            charItemList[index].SetBtnLvUp((DataMgr.playData.GameGold >= biPriceList[index]), DataMgr.Instance.charDataList[index].Level < DataMgr.constData.ar_CharMaxLevel[DataMgr.Instance.charDataList[index].CurStar]);

            // Flags the character as new and refreshes the empty-item layout, the quest items, the
            // scroll view and the Kano list.
            iNewList.Add(index);
            charNoneItemList[index].SetNew(true);

            ReInitEmptyNoneItems();

            questMgr.ReInitCharItem(index);
            svCharItem.ResetPosition();
            questMgr.ReInitCharItemState(index);

            kanoMgr.AddKanoChar(index);
        }

        AnalyticsMgr.EventCharGet(DataMgr.Instance.charDataList[index].Path, DataMgr.Instance.charDataList[index].CharCount);

        int nextcount = DataMgr.constData.arW_DupProm[DataMgr.Instance.charDataList[index].BaseStar][DataMgr.Instance.charDataList[index].CurStar];
        // Promotion is enabled only when CurStar is below 6 and the count reaches the threshold
        // for the base star and the current star. For example, a threshold of 4 with a count of 5
        // at star 3 enables it.
        bool CpromEnable = DataMgr.Instance.charDataList[index].CurStar < 6 ? (DataMgr.Instance.charDataList[index].CharCount < nextcount ? false : true) : false;
        charNoneItemList[index].SetProm(CpromEnable);
        charItemList[index].SetProm(CpromEnable);

        // Updates every buy slot offering this character, so duplicate offers show the new count.
        ReInitBuyItemInfo(index);

        // The coroutine is started, not awaited, so the bookkeeping below runs while the reveal
        // plays.
        StartCoroutine(ShowCharNew(index, bdupchar, true, false, fdelayed));

        // Only after the purchase is applied is the slot marked bought, in memory, in the
        // database, in its UI and in indexMgr.
        DataMgr.Instance.charBuyDataList[itemindex].CharBuy = true;
        connectDBMgr.UpdateCharBuyData(DataMgr.Instance.charBuyDataList[itemindex].ID, true, false);

        arCharBuyItem[itemindex].SetHave(true, DataMgr.Instance.charDataList[index].CharCount);
        arCharBuyItem[itemindex].SetBuyable(false);
        indexMgr.SetBuyCharComp(itemindex, true);

        ReInitCurTab();

        // Releasing bLoading at the end lets BuyNewChar accept purchases again.
        bLoading = false;
    }

    /// <summary>
    /// Ignores a negative index and refuses to start without a connection. Otherwise it sets
    /// bLoading, holds and shows the cover, and starts SvPostFreeChar with the index.
    /// </summary>
    public void GetCompChar(int index)
    {
        if (index < 0)
            return;
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"), -1, null, null);
            return;
        }

        bLoading = true;
        CoverMgr.CoverHold();

        gameUIMgr.ShowCover();

        StartCoroutine(SvPostFreeChar(index));
    }
    #endregion
}
