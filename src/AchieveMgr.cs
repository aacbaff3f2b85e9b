/*
 * Builds a scrollable list of achievement rows from DataMgr.Instance.achieveDataList, keeps each
 * entry's claim state (IHave) matched to the player's live progress, and claims rewards through a
 * server call. Start creates one AchieveItem per data entry and fills its text and progress. It
 * also corrects any stored state that disagrees with that progress, and ReInitItems and ReInitItem
 * re-check later. A reward press starts the SvGetRew coroutine, which retries a POST, applies the
 * returned goods, moves the entry to its next level and saves it through connectDBMgr. iAvailCount
 * counts claimable entries and drives the badge, and bLoading blocks presses while startup or a
 * claim runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Mi;
using ScottGarland;
using Firebase.Auth;
using Firebase;
using UnityEngine.SocialPlatforms;

// 칭호 매니저
public class AchieveMgr : MonoBehaviour
{
    /// <summary>
    /// Number of retries after the first attempt; the loop in SvGetRew runs counter 0 through 3, so
    /// a claim request is tried at most four times before an error popup.
    /// </summary>
    protected const int I_RETRY = 3;

    /// <summary>
    /// Achieve Badge Sprite
    /// </summary>
    [Header("UI")]
    [SerializeField] GameObject goBadge = null;
    /// <summary>
    /// Achieve Badge Sprite (in Index)
    /// </summary>
    [SerializeField] GameObject goBadgeIndex = null;
    /// <summary>
    /// Sound Reward getting
    /// </summary>
    [SerializeField] protected AudioSource asGetDia = null;

    /// <summary>
    /// 칭호 상품 UI 컴포넌트
    /// </summary>
    [Header("Achieve Item UI")]
    [SerializeField] protected GameObject prfAchieveItem = null;
    /// <summary>
    /// Achieve Table UI
    /// </summary>
    [SerializeField] protected UITable tblAchieve = null;
    /// <summary>
    /// Overwritten in Awake with tblAchieve's own Transform, whatever the Inspector holds;
    /// CreateItems parents every new row under it.
    /// </summary>
    [SerializeField] protected Transform trfTblAchieve = null;
    [SerializeField] protected UIScrollView svAchieve = null;
    /// <summary>
    /// Label of DQ title
    /// </summary>
    [SerializeField] protected UILabel lblAchDqTitle = null;
    /// <summary>
    /// Label of Achieve Tab
    /// </summary>
    [SerializeField] protected UILabel lblTabAchieve = null;
    /// <summary>
    /// Label of Achieve Tab (Fake)
    /// </summary>
    [SerializeField] protected UILabel lblTabAchieveFake = null;

    /// <summary>
    /// Achieve Component List
    /// </summary>
    protected AchieveItem[] achieveItemList = null;

    /// <summary>
    /// Available Achieve Count
    /// </summary>
    protected int iAvailCount = 0;

    /// <summary>
    /// connectDBMgr stores achievement state, gameMgr receives goods and equipment-box data from a
    /// claim, and gameUIMgr shows popups and runs network checks.
    /// </summary>
    [Header("Manager Component")]
    [SerializeField] protected ConnectDBMgr connectDBMgr = null;
    [SerializeField] protected GameMgr gameMgr = null;
    [SerializeField] protected GameUIMgr gameUIMgr = null;

    /// <summary>
    /// Starts true so BtnGetRewPressed ignores presses until Start has built the list; SvGetRew
    /// sets it again for the length of a claim and clears it on most of its exits.
    /// </summary>
    protected bool bLoading = true;

    void Awake()
    {
        this.bLoading = true;
        // Cached in Awake so it is ready before Start, where CreateItems uses it as the parent of
        // each row.
        this.trfTblAchieve = this.tblAchieve.GetComponent<Transform>();
    }

    void Start()
    {
        // Rows must exist before Localization(true), which writes into achieveItemList by index,
        // and before SetBadge, which reads the iAvailCount that CreateItems accumulates.
        this.CreateItems();

        //Localization
        this.Localization(true);

        this.SetBadge();
        this.bLoading = false;
    }

    /// <summary>
    /// Handle localization Achieve Data UI
    /// </summary>
    public void Localization(bool bdetail)
    {
        this.lblAchDqTitle.text = LocalizationText.GetText("all_achdq");
        this.lblTabAchieve.text = LocalizationText.GetText("all_achieve");
        this.lblTabAchieveFake.text = LocalizationText.GetText("all_achieve");

        // Title and tab labels are always refreshed; with bdetail false the method stops here and
        // touches no rows, so that form can run before CreateItems.
        if (!bdetail)
        {
            return;
        }

        // Rebuilds row texts for every data entry, which needs achieveItemList to hold one row per
        // entry at the same index.
        for (int i = 0; i < DataMgr.Instance.achieveDataList.Length; i++)
        {
            // Name shows the level with digit grouping, e.g. Level 1200 gives "Name(1,200)".
            this.achieveItemList[i].SetName(string.Format("{0}({1:#,0})", DataMgr.Instance.achieveDataList[i].Name, DataMgr.Instance.achieveDataList[i].Level));
            this.achieveItemList[i].SetDesc(Singleton<StringMgr>.Instance.GetCondText(DataMgr.Instance.achieveDataList[i].CondType, DataMgr.Instance.achieveDataList[i].TargetCond));
            this.achieveItemList[i].Localization();
        }
    }

    /// <summary>
    /// 칭호 리스트 만들기
    /// </summary>
    protected void CreateItems()
    {
        // Row i always mirrors achieveDataList[i]; each AchieveItem keeps that index and a
        // reference back to this manager, so reward presses arrive as BtnGetRewPressed(index).
        this.achieveItemList = new AchieveItem[DataMgr.Instance.achieveDataList.Length];

        for (int i = 0; i < DataMgr.Instance.achieveDataList.Length; i++)
        {
            GameObject go = (GameObject)GameObject.Instantiate(this.prfAchieveItem);
            go.transform.SetParent(this.trfTblAchieve);
            // Scale and position are reset after parenting so the UITable layout starts from a
            // neutral transform.
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            this.achieveItemList[i] = go.GetComponent<AchieveItem>();
            this.achieveItemList[i].index = i;
            this.achieveItemList[i].cmpAchieveMgr = this;
            this.achieveItemList[i].SetSound(this.asGetDia);

            //Localization
            this.achieveItemList[i].Localization();

            //아이템 초기화
            this.achieveItemList[i].SetIcon(DataMgr.Instance.achieveDataList[i].Path);
            this.achieveItemList[i].SetName(string.Format("{0}({1:#,0})", DataMgr.Instance.achieveDataList[i].Name, DataMgr.Instance.achieveDataList[i].Level));
            this.achieveItemList[i].SetDesc(Singleton<StringMgr>.Instance.GetCondText(DataMgr.Instance.achieveDataList[i].CondType, DataMgr.Instance.achieveDataList[i].TargetCond));
            this.achieveItemList[i].SetRew(DataMgr.Instance.achieveDataList[i].RewCnt);
            // Live progress for this entry's condition type, compared with TargetCond below.
            BigInteger bicond = GetCurCond(DataMgr.Instance.achieveDataList[i].CondType);

            // Stored state is corrected against live progress: 0 with progress at or past the
            // target becomes 1, 1 below the target drops back to 0, and each change is written
            // through UpdateAchieveData. Any other value, such as 2, is kept as it is.
            if (DataMgr.Instance.achieveDataList[i].IHave == 0)
            {
                if (bicond >= DataMgr.Instance.achieveDataList[i].TargetCond)
                {
                    DataMgr.Instance.achieveDataList[i].IHave = 1;
                    this.connectDBMgr.UpdateAchieveData(DataMgr.Instance.achieveDataList[i], false);
                }
            }
            else if (DataMgr.Instance.achieveDataList[i].IHave == 1)
            {
                if (bicond < DataMgr.Instance.achieveDataList[i].TargetCond)
                {
                    DataMgr.Instance.achieveDataList[i].IHave = 0;
                    this.connectDBMgr.UpdateAchieveData(DataMgr.Instance.achieveDataList[i], false);
                }
            }
            this.achieveItemList[i].SetBtnAvailable(DataMgr.Instance.achieveDataList[i].IHave);
            this.achieveItemList[i].SetProgress(bicond, DataMgr.Instance.achieveDataList[i].TargetCond, DataMgr.Instance.achieveDataList[i].CondType);
            // Only entries left claimable are counted; the total feeds SetBadge in Start.
            if (DataMgr.Instance.achieveDataList[i].IHave == 1)
            {
                this.iAvailCount += 1;
            }
        }

        // Asks the table to lay out the newly added rows.
        this.tblAchieve.repositionNow = true;
    }

    /// <summary>
    /// 칭호리스트 다시 만들기
    /// </summary>
    public void ReInitItems()
    {
        // Same correction as CreateItems, but only changed rows get their button updated, and
        // iAvailCount moves by one per change instead of being recounted, so it stays right only
        // if it matched the states beforehand.
        for (int i = 0; i < DataMgr.Instance.achieveDataList.Length; i++)
        {
            //아이템 초기화
            BigInteger bicond = GetCurCond(DataMgr.Instance.achieveDataList[i].CondType);
            // Progress is redrawn for every entry, whatever its state.
            this.achieveItemList[i].SetProgress(bicond, DataMgr.Instance.achieveDataList[i].TargetCond, DataMgr.Instance.achieveDataList[i].CondType);
            if (DataMgr.Instance.achieveDataList[i].IHave == 0)
            {
                if (bicond >= DataMgr.Instance.achieveDataList[i].TargetCond)
                {
                    DataMgr.Instance.achieveDataList[i].IHave = 1;
                    this.connectDBMgr.UpdateAchieveData(DataMgr.Instance.achieveDataList[i], false);
                    this.achieveItemList[i].SetBtnAvailable(1);
                    this.iAvailCount += 1;
                }
            }
            else if (DataMgr.Instance.achieveDataList[i].IHave == 1)
            {
                if (bicond < DataMgr.Instance.achieveDataList[i].TargetCond)
                {
                    DataMgr.Instance.achieveDataList[i].IHave = 0;
                    this.connectDBMgr.UpdateAchieveData(DataMgr.Instance.achieveDataList[i], false);
                    this.achieveItemList[i].SetBtnAvailable(0);
                    this.iAvailCount -= 1;
                }
            }

        }

        this.SetBadge();
    }

    public void ReInitItem(int icondtype)
    {
        // Calls that arrive before CreateItems has run are dropped.
        if (this.achieveItemList == null)
        {
            return;
        }

        // The row position comes from a fixed table, not a search, so this relies on
        // achieveDataList holding one entry per condition type in that order; type 10 maps to row
        // 9, 11 to row 10, and unknown types, including 9, give -1 and return here.
        int index = GetCurCondIndex(icondtype);

        if (index < 0 || index >= this.achieveItemList.Length)
        {
            return;
        }

        // Only promotes: entries already claimable or finished (nonzero IHave) are left alone, so
        // this path never drops a state back to 0.
        if (DataMgr.Instance.achieveDataList[index].IHave != 0)
        {
            return;
        }

        //아이템 초기화
        BigInteger bicond = GetCurCond(icondtype);
        this.achieveItemList[index].SetProgress(bicond, DataMgr.Instance.achieveDataList[index].TargetCond, DataMgr.Instance.achieveDataList[index].CondType);
        // Example: target 100 and progress 100 makes the entry claimable, counts it, saves it and
        // shows the badge.
        if (bicond >= DataMgr.Instance.achieveDataList[index].TargetCond)
        {
            DataMgr.Instance.achieveDataList[index].IHave = 1;
            this.connectDBMgr.UpdateAchieveData(DataMgr.Instance.achieveDataList[index], false);
            this.achieveItemList[index].SetBtnAvailable(1);
            this.iAvailCount += 1;
            this.SetBadge();
        }
    }

    public void BtnGetRewPressed(int index)
    {
        // Ignored during startup or while another claim is running.
        if (this.bLoading)
        {
            return;
        }
        // An index past the end of the data list is rejected.
        if (index >= DataMgr.Instance.achieveDataList.Length)
        {
            return;
        }
        // Offline at press time gives an immediate popup; otherwise the cover blocks the screen
        // and the claim runs as a coroutine.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"));
            return;
        }

        this.bLoading = true;
        CoverMgr.CoverHold();

        StartCoroutine(SvGetRew(index));
    }

    IEnumerator SvGetRew(int index)
    {
        //인터넷을 못 불러온 경우 가능할때 까지 retry(인터넷 연결을 확인)
        this.gameUIMgr.CheckNetwork();
        // Connectivity is polled every half second until it returns, with no time limit.
        while (Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.5f);
        }


        // Token refresh is started and polled every 0.1 s while the flag is -1; any value other
        // than 0 afterwards is treated as an invalid user inside the loop.
        DataMgr.Instance.RefreshUserToken();

        while (DataMgr.Instance.iRefreshUserToken == -1)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.1f);
        }

        SelroLin.JsonEBoxGoodsData data = null;

        // Each pass builds a new request; transport failures, unknown server error codes,
        // unparsable bodies and missing diamond data all retry with continue until counter reaches
        // I_RETRY, then show a popup, release the cover and stop.
        for (int counter = 0; counter <= I_RETRY; counter++)
        {
            string accesstoken = DataMgr.Instance.GetAccessToken();
            if (DataMgr.Instance.iRefreshUserToken != 0 || string.IsNullOrEmpty(accesstoken))
            {
                Debug.Log(DataMgr.Instance.iRefreshUserToken);

                this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"));
                CoverMgr.CoverRelease();
                this.bLoading = false;
                yield break;
            }

            var request = new UnityEngine.Networking.UnityWebRequest("https://game.example/api/v1/data2/achievedaily/achieve", "POST");
            // Body carries the entry's ID and current Level, the tier being claimed, serialized
            // with JsonUtility.
            string s = JsonUtility.ToJson(new SelroLin.jIdLvBody(DataMgr.Instance.achieveDataList[index].ID, DataMgr.Instance.achieveDataList[index].Level));
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(s);
            request.uploadHandler = (UnityEngine.Networking.UploadHandler)new UnityEngine.Networking.UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new UnityEngine.Networking.DownloadHandlerBuffer();
            // Headers send the device identifier and the access token read at the top of this
            // pass.
            request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
            request.SetRequestHeader("Access-Token", accesstoken);
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.Send();

            // An empty body also counts as failure, so a completed request with no text is
            // retried.
            if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text))
            {
                Debug.Log("Error: RecvDataFromServer");
                request.Dispose();
                if (counter < I_RETRY)
                {
                    continue;
                }

                
                this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_networkrestart"));
                CoverMgr.CoverRelease();
                this.bLoading = false;
                yield break;
            }

            string strresult = request.downloadHandler.text.Trim();
            
                Debug.Log("================RESULT_START================");
                Debug.Log(strresult);
                Debug.Log("================RESULT_END================");
            
            request.Dispose();

            #region Error
            // The reply is first read as an error envelope; a parse failure, a missing errors
            // object or a zero code falls through to the success parse.
            SelroLin.ReqError error = null;
            try
            {
                error = JsonUtility.FromJson<SelroLin.ReqError>(strresult);
            }
            catch (System.Exception)
            {
                error = null;
            }
            if (error != null && error.errors != null && error.errors.code != 0)
            {
                switch (error.errors.code)
                {
                    // Code 4 signs the user out and shows a popup whose button calls GameFinish;
                    // bLoading is left set, so further presses are ignored.
                    case 4: //multi connect check
                        SignOut();
                        this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), this.gameUIMgr.GameFinish);

                        CoverMgr.CoverRelease();
                        yield break;
                    // Codes 9 and 10 stop at once with no retry.
                    case 9: //무결성 check
                        this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invaliddata"));

                        CoverMgr.CoverRelease();
                        this.bLoading = false;
                        yield break;
                    case 10: //무결성 check
                        this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_detaildata"));

                        CoverMgr.CoverRelease();
                        this.bLoading = false;
                        yield break;
                    // Other nonzero codes are retried like transport failures.
                    default:
                        if (counter < I_RETRY)
                        {
                            continue;
                        }

                        this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));

                        CoverMgr.CoverRelease();
                        this.bLoading = false;
                        yield break;
                }
            }
            #endregion

            #region Success
            try
            {
                data = JsonUtility.FromJson<SelroLin.JsonEBoxGoodsData>(strresult);
            }
            catch (System.Exception e)
            {
                Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
                if (counter < I_RETRY)
                {
                    continue;
                }

                this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));

                CoverMgr.CoverRelease();
                this.bLoading = false;
                yield break;
            }

            // A reply counts as success only with goods and non-empty diamond data; anything else
            // is retried.
            if (data == null || data.goods == null || data.goods.GameDia == null || data.goods._GameDia.Length <= 0)
            {
                if (counter < I_RETRY)
                {
                    continue;
                }

                this.gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"));
                CoverMgr.CoverRelease();
                this.bLoading = false;
                yield break;
            }

            // Breaking here is the only way out of the loop without yield break, so data is
            // non-null below.
            break;
            #endregion
        }

        this.gameMgr.SetGoods(data.goods);
        if (data.equipData != null)
        {
            this.gameMgr.SetEquipBox(data.equipData);
        }
        // Reward type 9 also adds RewCnt to the equipment-box tally.
        if(DataMgr.Instance.achieveDataList[index].RewType == 9)
        {
            this.gameMgr.AddEquipBoxAccum(DataMgr.Instance.achieveDataList[index].RewCnt);
        }

        // The claimed entry was counted as claimable; it is removed here and may be counted again
        // if its next level is already reached.
        this.iAvailCount -= 1;

        //reward get, bring next achieve.
        BigInteger bicond = GetCurCond(DataMgr.Instance.achieveDataList[index].CondType);
        // Progress is read before the level rises, then compared with the new TargetCond from
        // CalcAchieveCond: with progress 150, a next target of 200 gives 0, while 120 gives 1, so
        // a large lead lets several tiers be claimed in a row. With MaxLevel above 0 and Level
        // already at it, the entry becomes 2 and stays finished; MaxLevel 0 or less means no cap.
        if (DataMgr.Instance.achieveDataList[index].MaxLevel > 0)
        {
            if (DataMgr.Instance.achieveDataList[index].Level >= DataMgr.Instance.achieveDataList[index].MaxLevel)
            {
                DataMgr.Instance.achieveDataList[index].IHave = 2;
            }
            else
            {
                DataMgr.Instance.achieveDataList[index].Level += 1;
                DataMgr.Instance.CalcAchieveCond(index);
                if (bicond >= DataMgr.Instance.achieveDataList[index].TargetCond)
                {
                    DataMgr.Instance.achieveDataList[index].IHave = 1;
                    this.iAvailCount += 1;
                }
                else
                {
                    DataMgr.Instance.achieveDataList[index].IHave = 0;
                }
                this.achieveItemList[index].SetName(string.Format("{0}({1:#,0})", DataMgr.Instance.achieveDataList[index].Name, DataMgr.Instance.achieveDataList[index].Level));
                this.achieveItemList[index].SetDesc(Singleton<StringMgr>.Instance.GetCondText(DataMgr.Instance.achieveDataList[index].CondType, DataMgr.Instance.achieveDataList[index].TargetCond));
                this.achieveItemList[index].SetProgress(GetCurCond(DataMgr.Instance.achieveDataList[index].CondType), DataMgr.Instance.achieveDataList[index].TargetCond, DataMgr.Instance.achieveDataList[index].CondType);
            }
        }
        else
        {
            DataMgr.Instance.achieveDataList[index].Level += 1;
            DataMgr.Instance.CalcAchieveCond(index);
            if (bicond >= DataMgr.Instance.achieveDataList[index].TargetCond)
            {
                DataMgr.Instance.achieveDataList[index].IHave = 1;
                this.iAvailCount += 1;
            }
            else
            {
                DataMgr.Instance.achieveDataList[index].IHave = 0;
            }
            this.achieveItemList[index].SetName(string.Format("{0}({1:#,0})", DataMgr.Instance.achieveDataList[index].Name, DataMgr.Instance.achieveDataList[index].Level));
            this.achieveItemList[index].SetDesc(Singleton<StringMgr>.Instance.GetCondText(DataMgr.Instance.achieveDataList[index].CondType, DataMgr.Instance.achieveDataList[index].TargetCond));
            this.achieveItemList[index].SetProgress(GetCurCond(DataMgr.Instance.achieveDataList[index].CondType), DataMgr.Instance.achieveDataList[index].TargetCond, DataMgr.Instance.achieveDataList[index].CondType);
        }
        // The button shows the new state, whichever of 0, 1 or 2 was set above.
        this.achieveItemList[index].SetBtnAvailable(DataMgr.Instance.achieveDataList[index].IHave);

        //Store updated achieve data.
        this.connectDBMgr.UpdateAchieveData(DataMgr.Instance.achieveDataList[index], false);
        this.achieveItemList[index].ShowRewEfc();

        // The badge is updated with the adjusted count before input is unblocked.
        this.SetBadge();

        CoverMgr.CoverRelease();
        this.bLoading = false;

    }

    protected BigInteger GetCurCond(int icondtype)
    {
        // Live progress per condition type: type 2 sums earned and used points, type 5 adds one to
        // the highest difficulty so difficulty 0 counts as 1, and unlisted types, including 9,
        // return 0, which meets only targets of 0 or less.
        switch(icondtype)
        {
            case 0: //스테이지 카운트
                return DataMgr.playData.StageRein;
            case 1: //리인 카운트
                return DataMgr.playData.ReinCount;
            case 2: //리인 포인트 총량
                return DataMgr.playData.GameReinPoint + DataMgr.playData.UseReinPoint;
            case 3: //오퍼레이터 레벨
                return DataMgr.playData.OperatorLevel;
            case 4: //Dungeon 횟수
                return DataMgr.playData.DgCount;
            case 5: //Dungeon diff 확인
                return DataMgr.Instance.iHighestDgDiff + 1;
            case 6: //EBox 획득 횟수
                return DataMgr.equipData.AccumEBox;
            case 7: //캐릭터 강화 카운트
                return DataMgr.playData.HighestCharLv;
            case 8: //캐릭터 기초 리인
                return DataMgr.playData.HighestCharRein;
            case 10: //장비 강화 카운트
                return DataMgr.playData.HighestEquipLv;
            case 11: //Ads count
                return DataMgr.playData.AdsCount;
            default:
                return 0;
        }
    }
    protected int GetCurCondIndex(int icondtype)
    {
        // Types 0 to 8 map to themselves; type 9 has no row, so 10 and 11 shift down to 9 and 10.
        switch (icondtype)
        {
            case 0: //스테이지 카운트
                return 0;
            case 1: //리인 카운트
                return 1;
            case 2: //리인 포인트 총량
                return 2;
            case 3: //오퍼레이터 레벨
                return 3;
            case 4: //Dungeon 횟수
                return 4;
            case 5: //Dungeon diff 확인
                return 5;
            case 6: //EBox 획득 횟수
                return 6;
            case 7: //캐릭터 강화 카운트
                return 7;
            case 8: //캐릭터 기초 리인
                return 8;
            case 10: //장비 강화 카운트
                return 9;
            case 11: //Ads count
                return 10;
            default:
                return -1;
        }
    }

    void SetBadge()
    {
        // Shown while at least one entry is claimable; the index badge copies its active state.
        this.goBadge.SetActive(this.iAvailCount > 0);
        this.goBadgeIndex.SetActive(this.goBadge.activeSelf);
    }

    #region FIREBASE
    void SignOut()
    {
        // Signs out the default Firebase user when an instance exists, then clears stored
        // preferences through Global.ResetPrefs.
        FirebaseAuth auth = FirebaseAuth.DefaultInstance;
        if (auth != null)
            auth.SignOut();

        Global.ResetPrefs();


    }
    #endregion
}
