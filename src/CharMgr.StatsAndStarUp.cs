/*
 * Fills the character info panel for the character selected by iCurChar and runs the reinforcement
 * reset, star-up and set-to-battle actions from it. The stat, skill and button setters read
 * DataMgr.Instance.charDataList. SetCharStatEnable picks the normal or grayed look of the panel. A
 * reset goes from BtnCharInfoReinResetPressed to a diamond confirmation, then ActionResetRein,
 * then the SvPostResetRein coroutine. That coroutine posts to the server with retries, applies the
 * returned goods, zeroes ReinStep, recomputes stats and refreshes the lists, the panel and the
 * battle copy. bLoading and CoverMgr.CoverHold/CoverRelease bracket the server work so button
 * handlers ignore input meanwhile.
 */
using UnityEngine;
using System;
using System.Collections;
using Facebook.Unity;
using System.Text;
using ScottGarland;
using System.Security.Cryptography;
using SimpleSQL;
using System.IO;
using System.Net.Sockets;

public partial class CharMgr : MonoBehaviour
{
    /// <summary>
    /// Shows every stat with each bonus manager's total percent applied. Atk, def and hp also show
    /// a (+n) part. It is the final value minus the same CalcChar* formula taken at level 1 with
    /// the character's own ReinStep and stars, scaled by the same percent, so n is the gain from
    /// levels above 1. For example, a final atk of 1500 over a level-1 figure of 1000 reads "1500
    /// (+500)".
    /// </summary>
    private void SetCharStat()
    {
        // iCurChar is used directly as a list index, so a negative value means no selection and
        // leaves the labels as they are.
        if (iCurChar < 0)
            return;

        long temppromstep = DataMgr.Instance.charDataList[iCurChar].ReinStep;
        int tempbasestar = DataMgr.Instance.charDataList[iCurChar].BaseStar;
        int tempcurstar = DataMgr.Instance.charDataList[iCurChar].CurStar;

        // Current values are BigInteger, so the float percent is applied with MultiplyFloat rather
        // than plain multiplication.
        BigInteger biatk = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[iCurChar].CurAtk, Singleton<AAtkMgr>.Instance.GetTotalPercent(iCurChar));
        BigInteger bidef = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[iCurChar].CurDef, Singleton<ADefMgr>.Instance.GetTotalPercent(iCurChar));
        BigInteger bihp = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[iCurChar].CurHp, Singleton<AHpMgr>.Instance.GetTotalPercent(iCurChar));

        // Level argument 1 with the real ReinStep and stars gives the baseline that the (+n)
        // difference is measured against.
        BigInteger biconstats = BigInteger.MultiplyFloat(DataMgr.Instance.CalcCharAtk(DataMgr.Instance.charDataList[iCurChar].BaseAtk, 1, temppromstep, tempbasestar, tempcurstar), Singleton<AAtkMgr>.Instance.GetTotalPercent(iCurChar));
        BigInteger biconstatd = BigInteger.MultiplyFloat(DataMgr.Instance.CalcCharDef(DataMgr.Instance.charDataList[iCurChar].BaseDef, 1, temppromstep, tempbasestar, tempcurstar), Singleton<ADefMgr>.Instance.GetTotalPercent(iCurChar));
        BigInteger biconstath = BigInteger.MultiplyFloat(DataMgr.Instance.CalcCharHp(DataMgr.Instance.charDataList[iCurChar].BaseHp, 1, temppromstep, tempbasestar, tempcurstar), Singleton<AHpMgr>.Instance.GetTotalPercent(iCurChar));

        lblCharInfoAtk.text = string.Format("{0} (+{1})", biatk.ToStringFormat(), (biatk - biconstats).ToStringFormat());
        lblCharInfoDef.text = string.Format("{0} (+{1})", bidef.ToStringFormat(), (bidef - biconstatd).ToStringFormat());
        lblCharInfoHp.text = string.Format("{0} (+{1})", bihp.ToStringFormat(), (bihp - biconstath).ToStringFormat());
        // Float stats are multiplied by the percent here. Crit rate, crit power, avoid and damage
        // decrease instead pass the base value into their manager's GetTotalPercent, which returns
        // the final figure.
        lblCharInfoSpd.text = string.Format("{0:#,0.00}", DataMgr.Instance.charDataList[iCurChar].AtkTime * Singleton<ATimeMgr>.Instance.GetTotalPercent(iCurChar));
        lblCharInfoMov.text = string.Format("{0:#,0.00}", DataMgr.Instance.charDataList[iCurChar].MoveSpd * Singleton<AMovMgr>.Instance.GetTotalPercent(iCurChar));
        lblCharInfoCrt.text = string.Format("{0:#,0} %", Singleton<CRateMgr>.Instance.GetTotalPercent(iCurChar, DataMgr.Instance.charDataList[iCurChar].CrtRate));
        // P0 multiplies by 100 and drops decimals, so a value of 0.25 shows as 25 percent. The
        // "{0:#,0} %" formats print the number as it is.
        lblCharInfoCrtPow.text = string.Format("{0:P0}", Singleton<CPowMgr>.Instance.GetTotalPercent(iCurChar, DataMgr.Instance.charDataList[iCurChar].CrtPow));
        lblCharInfoArg.text = string.Format("{0:#,0.0}", DataMgr.Instance.charDataList[iCurChar].AtkRange * Singleton<ARangeMgr>.Instance.GetTotalPercent(iCurChar));
        lblCharInfoAvd.text = string.Format("{0:#,0} %", Singleton<ARateMgr>.Instance.GetTotalPercent(iCurChar, DataMgr.Instance.charDataList[iCurChar].AvoidRate));
        lblCharInfoDamDec.text = string.Format("{0:P0}", Singleton<DDecMgr>.Instance.GetTotalPercent(iCurChar, DataMgr.Instance.charDataList[iCurChar].DamDec));
    }

    /// <summary>
    /// Shows the raw table values with no bonus percent and no (+n) part, so it reflects none of
    /// the managers' bonuses.
    /// </summary>
    private void SetCharStatLv1()
    {
        if (iCurChar < 0)
            return;

        lblCharInfoAtk.text = DataMgr.Instance.charDataList[iCurChar].BaseAtk.ToStringFormat();
        lblCharInfoDef.text = DataMgr.Instance.charDataList[iCurChar].BaseDef.ToStringFormat();
        lblCharInfoHp.text = DataMgr.Instance.charDataList[iCurChar].BaseHp.ToStringFormat();
        lblCharInfoSpd.text = string.Format("{0:#,0.00}", DataMgr.Instance.charDataList[iCurChar].AtkTime);
        lblCharInfoMov.text = string.Format("{0:#,0.00}", DataMgr.Instance.charDataList[iCurChar].MoveSpd);
        lblCharInfoCrt.text = string.Format("{0:#,0} %", DataMgr.Instance.charDataList[iCurChar].CrtRate);
        lblCharInfoCrtPow.text = string.Format("{0:P0}", DataMgr.Instance.charDataList[iCurChar].CrtPow);
        lblCharInfoArg.text = string.Format("{0:#,0.0}", DataMgr.Instance.charDataList[iCurChar].AtkRange);
        lblCharInfoAvd.text = string.Format("{0:#,0} %", DataMgr.Instance.charDataList[iCurChar].AvoidRate);
        lblCharInfoDamDec.text = string.Format("{0:P0}", DataMgr.Instance.charDataList[iCurChar].DamDec);
    }

    /// <summary>
    /// Slot 0 always gets the passive skill and slot 1 the active skill. Each skill id indexes
    /// skillDataList, and the character's stored level is passed both to SetInfo and to
    /// GetSkillText so the description matches that level.
    /// </summary>
    private void SetCharSkill()
    {
        if (iCurChar < 0)
            return;

        int idpassive = DataMgr.Instance.charDataList[iCurChar].PassiveSkill;
        int idactive = DataMgr.Instance.charDataList[iCurChar].ActiveSkill;
        int passstep = DataMgr.Instance.charDataList[iCurChar].PasvLevel;
        int activestep = DataMgr.Instance.charDataList[iCurChar].ActvLevel;

        arCharSkillItem[0].SetInfo(DataMgr.Instance.skillDataList[idpassive].Path, DataMgr.Instance.skillDataList[idpassive].Name, 0, passstep, Singleton<StringMgr>.Instance.GetSkillText(idpassive, passstep));
        arCharSkillItem[1].SetInfo(DataMgr.Instance.skillDataList[idactive].Path, DataMgr.Instance.skillDataList[idactive].Name, 1, activestep, Singleton<StringMgr>.Instance.GetSkillText(idactive, activestep));
    }

    /// <summary>
    /// Uses fixed starting levels instead of the stored ones: passive at 0 and active at 1.
    /// </summary>
    private void SetCharSkillLv1()
    {
        if (iCurChar < 0)
            return;

        int idpassive = DataMgr.Instance.charDataList[iCurChar].PassiveSkill;
        int idactive = DataMgr.Instance.charDataList[iCurChar].ActiveSkill;
        arCharSkillItem[0].SetInfo(DataMgr.Instance.skillDataList[idpassive].Path, DataMgr.Instance.skillDataList[idpassive].Name, 0, 0, Singleton<StringMgr>.Instance.GetSkillText(idpassive, 0));
        arCharSkillItem[1].SetInfo(DataMgr.Instance.skillDataList[idactive].Path, DataMgr.Instance.skillDataList[idactive].Name, 1, 1, Singleton<StringMgr>.Instance.GetSkillText(idactive, 1));
    }

    /// <summary>
    /// CharState 1 shows the none button and 0 shows the battle button. Any other state, such as 2,
    /// which BtnSetBattlePressed handles separately, hides both.
    /// </summary>
    protected void SetBtnCharInfo()
    {
        if (iCurChar < 0)
            return;

        int state = DataMgr.Instance.charDataList[iCurChar].CharState;


        goBtnInfoSetNone.SetActive(state == 1);
        goBtnInfoSetBattle.SetActive(state == 0);
    }

    /// <summary>
    /// benable chooses the normal or the disabled palette and icon set. ctype indexes the per-type
    /// atk/def icon arrays. bbattlenow picks which toggle button is visible. bshowonly keeps the
    /// normal look but hides the upgrade table and the reset button and disables both toggle
    /// buttons. The disabled branch ignores bbattlenow and bshowonly.
    /// </summary>
    private void SetCharStatEnable(bool benable, int ctype, bool bbattlenow, bool bshowonly)
    {
        if (benable)
        {
            lblCharInfoReinTitle.color = clrInfoTitleYellow;
            lblCharInfoRein.color = clrInfoTitleYellow;
            lblCharInfoTitleB.color = clrInfoTitle;
            lblCharInfoTitleC.color = clrInfoTitle;
            lblCharInfoType.color = clrInfoTitle;

            lblNoneBtn.color = clrInfoTitleRed;
            lblBattleBtn.color = clrInfoTitleRed;
            lblIllustBtn.color = clrInfoTitle;
            lblStoryBtn.color = clrInfoTitle;

            sprCharInfoReinLine.color = clrInfoTitleYellow;
            sprNoneBtn.color = clrInfoTitleRed;
            sprBattleBtn.color = clrInfoTitleRed;
            sprStoryBtn.color = clrInfoTitle;
            sprIllustBtn.color = clrInfoTitle;

            lblCharInfoCV.color = Color.white;
            lblSkillTitle.color = Color.white;
            lblSkillTitle.applyGradient = true;

            lblInfoAtk.color = clrInfoName;
            lblInfoDef.color = clrInfoName;
            lblInfoHp.color = clrInfoName;
            lblInfoSpd.color = clrInfoName;
            lblInfoMov.color = clrInfoName;
            lblInfoCrt.color = clrInfoName;
            lblInfoCrtPow.color = clrInfoName;
            lblInfoArg.color = clrInfoName;
            lblInfoAvd.color = clrInfoName;
            lblInfoDamDec.color = clrInfoName;

            // In show-only mode the upgrade and reset controls are hidden so the panel can be
            // viewed without acting on the character.
            tblCharInfoUpBtn.gameObject.SetActive(bshowonly ? false : true);
            goBtnCharInfoAbilReset.SetActive(bshowonly ? false : true);
            lblCharInfoNoHave.gameObject.SetActive(false);

            lblCharInfoAtk.color = clrInfoValue;
            lblCharInfoDef.color = clrInfoValue;
            lblCharInfoHp.color = clrInfoValue;
            lblCharInfoSpd.color = clrInfoValue;
            lblCharInfoMov.color = clrInfoValue;
            lblCharInfoCrt.color = clrInfoValue;
            lblCharInfoCrtPow.color = clrInfoValue;
            lblCharInfoArg.color = clrInfoValue;
            lblCharInfoAvd.color = clrInfoValue;
            lblCharInfoDamDec.color = clrInfoValue;

            // Only the atk and def icons change with ctype, so only they are re-fitted with
            // MakePixelPerfect after the sprite swap.
            sprCharInfoAtk.spriteName = Global.arStr_IconCTypeAtk[ctype];
            sprCharInfoAtk.MakePixelPerfect();
            sprCharInfoDef.spriteName = Global.arStr_IconCTypeDef[ctype];
            sprCharInfoDef.MakePixelPerfect();
            sprCharInfoHp.spriteName = "icon_hp";
            sprCharInfoSpd.spriteName = "icon_atk_spd";
            sprCharInfoMov.spriteName = "icon_mov_spd";
            sprCharInfoCrt.spriteName = "icon_crt_rat";
            sprCharInfoCrtPow.spriteName = "icon_crt_dmg";
            sprCharInfoArg.spriteName = "icon_atk_rng";
            sprCharInfoAvd.spriteName = "icon_esc";
            sprCharInfoDamDec.spriteName = "icon_dmg_rat";

            goBtnInfoSetNone.SetActive(bbattlenow);
            goBtnInfoSetBattle.SetActive(!bbattlenow);
            btnInfoSetNone.IsEnabled = bshowonly ? false : true;
            btnInfoSetBattle.IsEnabled = bshowonly ? false : true;
            // The illustration gradient is off in the normal state and on in the disabled state,
            // the reverse of the skill title gradient.
            sp2dIllust.applyGradient = false;

            arCharSkillItem[0].SetSkillEnable(true);
            arCharSkillItem[1].SetSkillEnable(true);
        }
        else
        {
            lblCharInfoReinTitle.color = clrInfoTitleDisable;
            lblCharInfoRein.color = clrInfoTitleDisable;
            lblCharInfoTitleB.color = clrInfoTitleDisable;
            lblCharInfoTitleC.color = clrInfoTitleDisable;
            lblCharInfoType.color = clrInfoTitleDisable;
            sprCharInfoReinLine.color = clrInfoTitleDisable;

            lblNoneBtn.color = clrInfoTitleDisable;
            lblBattleBtn.color = clrInfoTitleDisable;
            lblIllustBtn.color = clrInfoTitleDisable;
            lblStoryBtn.color = clrInfoTitleDisable;

            sprNoneBtn.color = clrInfoTitleDisable;
            sprBattleBtn.color = clrInfoTitleDisable;
            sprStoryBtn.color = clrInfoTitleDisable;
            sprIllustBtn.color = clrInfoTitleDisable;

            lblCharInfoCV.color = clrInfoTitleDisable;
            lblSkillTitle.color = clrInfoTitleDisable;
            lblSkillTitle.applyGradient = false;

            lblInfoAtk.color = clrInfoNameDisable;
            lblInfoDef.color = clrInfoNameDisable;
            lblInfoHp.color = clrInfoNameDisable;
            lblInfoSpd.color = clrInfoNameDisable;
            lblInfoMov.color = clrInfoNameDisable;
            lblInfoCrt.color = clrInfoNameDisable;
            lblInfoCrtPow.color = clrInfoNameDisable;
            lblInfoArg.color = clrInfoNameDisable;
            lblInfoAvd.color = clrInfoNameDisable;
            lblInfoDamDec.color = clrInfoNameDisable;

            tblCharInfoUpBtn.gameObject.SetActive(false);
            goBtnCharInfoAbilReset.SetActive(false);
            lblCharInfoNoHave.gameObject.SetActive(true);

            lblCharInfoAtk.color = clrInfoValueDisable;
            lblCharInfoDef.color = clrInfoValueDisable;
            lblCharInfoHp.color = clrInfoValueDisable;
            lblCharInfoSpd.color = clrInfoValueDisable;
            lblCharInfoMov.color = clrInfoValueDisable;
            lblCharInfoCrt.color = clrInfoValueDisable;
            lblCharInfoCrtPow.color = clrInfoValueDisable;
            lblCharInfoArg.color = clrInfoValueDisable;
            lblCharInfoAvd.color = clrInfoValueDisable;
            lblCharInfoDamDec.color = clrInfoValueDisable;

            // The gray arrays are indexed by the same ctype as the colored ones, so they need an
            // entry for every type the colored arrays have. The fixed icons switch to their names
            // with a trailing g.
            sprCharInfoAtk.spriteName = Global.arStr_IconCTypeAtkGray[ctype];
            sprCharInfoAtk.MakePixelPerfect();
            sprCharInfoDef.spriteName = Global.arStr_IconCTypeDefGray[ctype];
            sprCharInfoDef.MakePixelPerfect();
            sprCharInfoHp.spriteName = "icon_hpg";
            sprCharInfoSpd.spriteName = "icon_atk_spdg";
            sprCharInfoMov.spriteName = "icon_mov_spdg";
            sprCharInfoCrt.spriteName = "icon_crt_ratg";
            sprCharInfoCrtPow.spriteName = "icon_crt_dmgg";
            sprCharInfoArg.spriteName = "icon_atk_rngg";
            sprCharInfoAvd.spriteName = "icon_escg";
            sprCharInfoDamDec.spriteName = "icon_dmg_ratg";

            // A disabled panel always shows the battle button, not the none button, and both
            // buttons stay non-interactive.
            goBtnInfoSetNone.SetActive(false);
            goBtnInfoSetBattle.SetActive(true);
            btnInfoSetNone.IsEnabled = false;
            btnInfoSetBattle.IsEnabled = false;
            sp2dIllust.applyGradient = true;

            arCharSkillItem[0].SetSkillEnable(false);
            arCharSkillItem[1].SetSkillEnable(false);
        }
    }

    /// <summary>
    /// Cancelling first makes repeated calls restart the 2-second timer, so an earlier call cannot
    /// hide the markers early. The hide is scheduled by method name, so renaming HideCharInfoUp
    /// would silently stop it.
    /// </summary>
    public void ShowCharInfoUp()
    {
        CancelInvoke("HideCharInfoUp");
        
        for (int i = 0; i < arCharInfoUp.Length; i++)
            arCharInfoUp[i].SetActive(true);
        
        Invoke("HideCharInfoUp", 2.0f);
    }
    
    public void HideCharInfoUp()
    {
        for (int i = 0; i < arCharInfoUp.Length; i++)
            arCharInfoUp[i].SetActive(false);

        // Cancels any pending scheduled hide, so a manual call also drops the later redundant one.
        CancelInvoke("HideCharInfoUp");
    }

    /// <summary>
    /// Uses the first inactive label in the pool. If every label is active, the value is not shown
    /// at all.
    /// </summary>
    public void ShowCharInfoReinUp(int iadd)
    {
        for (int i = 0; i < arLblEfcReinUp.Length; i++)
        {
            if (arLblEfcReinUp[i].gameObject.activeSelf)
                continue;

            arLblEfcReinUp[i].gameObject.SetActive(true);
            arLblEfcReinUp[i].SetAddValue(iadd);
            arLblEfcReinUp[i].PlayEfcNow();
            break;
        }
    }

    /// <summary>
    /// Rejects the reset when ReinStep is below 1 or diamonds are short. Otherwise it shows the
    /// cost and the payback amount and passes ActionResetRein as the confirm callback. Diamonds are
    /// checked again there before sending.
    /// </summary>
    public void BtnCharInfoReinResetPressed()
    {
        if (bLoading || iCurChar < 0)
            return;

        if (DataMgr.Instance.charDataList[iCurChar].ReinStep < 1)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_noreset"));
            return;
        }

        if (DataMgr.playData.GameDia < DataMgr.constData.PRICE_ResetRein)
        {
            gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 1, LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"), gameUIMgr.GoToShopDia, null);
            return;
        }

        // SvPostResetRein repeats this same call on the same ReinStep to get the amount actually
        // paid back, so the figure shown matches as long as the step does not change first.
        BigInteger powerincrease = DataMgr.Instance.CalcCharReinPriceAccum(DataMgr.Instance.charDataList[iCurChar].ReinStep, 0.5);
        gameUIMgr.OpenPopupUseDia(DataMgr.constData.PRICE_ResetRein, ActionResetRein, null, string.Format(LocalizationText.GetText("payback_rein"), powerincrease.ToStringFormat()));
    }

    /// <summary>
    /// Captures iCurChar and the current GameReinPoint when it starts. The coroutine works on these
    /// copies, so changing the selection afterward does not redirect the reset.
    /// </summary>
    public void ActionResetRein()
    {
        if (iCurChar < 0)
            return;

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"));
            return;
        }
        if (DataMgr.playData.GameDia < DataMgr.constData.PRICE_ResetRein)
        {
            gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 1, LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"), gameUIMgr.GoToShopDia);
            return;
        }

        // The cover stays held until the coroutine releases it on its exit paths.
        bLoading = true;
        CoverMgr.CoverHold();
        StartCoroutine(SvPostResetRein(iCurChar, DataMgr.playData.GameReinPoint));
    }

    /// <summary>
    /// Order of work: compute the payback, wait for network, refresh the token, post with up to
    /// four attempts, then apply the result locally. The local character data is changed only after
    /// the server response passes every check.
    /// </summary>
    private IEnumerator SvPostResetRein(int index, BigInteger prevrein)
    {
        #region 리인포 초기화 결과
        // Must run before ReinStep is zeroed below, because the payback depends on the old step.
        BigInteger addrein = DataMgr.Instance.CalcCharReinPriceAccum(DataMgr.Instance.charDataList[index].ReinStep, 0.5);
        #endregion

        // Waits with no timeout, polling every 0.5 s until the device reports a connection.
        gameUIMgr.CheckNetwork();
        while (Application.internetReachability == NetworkReachability.NotReachable)
            yield return YieldInstructionCache.WaitForSeconds(0.5f);

        // iRefreshUserToken is -1 while the refresh is pending. Any value other than 0 is then
        // treated as an invalid user.
        DataMgr.Instance.RefreshUserToken();
        while (DataMgr.Instance.iRefreshUserToken == -1)
            yield return YieldInstructionCache.WaitForSeconds(0.1f);

        SelroLin.jGoodsData tempdata = null;

        // iRetryCount runs from 0 to 3, giving four attempts. Failures that continue on counts 0
        // to 2 retry, and a failure on count 3 shows a restart message.
        for (int iRetryCount = 0; iRetryCount <= 3; iRetryCount++)
        {
            string stracctoken = DataMgr.Instance.GetAccessToken();
            // A bad token aborts right away without retrying, since resending would use the same
            // token.
            if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(stracctoken))
            {
                Debug.Log(DataMgr.Instance.iRefreshUserToken);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"));
                CoverMgr.CoverRelease();
                bLoading = false;
                yield break;
            }

            #region 리인포 초기화 정보
            // The body carries the points before the payback, the payback, the character ID and
            // its current ReinStep, so the server sees the state from before the reset.
            var reqdata = new SelroLin.jLogReinBody(prevrein.ToStringFormat(), addrein.ToStringFormat(), DataMgr.Instance.charDataList[index].ID, DataMgr.Instance.charDataList[index].ReinStep, 0, 0);
            #endregion
            UnityEngine.Networking.UnityWebRequest request = new UnityEngine.Networking.UnityWebRequest("https://game.example/api/v1/data/char/resetrein", "POST");
            request.uploadHandler = new UnityEngine.Networking.UploadHandlerRaw(Encoding.UTF8.GetBytes(JsonUtility.ToJson(reqdata)));
            request.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
            request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
            request.SetRequestHeader("Access-Token", stracctoken);
            request.SetRequestHeader("Content-Type", "application/json");
            yield return request.Send();

            // An unfinished request, a transport error or an empty body counts as a failed
            // attempt. The request is disposed before the loop continues so it is not leaked.
            if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text))
            {
                Debug.Log("Error: RecvDataFromServer");
                request.Dispose();
                if (iRetryCount < 3)
                    continue;

                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_networkrestart"));
                CoverMgr.CoverRelease();
                bLoading = false;
                yield break;
            }

            // The body is copied out before Dispose, because the download handler's text is not
            // read again afterward.
            string str_buffer = request.downloadHandler.text.Trim();
            request.Dispose();

            // The body is first read as an error envelope. Parse exceptions are swallowed so a
            // normal goods response falls through to the parse below.
            SelroLin.ReqError error = null;
            try
            {
                error = JsonUtility.FromJson<SelroLin.ReqError>(str_buffer);
            }
            catch { }

            if (error != null && error.errors != null)
            {
                // A code of 0 or a missing errors section counts as success. Codes 4, 6, 7 and 9
                // end the attempt at once with their own message, and any other code is retried.
                int errcode = error.errors.code;
                if (errcode != 0)
                {
                    if (errcode == 4)
                    {
                        // Code 4 signs out and shows a popup whose OK button calls GameFinish.
                        SignOut();

                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
                        CoverMgr.CoverRelease();
                        yield break;
                    }
                    else if (errcode == 7) //dia 부족
                    {
                        gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), 1, LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"), gameUIMgr.GoToShopDia);
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                    }
                    else if (errcode == 6) //유효하지 않은 reuqest
                    {
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invalidrequest"));
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                    }
                    else if (errcode == 9)
                    {
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_nochar"));
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                    }
                    else
                    {
                        if (iRetryCount < 3)
                            continue;

                        Debug.Log(str_buffer);
                        gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
                        CoverMgr.CoverRelease();
                        bLoading = false;
                        yield break;
                    }                    
                }
            }

            try
            {
                // A goods parse that throws counts as a failed attempt like the network failures
                // above.
                tempdata = JsonUtility.FromJson<SelroLin.jGoodsData>(str_buffer);
            }
            catch (Exception e)
            {
                Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
                if (iRetryCount < 3)
                    continue;

                Debug.Log(str_buffer);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
                CoverMgr.CoverRelease();
                bLoading = false;
                yield break;
            }

            // A response without diamond data is treated as incomplete and retried.
            if (tempdata == null || tempdata.GameDia == null || tempdata._GameDia.Length <= 0)
            {
                if (iRetryCount < 3)
                    continue;

                Debug.Log(str_buffer);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
                CoverMgr.CoverRelease();
                bLoading = false;
                yield break;
            }
            
            // Reached only when tempdata passed every check, so the code after the loop can use it
            // directly.
            break;
        }

        AnalyticsMgr.EventUseDia("CharResetRein", DataMgr.constData.PRICE_ResetRein);
        // The goods from the server are applied first, so the diamond balance comes from the
        // server.
        gameMgr.SetGoods(tempdata);

        // ReinStep is set to 0 before the stats are recomputed, so CalcChar* uses step 0 with the
        // current level and stars.
        DataMgr.Instance.charDataList[index].ReinStep = 0;
        DataMgr.Instance.charDataList[index].CurAtk = DataMgr.Instance.CalcCharAtk(DataMgr.Instance.charDataList[index].BaseAtk, DataMgr.Instance.charDataList[index].Level, DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].BaseStar, DataMgr.Instance.charDataList[index].CurStar);
        DataMgr.Instance.charDataList[index].CurDef = DataMgr.Instance.CalcCharDef(DataMgr.Instance.charDataList[index].BaseDef, DataMgr.Instance.charDataList[index].Level, DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].BaseStar, DataMgr.Instance.charDataList[index].CurStar);
        DataMgr.Instance.charDataList[index].CurHp = DataMgr.Instance.CalcCharHp(DataMgr.Instance.charDataList[index].BaseHp, DataMgr.Instance.charDataList[index].Level, DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].BaseStar, DataMgr.Instance.charDataList[index].CurStar);

        connectDBMgr.UpdateCharDataReinStep(DataMgr.Instance.charDataList[index].ID, DataMgr.Instance.charDataList[index].ReinStep, false);

        kanoMgr.RemoveKanoChar(index);

        // Pays back addrein, the amount computed from the step before the reset.
        gameMgr.PayBackReinPoint(addrein);

        // The name is a sort key of fixed-width fields: 6 - CurStar, 6 - BaseStar, 999999 -
        // ReinStep and ID. As strings, higher stars come first, then higher steps, then lower IDs.
        // For example CurStar 5, BaseStar 3, step 0 and ID 12 give "001003_999999_012". The key
        // must be rebuilt because the step changed.
        charNoneItemList[index].gameObject.name = string.Format("{0:000}{1:000}_{2:000000}_{3:000}",
            6 - DataMgr.Instance.charDataList[index].CurStar,
            6 - DataMgr.Instance.charDataList[index].BaseStar,
            999999L - DataMgr.Instance.charDataList[index].ReinStep,
            DataMgr.Instance.charDataList[index].ID);
        // Both list entries share the name, so they sort the same way in their tables.
        charItemList[index].gameObject.name = charNoneItemList[index].gameObject.name;

        tblCharNone.repositionNow = true;
        tblCharBattle.repositionNow = true;
        CheckBattleOrder(index);

		// Same bonus formula as SetCharStat, used for the battle list item's labels.
		var biatk = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurAtk, Singleton<AAtkMgr>.Instance.GetTotalPercent(index));
		var bidef = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurDef, Singleton<ADefMgr>.Instance.GetTotalPercent(index));
		var bihp = BigInteger.MultiplyFloat(DataMgr.Instance.charDataList[index].CurHp, Singleton<AHpMgr>.Instance.GetTotalPercent(index));

        charNoneItemList[index].SetStat(DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].Level);
        charItemList[index].SetStat(DataMgr.Instance.charDataList[index].ReinStep, DataMgr.Instance.charDataList[index].Level, biatk.ToStringFormat(), bidef.ToStringFormat(), bihp.ToStringFormat());
        SetCharInfo(false, false, true);
        SetCharStat();
        SetAllLvUp();
        ReInitChar();
        // Only a character in state 1 has a battle copy to update, found through IndexAtState.
        if(DataMgr.Instance.charDataList[index].CharState == 1)
            battleMgr.UpdateCharStat(DataMgr.Instance.charDataList[index].IndexAtState);

        CoverMgr.CoverRelease();
        bLoading = false;
    }

    /// <summary>
    /// bLoading is set and cleared around a synchronous call, so it only blocks re-entry during
    /// that call.
    /// </summary>
    public void BtnCharInfoStarUpPressed()
    {
        if (bLoading || iCurChar < 0)
            return;

        bLoading = true;
        ShowCharStarUp(iCurChar);
        bLoading = false;
    }

    /// <summary>
    /// Fills the star-up popup with the before and after stars and background. The after state is
    /// always CurStar + 1, so Global.arStr_IconBg needs an entry at that index.
    /// arGoCharStarUpStarAft is indexed over arGoCharStarUpStar's length, so it must be at least as
    /// long.
    /// </summary>
    public void ShowCharStarUp(int index)
    {
        if (index < 0)
            return;

        ui2dCharStarUpIcon.spriteName = DataMgr.Instance.charDataList[index].Path;
        ui2dCharStarUpIconAft.spriteName = DataMgr.Instance.charDataList[index].Path;

        int iStarBf = DataMgr.Instance.charDataList[index].CurStar;
        int iStarAf = iStarBf + 1;

        for (int i = 0; i < arGoCharStarUpStar.Length; i++)
        {
            arGoCharStarUpStar[i].SetActive(i < iStarBf);
            arGoCharStarUpStarAft[i].SetActive(i < iStarAf);
        }

        ui2dCharStarUpIconBg.spriteName = Global.arStr_IconBg[iStarBf];
        ui2dCharStarUpIconBgAft.spriteName = Global.arStr_IconBg[iStarAf];

        tblCharStarUpStar.repositionNow = true;
        tblCharStarUpStarAft.repositionNow = true;

        int totalpromcnt = DataMgr.constData.arW_DupProm[DataMgr.Instance.charDataList[iCurChar].BaseStar][DataMgr.Instance.charDataList[iCurChar].CurStar]; //각성에 필요한 승급재료 개수(자신 캐릭터 포함)

        //보유중
        lblCharStarUpCnt.text = string.Format("{0}/{1}", DataMgr.Instance.charDataList[iCurChar].CharCount, totalpromcnt);
        
        // For example, a CharCount of 3 against 5 required fills the bar to 0.6 and disables OK. A
        // count at or above the requirement fills the bar and enables OK.
        if(DataMgr.Instance.charDataList[iCurChar].CharCount >= totalpromcnt)
        {
            prgCharStarUpCnt.value = 1f;
            btnCharStarUpOK.IsEnabled = true;
        }
        else
        {
            prgCharStarUpCnt.value = (float)DataMgr.Instance.charDataList[iCurChar].CharCount / (float)totalpromcnt;
            btnCharStarUpOK.IsEnabled = false;
        }

        gameUIMgr.OpenPopupCharStarUp();
    }

    /// <summary>
    /// Checks the network, the selection, the star cap and the material count again before starting
    /// SvPostStarUp. On success only the star-up popup is closed and the cover is held.
    /// </summary>
    public void BtnStarUpOKPressed()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"));
            return;
        }

        bLoading = true;

        if(iCurChar < 0)
        {
            gameUIMgr.ClosePopupCharStarUp();
            bLoading = false;
            return;
        }
                
        // A CurStar of 6 is treated as the maximum, and star-up is refused from there.
        if (DataMgr.Instance.charDataList[iCurChar].CurStar >= 6)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_maxstar"));
            bLoading = false;
            return;
        }

        int totalpromcnt = DataMgr.constData.arW_DupProm[DataMgr.Instance.charDataList[iCurChar].BaseStar][DataMgr.Instance.charDataList[iCurChar].CurStar];
        if(DataMgr.Instance.charDataList[iCurChar].CharCount >= totalpromcnt)
        {
            bLoading = true;
            CoverMgr.CoverHold();
            gameUIMgr.ClosePopupCharStarUpOnly();
            StartCoroutine(SvPostStarUp(iCurChar));
        }
        else
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_noprom"), 5, LocalizationText.GetText("all_ok"));
        }

        bLoading = false;
    }

    /// <summary>
    /// Needs a level above 0. The battle list is capped at 8 entries and at the purchased
    /// BattleSlot count. When the slots are full, the message depends on whether BattleSlot has
    /// already reached 8.
    /// </summary>
    public void BtnSetBattlePressed()
    {
        if (iCurChar < 0 || DataMgr.Instance.charDataList[iCurChar].Level <= 0)
            return;

        if (DataMgr.Instance.iCharBattleList.Count >= 8)
        {
            gameUIMgr.OpenPopup1Button(string.Format(LocalizationText.GetText("msg_maxbattle"), 8));
            return;
        }

        if (DataMgr.Instance.iCharBattleList.Count >= DataMgr.playData.BattleSlot)
        {
            if (DataMgr.playData.BattleSlot >= 8)
                gameUIMgr.OpenPopup1Button(string.Format(LocalizationText.GetText("msg_setmax"), 8));
            else
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_nocharslot"));

            return;
        }

        // State 2 needs confirmation first. iTempChar keeps the index for ActionSetBattle, which
        // the popup calls without arguments.
        if (DataMgr.Instance.charDataList[iCurChar].CharState == 2)
        {
            iTempChar = iCurChar;
            gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_confirmset"), -1, "네", "아니오", ActionSetBattle);            
        }
        else
        {
            // Any other state is set to battle immediately, with no confirmation.
            SetCharStateBattle(iCurChar);
        }
    }
}
