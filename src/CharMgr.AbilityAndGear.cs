/*
 * Drives the character info screen for the character at iCurChar: adding and removing characters
 * from the battle list, its five ability slots and its five gear slots. Button handlers check
 * DataMgr state first, then either change it directly or start a server coroutine. Ability slots 0
 * to 3 cost GameReinPoint and are applied locally at once while a logging request runs in the
 * background. Slot 4 and the ability reset cost GameDia and are applied only after the server
 * returns goods data. bLoading plus CoverMgr.CoverHold block repeat input during those requests,
 * and SvPostAbil5Up and SvPostResetAbil release the cover whenever they finish or stop on an error
 * popup.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

using Anjin;
using ScottGarland;
using SelroLin;

public partial class CharMgr : MonoBehaviour
{
    /// <summary>
    /// Adds the character at index to the battle list. The checks run in this order: index must be
    /// non-negative and the character's Level above 0; the list may hold at most 8; and it may not
    /// outgrow playData.BattleSlot. Callers must pass an index below charDataList.Count, since only
    /// the lower bound is tested.
    /// </summary>
    public void BtnSetBattlePressedAt(int index)
    {
        if (index < 0 || DataMgr.Instance.charDataList[index].Level <= 0)
        {
            return;
        }

        if (DataMgr.Instance.iCharBattleList.Count >= 8)
        {
            gameUIMgr.OpenPopup1Button(string.Format(LocalizationText.GetText("msg_maxbattle"), 8));
            return;
        }

        // When the list has reached BattleSlot, the message depends on why. If BattleSlot is
        // itself 8, the hard cap is reported with the number 8. Otherwise the player is told a
        // slot is missing, e.g. BattleSlot 5 with 5 members.
        if (DataMgr.Instance.iCharBattleList.Count >= DataMgr.playData.BattleSlot)
        {
            if (DataMgr.playData.BattleSlot >= 8)
            {
                gameUIMgr.OpenPopup1Button(string.Format(LocalizationText.GetText("msg_setmax"), 8));
            }
            else
            {
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_nocharslot"));
            }
            return;
        }

        // A character with CharState 2 needs confirmation first. The index is kept in iTempChar
        // because the popup callback ActionSetBattle takes no arguments. Any other state is set to
        // battle immediately.
        if (DataMgr.Instance.charDataList[index].CharState == 2)
        {
            iTempChar = index;
            gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_confirmset"), -1, "네", "아니오", ActionSetBattle);
        }
        else
        {
            SetCharStateBattle(index);
        }
    }

    /// <summary>
    /// Removes the character currently shown (iCurChar) from the battle list. The list must keep
    /// more than 3 members, so a list of exactly 3 is refused with msg_minbattle and left
    /// unchanged.
    /// </summary>
    public void BtnSetNonePressed()
    {
        if (iCurChar < 0 || DataMgr.Instance.charDataList[iCurChar].Level <= 0)
        {
            return;
        }
        if (DataMgr.Instance.iCharBattleList.Count <= 3)
        {
            gameUIMgr.OpenPopup1Button(string.Format(LocalizationText.GetText("msg_minbattle"), 3));
            return;
        }

        SetCharStateNone(iCurChar);
    }

    /// <summary>
    /// Same rules as BtnSetNonePressed, applied to the given index instead of iCurChar.
    /// </summary>
    public void BtnSetNonePressedAt(int index)
    {
        if (index < 0 || DataMgr.Instance.charDataList[index].Level <= 0)
        {
            return;
        }
        if (DataMgr.Instance.iCharBattleList.Count <= 3)
        {
            gameUIMgr.OpenPopup1Button(string.Format(LocalizationText.GetText("msg_minbattle"), 3));
            return;
        }

        SetCharStateNone(index);
    }

    /// <summary>
    /// Redraws all five ability widgets from the current character's stored types and levels. Each
    /// widget gets its name, price, a description built from the value at the current level and at
    /// level + 1, and a buyable/limit state.
    /// </summary>
    void SetCharAbil()
    {
        for (int i = 0; i < 5; ++i)
        {
            int iabiltype = DataMgr.Instance.charDataList[iCurChar].arAbilType[i];
            int iabillevel = DataMgr.Instance.charDataList[iCurChar].arAbilLevel[i];

            float fcurvalue = DataMgr.Instance.CalcCharAbilValue(i, iabillevel, iabiltype, DataMgr.Instance.charDataList[iCurChar].BaseStar);
            BigInteger bipriceabil = DataMgr.Instance.CalcCharAbilPrice(i, iabillevel);

            // Slot 4 is priced with price type 1 and is always shown as buyable, because its
            // GameDia balance is checked only when the button is pressed. Slots 0 to 3 use price
            // type 3 and are buyable only when GameReinPoint covers the price.
            int ipricetype = (i == 4 ? 1 : 3);
            bool bbuyable = (i == 4 ? true : (DataMgr.playData.GameReinPoint >= bipriceabil));
            // A slot is at its limit once its level reaches constData.arI_AbilMaxLevel for that
            // slot; the widget then gets bislimit = true.
            bool bislimit = (DataMgr.Instance.charDataList[iCurChar].arAbilLevel[i] >= DataMgr.constData.arI_AbilMaxLevel[i]);

            arCharAbilItem[i].Localization();
            arCharAbilItem[i].SetInfo(LocalizationText.GetText(Global.arStrAbilName[i]));
            arCharAbilItem[i].SetPrice(ipricetype, bipriceabil);

            // The next value is always computed at iabillevel + 1, even at the limit. GetAbilText
            // receives bislimit and so decides what to show in that case.
            float fnextvalue = DataMgr.Instance.CalcCharAbilValue(i, iabillevel + 1, iabiltype, DataMgr.Instance.charDataList[iCurChar].BaseStar);
            arCharAbilItem[i].SetLevelDesc(DataMgr.Instance.charDataList[iCurChar].arAbilLevel[i], Singleton<StringMgr>.Instance.GetAbilText(iabiltype, fcurvalue, fnextvalue, bislimit));
            arCharAbilItem[i].SetBuyable(ipricetype, bbuyable, bislimit);
        }
    }

    /// <summary>
    /// Fills the ability widgets with base-level figures instead of the character's own: value and
    /// price come from level 0, or level 1 for slot 4, and every buy button is disabled. The level
    /// number passed to SetLevelDesc is still read from arAbilLevel.
    /// </summary>
    void SetCharAbilLv1()
    {
        for (int i = 0; i < 5; ++i)
        {
            int iabiltype = DataMgr.Instance.charDataList[iCurChar].arAbilType[i];
            // Slot 4 starts at level 1 while slots 0 to 3 start at 0.
            int iabillevel = (i == 4 ? 1 : 0);

            float fcurvalue = DataMgr.Instance.CalcCharAbilValue(i, iabillevel, iabiltype, DataMgr.Instance.charDataList[iCurChar].BaseStar);
            BigInteger bipriceabil = DataMgr.Instance.CalcCharAbilPrice(i, iabillevel);

            int ipricetype = (i == 4 ? 1 : 3);

            arCharAbilItem[i].Localization();
            arCharAbilItem[i].SetInfo(LocalizationText.GetText(Global.arStrAbilName[i]));
            arCharAbilItem[i].SetPrice(ipricetype, bipriceabil);

            float fnextvalue = DataMgr.Instance.CalcCharAbilValue(i, iabillevel + 1, iabiltype, DataMgr.Instance.charDataList[iCurChar].BaseStar);
            arCharAbilItem[i].SetLevelDesc(DataMgr.Instance.charDataList[iCurChar].arAbilLevel[i], Singleton<StringMgr>.Instance.GetAbilText(iabiltype, fcurvalue, fnextvalue, false));
            arCharAbilItem[i].SetBuyable(ipricetype, false, false);
        }
    }

    /// <summary>
    /// Refreshes the widgets after one slot changed. Spending or refunding points changes which
    /// other slots are affordable, so the buyable/limit state is recomputed for all five. Only slot
    /// iabilindex has its description and price rewritten.
    /// </summary>
    void ReInitCharAbil(int iabilindex)
    {
        for (int i = 0; i < 5; ++i)
        {
            int iabillevel = DataMgr.Instance.charDataList[iCurChar].arAbilLevel[i];
            BigInteger bipriceabil = DataMgr.Instance.CalcCharAbilPrice(i, iabillevel);

            int ipricetype = (i == 4 ? 1 : 3);
            bool bbuyable = (i == 4 ? true : (DataMgr.playData.GameReinPoint >= bipriceabil));
            bool bislimit = (DataMgr.Instance.charDataList[iCurChar].arAbilLevel[i] >= DataMgr.constData.arI_AbilMaxLevel[i]);

            if (i == iabilindex)
            {
                int iabiltype = DataMgr.Instance.charDataList[iCurChar].arAbilType[i];

                float fcurvalue = DataMgr.Instance.CalcCharAbilValue(i, iabillevel, iabiltype, DataMgr.Instance.charDataList[iCurChar].BaseStar);
                float fnextvalue = DataMgr.Instance.CalcCharAbilValue(i, iabillevel + 1, iabiltype, DataMgr.Instance.charDataList[iCurChar].BaseStar);

                arCharAbilItem[i].SetLevelDesc(DataMgr.Instance.charDataList[iCurChar].arAbilLevel[i], Singleton<StringMgr>.Instance.GetAbilText(iabiltype, fcurvalue, fnextvalue, bislimit));
                arCharAbilItem[i].SetPrice(ipricetype, bipriceabil);
            }

            arCharAbilItem[i].SetBuyable(ipricetype, bbuyable, bislimit);
        }
    }

    /// <summary>
    /// Level-up request for one ability slot, 0 to 4, of iCurChar. It is ignored while bLoading is
    /// set and refused while offline. The price comes from the slot's level before the upgrade.
    /// </summary>
    public void BtnAbilUpPressed(int iabilindex)
    {
        if (bLoading || iCurChar < 0 || iabilindex < 0 || iabilindex >= 5)
        {
            return;
        }
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"));
            return;
        }

        int iabillevel = DataMgr.Instance.charDataList[iCurChar].arAbilLevel[iabilindex];
        BigInteger biabilprice = DataMgr.Instance.CalcCharAbilPrice(iabilindex, iabillevel);
        // Slot 4 costs GameDia and does not change anything here. With too few diamonds it offers
        // the diamond shop. Otherwise the use-diamond popup calls ActionAbilUp, and SvPostAbil5Up
        // applies the level only after the server answers.
        if (iabilindex == 4)
        {
            if (DataMgr.playData.GameDia < biabilprice)
            {
                gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 1, LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"), gameUIMgr.GoToShopDia);
                return;
            }
            gameUIMgr.OpenPopupUseDia(biabilprice, ActionAbilUp);
            return;
        }
        // The coroutine is started before any local change. Its arguments therefore capture the
        // point balance and level from before the upgrade, and these go into the log request body.
        StartCoroutine(SvPostAbilUp(iCurChar, DataMgr.playData.GameReinPoint, biabilprice, DataMgr.Instance.charDataList[iCurChar].arAbilLevel[iabilindex], iabilindex));

        // The upgrade takes effect locally without waiting for SvPostAbilUp. The level is
        // incremented, written through connectDBMgr and paid with SubReinPoint. Example: level 4
        // with price 100 becomes level 5, and 100 points are subtracted.
        DataMgr.Instance.charDataList[iCurChar].arAbilLevel[iabilindex]++;
        connectDBMgr.UpdateCharDataAbil(DataMgr.Instance.charDataList[iCurChar].ID, iabilindex, DataMgr.Instance.charDataList[iCurChar].arAbilLevel[iabilindex], false);
        gameMgr.SubReinPoint(biabilprice);

        DataMgr.Instance.SetEfcCharAbil(iCurChar, iabilindex);
        arCharAbilItem[iabilindex].ShowLvUpEfc();

        // ReInitCharAbil runs after SubReinPoint, so the affordability of the other slots reflects
        // the reduced balance.
        ReInitCharAbil(iabilindex);
        SetCharStat();
        SetCharInfoReinBtn();        
    }

    /// <summary>
    /// Confirmation callback from the use-diamond popup for ability slot 4. The network is
    /// rechecked because the popup may have stayed open. The screen is then locked with bLoading
    /// and CoverHold until SvPostAbil5Up releases it.
    /// </summary>
    public void ActionAbilUp()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"));
            return;
        }
        bLoading = true;
        CoverMgr.CoverHold();

        StartCoroutine(SvPostAbil5Up(iCurChar));
    }

    /// <summary>
    /// Reports an ability upgrade in slots 0 to 3 that has already been applied locally. It never
    /// changes game state or shows a popup, except for error code 4, which signs the user out.
    /// Other failures are only logged.
    /// </summary>
    IEnumerator SvPostAbilUp(int index, BigInteger prevrein, BigInteger userein, int prevlv, int iabiltype)
    {
        Debug.Log("SvPostAbilUp Begin");

        // The spent amount goes out negated, so the log body carries a change of -userein next to
        // the previous balance prevrein.
        userein *= -1;

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Debug.Log("Internet Not Rechable");
            yield break;
        }
        
        // RefreshUserToken sets iRefreshUserToken to -1 while it is pending. Polling every 0.1 s
        // waits until it settles, and the loop then accepts only 0 together with a non-empty
        // access token.
        DataMgr.Instance.RefreshUserToken();
        while (DataMgr.Instance.iRefreshUserToken == -1)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.1f);
        }

        // i runs from 0 to 3, giving up to four attempts. Each failure below continues to the next
        // attempt while i < 3 and stops on the fourth.
        for (int i = 0; i <= 3; ++i)
        {
            string accesstoken = DataMgr.Instance.GetAccessToken();
            if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(accesstoken))
            {
                Debug.Log(DataMgr.Instance.iRefreshUserToken);
                yield break;
            }

            UnityWebRequest request = new UnityWebRequest("https://api.example/api/v1/data/char/abilup", "POST");

            jLogReinBody jlogrein = new jLogReinBody(prevrein.ToStringFormat(), userein.ToStringFormat(), DataMgr.Instance.charDataList[index].ID, prevlv, 1L, iabiltype);
            request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(jlogrein)));
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
            request.SetRequestHeader("Access-Token", accesstoken);
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.Send();

            // A request counts as failed if it did not finish, reported a transport error or
            // returned an empty body. The request is disposed before retrying so each attempt
            // builds a fresh one.
            if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text))
            {
                Debug.Log("Error: RecvDataFromServer");
                request.Dispose();

                if (i < 3)
                {
                    continue;
                }
                else
                {
                    yield break;
                }
            }

            string strresult = request.downloadHandler.text.Trim();

            request.Dispose();

            ReqError err = null;
            try
            {
                // Parsing as ReqError first detects server error replies. A body that is not valid
                // JSON is ignored here and handled by the ErrorCodeMsg parse below.
                err = JsonUtility.FromJson<ReqError>(strresult);
            }
            catch
            {

            }

            // Error code 4 ends the session: SignOut runs, and the popup's confirm button calls
            // GameFinish. Any other non-zero code is retried like a network failure.
            if (err != null && err.errors != null && err.errors.code != 0)
            {
                switch (err.errors.code)
                {
                    case 4:
                        SignOut();
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
                        yield break;
                }
                if (i < 3)
                {
                    continue;
                }

                Debug.Log(strresult);
                yield break;
            }

            ErrorCodeMsg retmsg = null;

            try
            {
                retmsg = JsonUtility.FromJson<ErrorCodeMsg>(strresult);
            }
            catch (Exception e)
            {
                Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
                if (i < 3)
                {
                    continue;
                }
                Debug.Log(strresult);
                yield break;
            }

            // Success needs an ErrorCodeMsg with code 0. Anything else is retried and, after the
            // fourth attempt, only logged.
            if (retmsg == null || retmsg.code != 0)
            {
                if (i < 3)
                {
                    continue;
                }
                Debug.Log(strresult);
                yield break;
            }

            break;
        }

        Debug.Log("SvPostAbilUp Finished");
    }

    /// <summary>
    /// Performs the slot 4 ability upgrade. The server charges the diamonds and returns the new
    /// goods, and only then does the client raise the level. Every exit releases the cover and,
    /// except for duplicate login (code 4), clears bLoading.
    /// </summary>
    IEnumerator SvPostAbil5Up(int index)
    {
        Debug.Log("SvPostAbil5Up Begin");

        gameUIMgr.CheckNetwork();

        // Unlike SvPostAbilUp, this coroutine waits for connectivity instead of giving up. It
        // polls every 0.5 s after CheckNetwork, and can wait indefinitely while the cover stays
        // up.
        while (Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.5f);
        }

        DataMgr.Instance.RefreshUserToken();
        while (DataMgr.Instance.iRefreshUserToken == -1)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.1f);
        }

        jGoodsData jgoodsData = null;

        for (int i = 0; i <= 3; ++i)
        {
            // A failed token refresh stops at once with msg_invaliduser, without retrying.
            string accesstoken = DataMgr.Instance.GetAccessToken();
            if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(accesstoken))
            {
                Debug.Log(DataMgr.Instance.iRefreshUserToken);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"));
                CoverMgr.CoverRelease();
                bLoading = false;
                yield break;
            }

            UnityWebRequest request = new UnityWebRequest("https://api.example/api/v1/data/char/abil5lvup", "POST");

            // The body carries only the character ID; the server works out the price itself.
            jIdLvBody jidlv = new jIdLvBody(DataMgr.Instance.charDataList[index].ID);
            request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(jidlv)));
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
            request.SetRequestHeader("Access-Token", accesstoken);
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.Send();

            if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text))
            {
                Debug.Log("Error: RecvDataFromServer");
                request.Dispose();

                if (i < 3)
                {
                    continue;
                }
                else
                {
                    gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_networkrestart"));
                    CoverMgr.CoverRelease();
                    bLoading = false;
                    yield break;
                }
            }

            string strresult = request.downloadHandler.text.Trim();

            request.Dispose();

            ReqError err = null;
            try
            {
                err = JsonUtility.FromJson<ReqError>(strresult);
            }
            catch
            {

            }

            // Known error codes end the request with their own popup: 7 opens the diamond shop
            // offer, 6 and 9 report invalid data, and 10 reports error_detaildata. Unknown
            // non-zero codes are retried and finally end with msg_loaddatarestart.
            if (err != null && err.errors != null && err.errors.code != 0)
            {
                switch (err.errors.code)
                {
                    case 4:
                        // 중복접속
                        SignOut();
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
                        CoverMgr.CoverRelease();
                        yield break;
                    case 7:
                        // 보유 Dia 부족
                        gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 1, LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"), gameUIMgr.GoToShopDia);
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                    case 6:
                        // Invalid Data
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invaliddata"));
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                    case 9:
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invaliddata"));
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                    case 10:
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_detaildata"));
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                }
                if (i < 3)
                {
                    continue;
                }

                Debug.Log(strresult);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
                CoverMgr.CoverRelease();
                bLoading = false;
                yield break;
            }

            try
            {
                jgoodsData = JsonUtility.FromJson<jGoodsData>(strresult);
            }
            catch (Exception e)
            {
                Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
                if (i < 3)
                {
                    continue;
                }
                Debug.Log(strresult);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
                CoverMgr.CoverRelease();
                bLoading = false;
                yield break;
            }

            // A reply counts as valid goods data only if it parses and its GameDia fields hold a
            // value. Otherwise the request is retried up to the fourth attempt.
            if (jgoodsData == null || jgoodsData.GameDia == null || jgoodsData._GameDia.Length <= 0)
            {
                if (i < 3)
                {
                    continue;
                }
                Debug.Log(strresult);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
                CoverMgr.CoverRelease();
                bLoading = false;
                yield break;
            }

            break;
        }

        // The analytics price is calculated before the level is incremented, so it matches what
        // was charged. Example: at level 2 the logged price is CalcCharAbilPrice(4, 2), not the
        // level-3 price.
        int iabilindex = 4;
        int iabillevel = DataMgr.Instance.charDataList[index].arAbilLevel[iabilindex];
        BigInteger biabilprice = DataMgr.Instance.CalcCharAbilPrice(iabilindex, iabillevel);
        AnalyticsMgr.EventUseDia("CharAbil5", BigInteger.ToInt64(biabilprice));

        // The diamond balance is not subtracted locally. SetGoods takes the balances the server
        // returned after charging.
        gameMgr.SetGoods(jgoodsData);

        DataMgr.Instance.charDataList[index].arAbilLevel[iabilindex]++;
        connectDBMgr.UpdateCharDataAbil(DataMgr.Instance.charDataList[index].ID, iabilindex, DataMgr.Instance.charDataList[index].arAbilLevel[iabilindex], false);

        DataMgr.Instance.SetEfcCharAbil(index, iabilindex);
        arCharAbilItem[iabilindex].ShowLvUpEfc();

        ReInitCharAbil(iabilindex);
        SetCharStat();
        SetCharInfoReinBtn();

        CoverMgr.CoverRelease();
        bLoading = false;
    }

    /// <summary>
    /// Opens the ability reset popup. Only slots 0 to 3 count: slot 4 is neither checked nor
    /// refunded. The reset is refused when all four are at level 0 or when GameDia is below
    /// PRICE_ResetAbil.
    /// </summary>
    public void BtnCharInfoAbilResetPressed()
    {
        if (bLoading || iCurChar < 0)
        {
            return;
        }

        bool bvalidlevel = false;
        for (int i = 0; i < 4; ++i)
        {
            if (DataMgr.Instance.charDataList[iCurChar].arAbilLevel[i] > 0)
            {
                bvalidlevel = true;
                break;
            }
        }

        if (!bvalidlevel)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_noreset"));
            return;
        }

        if (DataMgr.playData.GameDia < DataMgr.constData.PRICE_ResetAbil)
        {
            gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 1, LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"), gameUIMgr.GoToShopDia);
            return;
        }

        // Refund preview: the accumulated price paid for each levelled slot among 0 to 3, summed
        // and halved. Example: accumulated prices of 100 and 60 give (100 + 60) * 0.5 = 80 points.
        // SvPostResetAbil computes the same figure again.
        BigInteger biaddphone = (BigInteger)0L;

        for (int i = 0; i < 4; ++i)
        {
            int iabillevel = DataMgr.Instance.charDataList[iCurChar].arAbilLevel[i];

            if (iabillevel < 1)
            {
                continue;
            }

            biaddphone += DataMgr.Instance.CalcCharAbilPriceAccum(i, iabillevel);
        }

        biaddphone = BigInteger.MultiplyFloat(biaddphone, 0.5f);

        // The confirm button of the popup calls ActionResetAbil, and the refund text is shown as
        // extra information.
        gameUIMgr.OpenPopupUseDia(DataMgr.constData.PRICE_ResetAbil, ActionResetAbil, null, string.Format(LocalizationText.GetText("payback_rein"), biaddphone.ToStringFormat()));
    }

    /// <summary>
    /// Confirmation callback for the ability reset. Network and diamond balance are checked again
    /// because either may have changed while the popup was open. The current GameReinPoint is
    /// passed on as the pre-reset balance for the log body.
    /// </summary>
    public void ActionResetAbil()
    {
        if (iCurChar < 0)
        {
            return;
        }
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"));
            return;
        }
        if (DataMgr.playData.GameDia < DataMgr.constData.PRICE_ResetAbil)
        {
            gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 1, LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"), gameUIMgr.GoToShopDia);
            return;
        }

        bLoading = true;
        CoverMgr.CoverHold();

        StartCoroutine(SvPostResetAbil(iCurChar, DataMgr.playData.GameReinPoint));
    }

    /// <summary>
    /// Resets ability slots 0 to 3 of one character on the server. On success it zeroes those
    /// levels, refunds half of their accumulated price in points and refreshes the screen. Its
    /// retry and error handling follow SvPostAbil5Up, with its own messages for codes 6 and 9.
    /// </summary>
    IEnumerator SvPostResetAbil(int index, BigInteger prevrein)
    {
        Debug.Log("SvPostResetAbil Begin");

        // The refund is computed from the levels before any wait or change. The local levels are
        // only zeroed after the server succeeds, so this sum stays consistent with what is later
        // paid back.
        BigInteger addrein = (BigInteger)0L;
        for (int i = 0; i < 4; ++i)
        {
            int iabillevel = DataMgr.Instance.charDataList[index].arAbilLevel[i];

            if (iabillevel < 1)
            {
                continue;
            }

            addrein += DataMgr.Instance.CalcCharAbilPriceAccum(i, iabillevel);
        }
        addrein = BigInteger.MultiplyFloat(addrein, 0.5f);

        gameUIMgr.CheckNetwork();

        while (Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.5f);
        }

        DataMgr.Instance.RefreshUserToken();
        while (DataMgr.Instance.iRefreshUserToken == -1)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.1f);
        }

        jGoodsData jgoodsData = null;

        for (int i = 0; i <= 3; ++i)
        {
            string accesstoken = DataMgr.Instance.GetAccessToken();
            if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(accesstoken))
            {
                Debug.Log(DataMgr.Instance.iRefreshUserToken);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"));
                CoverMgr.CoverRelease();
                bLoading = false;
                yield break;
            }

            UnityWebRequest request = new UnityWebRequest("https://api.example/api/v1/data/char/resetabil", "POST");

            // For a reset, the body carries the positive refund as the amount, with level 0 and
            // type 0.
            jLogReinBody jresetrein = new jLogReinBody(prevrein.ToStringFormat(), addrein.ToStringFormat(), DataMgr.Instance.charDataList[index].ID, 0L, 0, 0);
            request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(jresetrein)));
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
            request.SetRequestHeader("Access-Token", accesstoken);
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.Send();

            if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text))
            {
                Debug.Log("Error: RecvDataFromServer");
                request.Dispose();

                if (i < 3)
                {
                    continue;
                }
                else
                {
                    gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_networkrestart"));
                    CoverMgr.CoverRelease();
                    bLoading = false;
                    yield break;
                }
            }

            string strresult = request.downloadHandler.text.Trim();

            request.Dispose();

            ReqError err = null;
            try
            {
                err = JsonUtility.FromJson<ReqError>(strresult);
            }
            catch
            {

            }

            if (err != null && err.errors != null && err.errors.code != 0)
            {
                switch (err.errors.code)
                {
                    case 4:
                        // 중복접속
                        SignOut();
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
                        CoverMgr.CoverRelease();
                        yield break;
                    case 7:
                        // 보유 Dia 부족
                        gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 1, LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"), gameUIMgr.GoToShopDia);
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                    case 6:
                        // Invalid Request
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invalidrequest"));
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                    case 9:
                        // 보유 Char 없음
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_nochar"));
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                }
                if (i < 3)
                {
                    continue;
                }

                Debug.Log(strresult);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
                CoverMgr.CoverRelease();
                bLoading = false;
                yield break;
            }

            try
            {
                jgoodsData = JsonUtility.FromJson<jGoodsData>(strresult);
            }
            catch (Exception e)
            {
                Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
                if (i < 3)
                {
                    continue;
                }
                Debug.Log(strresult);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
                CoverMgr.CoverRelease();
                bLoading = false;
                yield break;
            }

            if (jgoodsData == null || jgoodsData.GameDia == null || jgoodsData._GameDia.Length <= 0)
            {
                if (i < 3)
                {
                    continue;
                }
                Debug.Log(strresult);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
                CoverMgr.CoverRelease();
                bLoading = false;
                yield break;
            }

            break;
        }

        AnalyticsMgr.EventUseDia("CharResetAbil", DataMgr.constData.PRICE_ResetAbil);

        gameMgr.SetGoods(jgoodsData);
        
        // Only slots that had a level are zeroed and refreshed. Each one gets SetEfcCharAbil and
        // ReInitCharAbil so its widget reflects level 0.
        for (int i = 0; i < 4; ++i)
        {
            int iabillevel = DataMgr.Instance.charDataList[index].arAbilLevel[i];

            if (iabillevel < 1)
            {
                continue;
            }

            DataMgr.Instance.charDataList[index].arAbilLevel[i] = 0;

            DataMgr.Instance.SetEfcCharAbil(index, i);
            ReInitCharAbil(i);
        }

        // The refund is added with PayBackReinPoint after the levels are cleared. The stored
        // character data is then reset through connectDBMgr.
        gameMgr.PayBackReinPoint(addrein);
        connectDBMgr.ResetCharDataAbil(DataMgr.Instance.charDataList[index].ID, false);
        
        SetCharStat();        
        // SetCharAbil redraws all five widgets once more. Its buyable states therefore use the
        // balance after the refund.
        SetCharAbil();
        SetCharInfoReinBtn();

        CoverMgr.CoverRelease();
        bLoading = false;
    }


    /// <summary>
    /// Fills the five gear widgets of the current character. A negative arEquipLevel entry means
    /// the slot is empty. Otherwise the value is looked up in arIGearIDToIndex to find the
    /// gearDataList entry to show.
    /// </summary>
    void SetCharEquip()
    {
        int iptype = DataMgr.Instance.charDataList[iCurChar].PType;
        for (int i = 0; i < 5; ++i)
        {
            if (DataMgr.Instance.charDataList[iCurChar].arEquipLevel[i] < 0)
            {
                arCharEquipItem[i].SetInfo(iptype);
            }
            else
            {
                // A lookup result below 0 means no matching gear entry. The slot is then drawn as
                // empty with the character's PType, just like an unequipped slot.
                int igearindex = DataMgr.Instance.arIGearIDToIndex[DataMgr.Instance.charDataList[iCurChar].arEquipLevel[i]];
                if (igearindex < 0)
                {
                    arCharEquipItem[i].SetInfo(iptype);
                }
                else
                {
                    arCharEquipItem[i].SetInfo(
                        DataMgr.Instance.gearDataList[igearindex].Name,
                        DataMgr.Instance.gearDataList[igearindex].Path,
                        DataMgr.Instance.gearDataList[igearindex].BaseStar,
                        DataMgr.Instance.charDataList[iCurChar].CType,
                        DataMgr.Instance.gearDataList[igearindex].GType,
                        DataMgr.Instance.gearDataList[igearindex].EfcValue1,
                        DataMgr.Instance.gearDataList[igearindex].EfcType2,
                        DataMgr.Instance.gearDataList[igearindex].EfcValue2
                    );
                }
            }
        }
    }

    /// <summary>
    /// Clears all five gear widgets for the character's PType, regardless of what is equipped.
    /// </summary>
    void SetCharEquipLv1()
    {
        int iptype = DataMgr.Instance.charDataList[iCurChar].PType;
        for (int i = 0; i < 5; ++i)
        {
            arCharEquipItem[i].UnsetInfo(iptype);
        }
    }

    /// <summary>
    /// Single-slot version of SetCharEquip. It redraws only slot iequipindex, using the same rules
    /// for empty slots and failed lookups.
    /// </summary>
    void ReInitCharEquip(int iequipindex)
    {
        int iptype = DataMgr.Instance.charDataList[iCurChar].PType;
        if (DataMgr.Instance.charDataList[iCurChar].arEquipLevel[iequipindex] < 0)
        {
            // 장비 해제
            arCharEquipItem[iequipindex].SetInfo(iptype);
        }
        else
        {
            int igearindex = DataMgr.Instance.arIGearIDToIndex[DataMgr.Instance.charDataList[iCurChar].arEquipLevel[iequipindex]];
            if (igearindex < 0)
            {
                arCharEquipItem[iequipindex].SetInfo(iptype);
                return;
            }

            arCharEquipItem[iequipindex].SetInfo(
                DataMgr.Instance.gearDataList[igearindex].Name,
                DataMgr.Instance.gearDataList[igearindex].Path,
                DataMgr.Instance.gearDataList[igearindex].BaseStar,
                DataMgr.Instance.charDataList[iCurChar].CType,
                DataMgr.Instance.gearDataList[igearindex].GType,
                DataMgr.Instance.gearDataList[igearindex].EfcValue1,
                DataMgr.Instance.gearDataList[igearindex].EfcType2,
                DataMgr.Instance.gearDataList[igearindex].EfcValue2
            );
        }
    }

    /// <summary>
    /// Opens gear selection for one slot. The slot is kept in iCurGear so that SetGear knows where
    /// to equip the chosen gear. The current arEquipLevel entry is passed to the selector along
    /// with the character's PType.
    /// </summary>
    public void BtnGearSetPressed(int iequipindex)
    {
        if (iCurChar < 0 || iequipindex < 0)
        {
            return;
        }
        iCurGear = iequipindex;
        storageMgr.OpenGearSelect(DataMgr.Instance.charDataList[iCurChar].PType, iequipindex, DataMgr.Instance.charDataList[iCurChar].arEquipLevel[iequipindex]);

        // The character's Spine view is hidden while the selector is open, and CloseGearSelect
        // shows it again.
        trfCharInfoSpine.gameObject.SetActive(false);
    }

    /// <summary>
    /// Unequips a slot after checking that it holds gear resolving to a gearDataList entry.
    /// Removing the gear is left to SvPostUnsetGear, which runs with the screen covered.
    /// </summary>
    public void BtnGearUnsetPressed(int iequipindex)
    {
        if (iCurChar < 0 || iequipindex < 0 || DataMgr.Instance.charDataList[iCurChar].arEquipLevel[iequipindex] < 0)
        {
            // Invalid Index or Already Unset
            return;
        }

        int igearunsetindex = DataMgr.Instance.arIGearIDToIndex[DataMgr.Instance.charDataList[iCurChar].arEquipLevel[iequipindex]];
        if (igearunsetindex < 0)
        {
            // Invalid Index
            return;
        }

        bLoading = true;
        CoverMgr.CoverHold();

        StartCoroutine(SvPostUnsetGear(iCurChar, iequipindex, igearunsetindex));
    }

    public void BtnGearSetAllPressed()
    {

    }

    public void BtnGearUnsetAllPressed()
    {
        if (bLoading)
        {
            return;
        }

    }

    /// <summary>
    /// Counterpart to BtnGearSetPressed: shows the character's Spine view again when the selector
    /// closes.
    /// </summary>
    public void CloseGearSelect()
    {
        trfCharInfoSpine.gameObject.SetActive(true);
    }

    /// <summary>
    /// Equips gearDataList[index] in the slot chosen earlier through BtnGearSetPressed. It needs a
    /// valid character, a chosen slot and a non-negative index.
    /// </summary>
    public void SetGear(int index)
    {
        if (iCurChar < 0 || iCurGear < 0 || index < 0)
        {
            // Invalid Index
            return;
        }

        // Gear must have an unequipped copy left: IHave - EquipCount must be above 0. Example: 3
        // owned with 3 equipped gives 0, so msg_nogears is shown.
        if (DataMgr.Instance.gearDataList[index].IHave - DataMgr.Instance.gearDataList[index].EquipCount <= 0)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_nogears"));
            return;
        }

        if (bLoading)
        {
            return;
        }

        bLoading = true;
        CoverMgr.CoverHold();

        StartCoroutine(SvPostSetGear(iCurChar, iCurGear, index));
        // iCurGear is cleared after the coroutine has captured it as an argument. A further
        // SetGear call without a new BtnGearSetPressed then fails the iCurGear < 0 check.
        iCurGear = -1;
    }
}
