/*
 * Runs the in-game mailbox: it keeps a fixed pool of mail slots filled from
 * DataMgr.Instance.mailDataList, loads that list from the game server, and claims rewards one mail
 * at a time or all at once. Each public entry point checks bMailLoading and reachability, sets the
 * flag, holds the cover and starts a coroutine. The coroutine waits for network and a refreshed
 * token, retries its request, checks the error envelope, applies the payload through gameMgr and
 * DataMgr, then refreshes the slots with ReInitMail. Character mails first open a picker grid, and
 * its OK button starts the matching coroutine for the mail remembered in iMailIndex.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Firebase.Auth;
using System;
using System.Linq;
using ScottGarland;

public class MailMgr : MonoBehaviour
{
    /// <summary>
    /// Each server coroutine loops with i running from 0 up to and including this value, so a
    /// request is tried at most four times before the last failure is reported.
    /// </summary>
    protected const int I_RETRY = 3;
    /// <summary>
    /// Number of MailItem objects CreateItems builds up front; mail entries past this count are
    /// never shown because both fill loops stop here.
    /// </summary>
    private const int I_MAX_MAIL = 50;    // 最大50個
    /// <summary>
    /// Star grade last loaded into the picker by OpenCharSel(int); -1 means none, which forces the
    /// next call with a positive grade to rebuild the grid.
    /// </summary>
    private int iSelectedGrade = -1;
    /// <summary>
    /// Index into rgridCharSel.DataList of the highlighted character, or -1 when nothing is
    /// selected; BtnCharSelOKPressed refuses to send until it is zero or more.
    /// </summary>
    private int iSelectedChar = -1;

    /// <summary>
    /// Mail index saved by GetMailItem when a character mail opens the picker, and read later by
    /// BtnCharSelOKPressed to pick the coroutine and mail ID.
    /// </summary>
    private int iMailIndex = -1;

    [Header("Manager Component")]

    [SerializeField]
    protected GameUIMgr gameUIMgr;

    [SerializeField]
    protected GameMgr gameMgr;

    [SerializeField]
    protected CharMgr charMgr;

    [Space(5)]
    [Header("UI")]
    [SerializeField]
    private GameObject goBadge;           // メールバッジ
    [SerializeField]
    private GameObject goBadgeIndex;    // メールバッジ

    [SerializeField]
    protected UIButtonIV btnMailGetAll;        // 各種UI

    [SerializeField]
    protected UIPanel panelMailGet;

    [SerializeField]
    protected UIScrollView svMailGet;

    [SerializeField]
    protected GameObject goMailEmpty;

    [SerializeField]
    protected UILabel lblMailGetCon;

    [SerializeField]
    protected UILabel lblMailTitle;

    [SerializeField]
    protected UILabel lblMailCon1;

    [SerializeField]
    protected UILabel lblMailEmpty;

    [SerializeField]
    protected UILabel lblMailGetAllBtn;

    [SerializeField]
    protected UILabel lblMailGetTitle;

    [Space(5)]
    [Header("Mail Item")]

    [SerializeField]
    protected UIPanel panelMail;

    [SerializeField]
    protected UIScrollView svMail;

    [SerializeField]
    protected UITable tblMail;

    [SerializeField]
    protected Transform trfTblMail;

    [SerializeField]
    protected GameObject prfMailItem;

    [SerializeField]
    protected AudioSource asGet;

    /// <summary>
    /// Filled by CreateItems with I_MAX_MAIL entries; slot i always mirrors mailDataList[i] or
    /// shows the empty state via SetMailNo.
    /// </summary>
    protected MailItem[] mailItemList;        // メールアイテム配列


    [Space(5)]
    [Header("Char Sel Item")]

    [SerializeField]
    protected UIReuseScrollView svCharSel;

    [SerializeField]
    protected UIReuseGrid rgridCharSel;

    [SerializeField]
    protected AudioSource asCommon;

    [SerializeField]
    protected UIButtonIV btnCharSel;

    [SerializeField]
    protected UILabel lblCharSelTitle;

    [SerializeField]
    protected UILabel lblCharSelCon;

    [SerializeField]
    protected UILabel lblCharSelCon2;

    [SerializeField]
    protected UILabel lblCharSelOKBtn;

    /// <summary>
    /// Built once by CreateCharSelDatas; the outer index is a character's BaseStar minus one, so
    /// index 0 holds one-star characters, and the inner order follows charDataList.
    /// </summary>
    private SelroLin.rItemSelData[][] arWCharSelData = null;        // 星6, 星5, 星4, 星3, 星2, 星1のキャラリスト
    /// <summary>
    /// For character index i, the position of that character inside its star bucket of
    /// arWCharSelData, so the prebuilt entry can be found from a character index alone.
    /// </summary>
    protected int[] arISubSelIndex = null;        // 素材選択肢のインデックス
    /// <summary>
    /// Set by whichever OpenCharSel overload runs first, so the grid cells are wired and
    /// CreateCharSelDatas runs only once per component lifetime.
    /// </summary>
    private bool bInitCharSel = false;

    private UIAtlas atlasCharIcon = null;        // キャラアイコン
    private UIAtlas atlasShopIcon = null;        // アイテムアイコン

    /// <summary>
    /// True while a server coroutine runs; entry points return early while it is set, so only one
    /// mail request is in flight at a time.
    /// </summary>
    private bool bMailLoading = false;        // ローディング中フラグ
    /// <summary>
    /// True when the grid content came from the grade overload; the string overload clears it, so a
    /// later grade call rebuilds even if the grade is unchanged.
    /// </summary>
    private bool bMailCharGrade = false;        // 星データを取得したか


    //==========================================
    // 基本処理
    //==========================================

    void Start()
    {
        // The atlases are fetched before CreateItems because every slot receives atlasShopIcon
        // during creation; reversing the order would hand slots a null atlas.
        LoadAssetCharIcon();
        LoadAssetShopIcon();
        // Localization must follow CreateItems because it walks mailItemList, which is still null
        // before the slots exist.
        CreateItems();
        Localization();
        SetBadge();
    }

    // 表示テキストの国際化
    public void Localization()
    {
        lblMailTitle.text = LocalizationText.GetText("all_mailbox");
        lblMailCon1.text = LocalizationText.GetText("mail_msg1");
        lblMailEmpty.text = LocalizationText.GetText("mail_empty");
        lblMailGetAllBtn.text = LocalizationText.GetText("all_recvall");
        lblMailGetTitle.text = LocalizationText.GetText("all_get");
        lblCharSelTitle.text = LocalizationText.GetText("charsel_title");
        lblCharSelCon.text = LocalizationText.GetText("charsel_con");        // チュートリアルだけ（チュートリアルの最後にゴブリン解放する予定だったが、その名残）
        lblCharSelCon2.text = LocalizationText.GetText("msg_selectchar");        // ゴブリン以外の時はこっちを表示
        lblCharSelOKBtn.text = LocalizationText.GetText("char_summon");

        // Only slots that have a matching mail entry are relabelled, and each receives that mail's
        // first item type so it can choose its own text.
        if (DataMgr.Instance.mailDataList != null)
        {
            for (int i = 0; i < mailItemList.Length; i++)
            {
                // Stops at the shorter of the slot pool and the mail list, so a list of 3 mails
                // relabels slots 0 to 2 and leaves the rest untouched.
                if (i >= DataMgr.Instance.mailDataList.Count)
                {
                    break;
                }
                mailItemList[i].Localization(DataMgr.Instance.mailDataList[i].ItemType1);
            }
        }
    }

    /// <summary>
    /// Caches the character icon atlas from DataMgr; the picker cells get it when OpenCharSel first
    /// initialises the grid.
    /// </summary>
    public void LoadAssetCharIcon()
    {
        atlasCharIcon = DataMgr.Instance.GetAtlasCharIcon();
    }

    /// <summary>
    /// Caches the item icon atlas from DataMgr for the mail slots.
    /// </summary>
    public void LoadAssetShopIcon()
    {
        atlasShopIcon = DataMgr.Instance.GetAtlasShopIcon();
    }


    //==========================================
    // アイテム作成処理
    //==========================================

    // メインメールリストのアイテム作成
    protected void CreateItems()
    {
        // The get-all button plays the same sound clip as the slots themselves.
        btnMailGetAll.asBtnPressed = asGet;
        mailItemList = new MailItem[I_MAX_MAIL];
        for (int i = 0; i < I_MAX_MAIL; i++)
        {
            // Every slot is created up front and parented under trfTblMail, so later refreshes
            // only rewrite slot content instead of creating or destroying objects.
            GameObject goTmp = Instantiate(prfMailItem) as GameObject;
            // The string argument ignores the numeric format, so slot 3 is named "00003_MailItem";
            // the zero padding makes alphabetical order match slot order.
            goTmp.name = string.Format("{0:00000}_{1:00000}", i, "MailItem");
            mailItemList[i] = goTmp.GetComponent<MailItem>();
            mailItemList[i].transform.SetParent(trfTblMail);
            // Resets scale after reparenting so the slot is not distorted by the parent's
            // transform.
            mailItemList[i].transform.localScale = Vector3.one;
            // The slot keeps its own index, which matches the mail index passed back into
            // GetMailItem.
            mailItemList[i].SetIndex(i);
            mailItemList[i].SetMailMgr(this);
            mailItemList[i].SetAtlas(atlasShopIcon);
            mailItemList[i].SetSound(asGet);
            // Only the first mailDataList.Count slots get mail data; the remaining slots are
            // switched to their empty state.
            if (i < DataMgr.Instance.mailDataList.Count)
            {
                mailItemList[i].SetMailInfo(DataMgr.Instance.mailDataList[i].Title,
                                            DataMgr.Instance.mailDataList[i].MailExpired,
                                            DataMgr.Instance.mailDataList[i].ItemType1,
                                            DataMgr.Instance.mailDataList[i].SubType1,
                                            DataMgr.Instance.mailDataList[i].ItemCount1);
            }
            else
            {
                mailItemList[i].SetMailNo();
            }
        }
        // The empty-mailbox message is shown only when the list has no entries.
        goMailEmpty.SetActive(DataMgr.Instance.mailDataList.Count <= 0);
        // Asks the table to lay out its children again, and the scroll view returns to its start
        // position.
        tblMail.repositionNow = true;
        svMail.ResetPosition();
        // Rows are (Count - 1) / columns + 1 with integer division, and scrolling turns on only
        // from 7 rows. With 2 columns, 13 mails give 12 / 2 + 1 = 7 rows and scroll, while 12
        // mails give 11 / 2 + 1 = 6 rows and do not. An empty list gives -1 / 2 = 0 plus 1, one
        // row, so it stays off.
        svMail.enabled = ((DataMgr.Instance.mailDataList.Count - 1) / tblMail.columns + 1) >= 7;
        // Claiming everything is possible only when at least one mail exists.
        btnMailGetAll.IsEnabled = DataMgr.Instance.mailDataList.Count > 0;
    }

    // メールの再設定
    public void ReInitMail()
    {
        // Returns silently if the mail data or the slot pool does not exist yet, for example when
        // a coroutine finishes before Start has built the slots.
        if ((DataMgr.Instance.mailDataList == null) || (mailItemList == null))
        {
            return;
        }
        // Runs the same fill as CreateItems over the existing slots, so after any server update
        // every slot reflects the new mailDataList by position.
        for (int i = 0; i < I_MAX_MAIL; i++)
        {
            if (i < DataMgr.Instance.mailDataList.Count)
            {
                mailItemList[i].SetMailInfo(DataMgr.Instance.mailDataList[i].Title,
                                            DataMgr.Instance.mailDataList[i].MailExpired,
                                            DataMgr.Instance.mailDataList[i].ItemType1,
                                            DataMgr.Instance.mailDataList[i].SubType1,
                                            DataMgr.Instance.mailDataList[i].ItemCount1);
            }
            else
            {
                mailItemList[i].SetMailNo();
            }
        }
        goMailEmpty.SetActive(DataMgr.Instance.mailDataList.Count <= 0);
        tblMail.repositionNow = true;
        svMail.ResetPosition();
        // Same row rule as in CreateItems: scrolling is enabled only from 7 rows.
        svMail.enabled = ((DataMgr.Instance.mailDataList.Count - 1) / tblMail.columns + 1) >= 7;
        btnMailGetAll.IsEnabled = DataMgr.Instance.mailDataList.Count > 0;
        // The badge is refreshed here, unlike in CreateItems, where Start calls SetBadge
        // separately.
        SetBadge();
    }


    //==========================================
    // サーバー処理
    //==========================================

    public bool IsLoading()
    {
        // Exposes bMailLoading so callers outside the class can avoid starting another mail
        // request.
        return bMailLoading;
    }

    /// <summary>
    /// サーバからメール情報を受信
    /// </summary>
    public void LoadMail()
    {
        // A request already in flight makes this a no-op instead of queueing a second one.
        if (IsLoading())
        {
            return;
        }
        // ネットワークチェック
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            // When there is no connection, only a popup is shown and the flag and cover stay
            // untouched, so nothing needs releasing.
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"), -1, null, null);
            return;
        }
        // The flag is set and the cover held here, before the coroutine starts; the coroutine's
        // exit paths release the cover and clear the flag.
        bMailLoading = true;
        CoverMgr.CoverHold();
        StartCoroutine(SvGetMailAll());
    }

    /// <summary>
    /// Performs the same steps as LoadMail and starts the same read-all coroutine.
    /// </summary>
    public void LoadMailSet()
    {
        if (IsLoading())
        {
            return;
        }
        // ネットワークチェック
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"), -1, null, null);
            return;
        }
        bMailLoading = true;
        CoverMgr.CoverHold();
        StartCoroutine(SvGetMailAll());
    }

    /// <summary>
    /// サーバからメール情報を受信
    /// </summary>
    /// <returns></returns>
    IEnumerator SvGetMailAll()
    {
        // Set only by the default error branch on the last attempt, so the check after the switch
        // can stop the coroutine once the popup is shown.
        bool berror = false;

        // ネットワークチェック
        gameUIMgr.CheckNetwork();
        // Waits without limit, polling every half second, until the device reports some
        // reachability again.
        while (Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.5f);
        }
        // IDトークンの取得
        DataMgr.Instance.RefreshUserToken();
        // The code treats -1 as still refreshing, so it polls every tenth of a second until the
        // refresh settles; the loop below treats any value other than 0 as a failed refresh.
        while (DataMgr.Instance.iRefreshUserToken == -1)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.1f);
        }

        // One pass per attempt: send, check transport, check the error code, parse the payload,
        // validate it, then break on success or continue on a retryable failure.
        for (int i = 0; i <= I_RETRY; i++)
        {
            // The token is read again on each attempt, but it is not refreshed between attempts.
            string strtoken = DataMgr.Instance.GetAccessToken();
            // トークンチェック
            if ((DataMgr.Instance.iRefreshUserToken != 0) || string.IsNullOrEmpty(strtoken))
            {
                Debug.Log(DataMgr.Instance.iRefreshUserToken);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"), -1, null, null);
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }

            // サーバからメール情報取得
            UnityWebRequest requesttotal = UnityWebRequest.Get("https://game-server.example/api/v1/data/mail/readall");
            requesttotal.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
            requesttotal.SetRequestHeader("Access-Token", strtoken);
            requesttotal.SetRequestHeader("Content-Type", "application/json");
            yield return requesttotal.Send();
            // An unfinished request, a transport error or an empty body all count as a network
            // failure and are retried until the last attempt.
            if (!requesttotal.isDone || requesttotal.isError || string.IsNullOrEmpty(requesttotal.downloadHandler.text))
            {
                Debug.Log("Error: RecvDataFromServer");
                requesttotal.Dispose();
                if (i < I_RETRY)
                {
                    continue;
                }
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_network"), -1, null, null);
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }
            // The body is trimmed once and then parsed twice below: first as an error envelope,
            // then as the mail payload.
            string strResult = requesttotal.downloadHandler.text.Trim();
            requesttotal.Dispose();

            // デシリアライズ処理
            SelroLin.ReqError errorcode = null;
            // A parse failure of the error envelope is ignored on purpose; the payload parse later
            // decides whether the body is usable.
            try
            {
                errorcode = JsonUtility.FromJson<SelroLin.ReqError>(strResult);
            }
            catch
            {
            }
            if (errorcode != null)
            {
                // エラーコードチェック
                if (errorcode.errors != null && errorcode.errors.code != 0)
                {
                    switch (errorcode.errors.code)
                    {
                        // Code 4 signs the user out and shows a popup whose OK button calls
                        // GameFinish.
                        case 4:        // トークンチェックエラー
                            SignOut();
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
                            CoverMgr.CoverRelease();
                            yield break;
                        default:
                            // Any other error code is retried until the last attempt; after that
                            // berror is set, and the check after the switch ends the coroutine.
                            if (i < I_RETRY)
                            {
                                continue;
                            }
                            Debug.Log(strResult);
                            berror = true;
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null, null);
                            break;
                    }
                }
            }
            if (berror)
            {
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }

            SelroLin.JsonMailData jsonData = null;
            try
            {
                // A successful parse that yields no items, or an empty array, is handled by the
                // next check rather than here.
                jsonData = JsonUtility.FromJson<SelroLin.JsonMailData>(strResult);
            }
            catch (Exception e)
            {
                Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
                if (i < I_RETRY)
                {
                    continue;
                }
                Debug.Log(strResult);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invalidrequest"), -1, null, null);
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }
            // A missing or empty item array counts as invalid data and is retried like a network
            // error.
            if ((jsonData == null) || (jsonData.items == null) || (jsonData.items.Length <= 0))
            {
                if (i < I_RETRY)
                {
                    continue;
                }
                Debug.Log(strResult);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invaliddata"), -1, null, null);
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }

            // When the first entry has a negative ID, null is passed to LoadMailData instead of
            // the array, so that ID is never loaded as mail.
            if (jsonData.items[0].ID < 0)
            {
                DataMgr.Instance.LoadMailData(null);
            }
            else
            {
                DataMgr.Instance.LoadMailData(jsonData.items);
            }

            // Leaves the retry loop after the first fully valid response.
            break;
        }

        // Runs only after a successful load, since every failure path above ends with yield break.
        btnMailGetAll.IsEnabled = DataMgr.Instance.mailDataList.Count > 0;
        svMail.ResetPosition();
        // Waits one frame after resetting the scroll view before the slots are rewritten by
        // ReInitMail.
        yield return null;
        ReInitMail();
        CoverMgr.CoverRelease();
        bMailLoading = false;
    }

    /// <summary>
    /// サーバから全ての受信できるメール情報を受信
    /// </summary>
    /// <returns></returns>
    IEnumerator SvGetRecvMailAll()
    {
        bool berror = false;

        // 素材個数取得
        int[] arisubcnt = new int[2];
        // Counts material rewards from the local list before any request, because LoadMailData
        // later replaces that list with the server's remaining mail. For two type-3 mails with
        // counts 5 and 10, arisubcnt[0] becomes 15; type 13 sums into arisubcnt[1] the same way.
        for (int i = DataMgr.Instance.mailDataList.Count - 1; i >= 0; i--)
        {
            switch (DataMgr.Instance.mailDataList[i].ItemType1)
            {
                case 3:        // 転生素材
                    arisubcnt[0] += DataMgr.Instance.mailDataList[i].ItemCount1;
                    break;
                case 13:        // 神器素材
                    arisubcnt[1] += DataMgr.Instance.mailDataList[i].ItemCount1;
                    break;
            }
        }

        // ネットワークチェック
        gameUIMgr.CheckNetwork();
        while (Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.5f);
        }
        // IDトークンの取得
        DataMgr.Instance.RefreshUserToken();
        while (DataMgr.Instance.iRefreshUserToken == -1)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.1f);
        }

        SelroLin.JsonMailGoodsData jsonRecvGoodsData = null;
        for (int i = 0; i <= I_RETRY; i++)
        {
            string strtoken = DataMgr.Instance.GetAccessToken();
            // トークンチェック
            if ((DataMgr.Instance.iRefreshUserToken != 0) || string.IsNullOrEmpty(strtoken))
            {
                Debug.Log(DataMgr.Instance.iRefreshUserToken);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"), -1, null, null);
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }

            // サーバから受信できるメールを開封
            UnityWebRequest requesttotal = UnityWebRequest.Get("https://game-server.example/api/v1/data/mail/recvall");
            requesttotal.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
            requesttotal.SetRequestHeader("Access-Token", strtoken);
            requesttotal.SetRequestHeader("Content-Type", "application/json");
            yield return requesttotal.Send();
            if (!requesttotal.isDone || requesttotal.isError || string.IsNullOrEmpty(requesttotal.downloadHandler.text))
            {
                Debug.Log("Error: RecvDataFromServer");
                requesttotal.Dispose();
                if (i < I_RETRY)
                {
                    continue;
                }
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_network"), -1, null, null);
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }
            string strResult = requesttotal.downloadHandler.text.Trim();
            requesttotal.Dispose();

            // デシリアライズ処理
            SelroLin.ReqError errorcode = null;
            try
            {
                errorcode = JsonUtility.FromJson<SelroLin.ReqError>(strResult);
            }
            catch
            {
            }
            if (errorcode != null)
            {
                // エラーコードチェック
                if (errorcode.errors != null && errorcode.errors.code != 0)
                {
                    switch (errorcode.errors.code)
                    {
                        case 4:        // トークンチェックエラー
                            SignOut();
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
                            CoverMgr.CoverRelease();
                            yield break;
                        // Code 10 ends the attempt without retry and shows a popup; the mail list
                        // is not reloaded on this path.
                        case 10:        // メール開封済み
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_readmail"), -1, null, null);
                            CoverMgr.CoverRelease();
                            bMailLoading = false;
                            yield break;
                        default:
                            if (i < I_RETRY)
                            {
                                continue;
                            }
                            Debug.Log(strResult);
                            berror = true;
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null, null);
                            break;
                    }
                }
            }
            if (berror)
            {
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }

            try
            {
                jsonRecvGoodsData = JsonUtility.FromJson<SelroLin.JsonMailGoodsData>(strResult);
            }
            catch (Exception e)
            {
                Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
                if (i < I_RETRY)
                {
                    continue;
                }
                Debug.Log(strResult);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invalidrequest"), -1, null, null);
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }
            // This check also covers mailDatas, because items[0] is read further down.
            if ((jsonRecvGoodsData == null) || (jsonRecvGoodsData.goods == null) || (jsonRecvGoodsData.recvGoods == null) || (jsonRecvGoodsData.goods.GameDia == null) ||
                (jsonRecvGoodsData.mailDatas == null) || (jsonRecvGoodsData.mailDatas.items == null) || (jsonRecvGoodsData.mailDatas.items.Length <= 0))
            {
                if (i < I_RETRY)
                {
                    continue;
                }
                Debug.Log(strResult);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invaliddata"), -1, null, null);
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }
            break;
        }
        // Goods from the server are applied first, then the equipment box data when present.
        gameMgr.SetGoods(jsonRecvGoodsData.goods);
        if (jsonRecvGoodsData.equipData != null)
        {
            gameMgr.SetEquipBox(jsonRecvGoodsData.equipData);
        }
        // Sums the received equipment box counts into one number. For EBoxes [2, 0, 1] the
        // accumulator gets 3.
        int iaccumcnt = 0;
        for (int i = 0; i < jsonRecvGoodsData.recvGoods.EBoxes.Length; i++)
        {
            iaccumcnt += jsonRecvGoodsData.recvGoods.EBoxes[i];
        }
        gameMgr.AddEquipBoxAccum(iaccumcnt);

        // Material totals come from the counts taken before the request, not from the response, so
        // they are added only when positive.
        if (arisubcnt[0] > 0)
        {
            gameMgr.AddReinPoint(arisubcnt[0]);
        }
        if (arisubcnt[1] > 0)
        {
            gameMgr.AddArtfPoint(arisubcnt[1]);
        }

        svMailGet.ResetPosition();
        // When materials were claimed, they are passed as extra ItemCount entries so the result
        // text lists them along with recvGoods; otherwise only recvGoods is shown.
        if (arisubcnt[0] > 0 || arisubcnt[1] > 0)
        {
            var list = new System.Collections.Generic.List<SelroLin.ItemCount>();
            if (0 < arisubcnt[0])
                list.Add(new SelroLin.ItemCount(3, arisubcnt[0]));
            if (0 < arisubcnt[1])
                list.Add(new SelroLin.ItemCount(13, arisubcnt[1]));
            lblMailGetCon.text = StringMgr.Instance.GetItemCountTextAll(jsonRecvGoodsData.recvGoods, list);
        }
        else
        {
            lblMailGetCon.text = StringMgr.Instance.GetItemCountTextAll(jsonRecvGoodsData.recvGoods);
        }
        // The result list scrolls only when the label is taller than the panel's clip height minus
        // 20.
        svMailGet.enabled = lblMailGetCon.height > panelMailGet.baseClipRegion.w - 20;

        // The remaining mail list returned by the claim replaces the local one, using the same
        // negative-ID rule as the read-all path.
        if (jsonRecvGoodsData.mailDatas.items[0].ID < 0)
        {
            DataMgr.Instance.LoadMailData(null);
        }
        else
        {
            DataMgr.Instance.LoadMailData(jsonRecvGoodsData.mailDatas.items);
        }

        btnMailGetAll.IsEnabled = DataMgr.Instance.mailDataList.Count > 0;
        svMail.ResetPosition();
        yield return null;
        // The result popup opens after the frame wait and before the slots are refreshed.
        gameUIMgr.OpenPopupMailGet();
        ReInitMail();
        CoverMgr.CoverRelease();
        bMailLoading = false;
    }

    /// <summary>
    /// サーバから指定したメール情報を開封
    /// </summary>
    /// <returns></returns>
    IEnumerator SvPostRecvMail(int index)
    {
        // The item type is read before any request because mailDataList[index] is replaced once
        // LoadMailData runs near the end.
        int itemtype = DataMgr.Instance.mailDataList[index].ItemType1;
        bool berror = false;

        // ネットワークチェック
        gameUIMgr.CheckNetwork();
        while (Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.5f);
        }
        // IDトークンの取得
        DataMgr.Instance.RefreshUserToken();
        while (DataMgr.Instance.iRefreshUserToken == -1)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.1f);
        }

        SelroLin.JsonMailGoodsData jsonRecvGoodsData = null;
        for (int i = 0; i <= I_RETRY; i++)
        {
            string strtoken = DataMgr.Instance.GetAccessToken();
            // トークンチェック
            if ((DataMgr.Instance.iRefreshUserToken != 0) || string.IsNullOrEmpty(strtoken))
            {
                Debug.Log(DataMgr.Instance.iRefreshUserToken);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"), -1, null, null);
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }

            // サーバから指定したメールを開封
            UnityWebRequest requesttotal = new UnityWebRequest("https://game-server.example/api/v1/data/mail/recv", "POST");
            requesttotal.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(new SelroLin.jIdLvBody(DataMgr.Instance.mailDataList[index].ID))));
            requesttotal.downloadHandler = new DownloadHandlerBuffer();
            requesttotal.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
            requesttotal.SetRequestHeader("Access-Token", strtoken);
            requesttotal.SetRequestHeader("Content-Type", "application/json");
            yield return requesttotal.Send();
            if (!requesttotal.isDone || requesttotal.isError || string.IsNullOrEmpty(requesttotal.downloadHandler.text))
            {
                Debug.Log("Error: RecvDataFromServer");
                requesttotal.Dispose();
                if (i < I_RETRY)
                {
                    continue;
                }
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_network"), -1, null, null);
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }
            string strResult = requesttotal.downloadHandler.text.Trim();
            requesttotal.Dispose();

            // デシリアライズ処理
            SelroLin.ReqError errorcode = null;
            try
            {
                errorcode = JsonUtility.FromJson<SelroLin.ReqError>(strResult);
            }
            catch
            {
            }
            if (errorcode != null)
            {
                // エラーコードチェック
                if (errorcode.errors != null && errorcode.errors.code != 0)
                {
                    switch (errorcode.errors.code)
                    {
                        case 4:        // トークンチェックエラー
                            SignOut();
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
                            CoverMgr.CoverRelease();
                            yield break;
                        // Code 9 is a separate popup from code 10; neither one is retried.
                        case 9:        // メール情報取得失敗
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_nomail"), -1, null, null);
                            CoverMgr.CoverRelease();
                            bMailLoading = false;
                            yield break;
                        case 10:        // メール開封済み
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_readmail"), -1, null, null);
                            CoverMgr.CoverRelease();
                            bMailLoading = false;
                            yield break;
                        default:
                            if (i < I_RETRY)
                            {
                                continue;
                            }
                            Debug.Log(strResult);
                            berror = true;
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null, null);
                            break;
                    }
                }
            }
            if (berror)
            {
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }

            try
            {
                jsonRecvGoodsData = JsonUtility.FromJson<SelroLin.JsonMailGoodsData>(strResult);
            }
            catch (Exception e)
            {
                Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
                if (i < I_RETRY)
                {
                    continue;
                }
                Debug.Log(strResult);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invalidrequest"), -1, null, null);
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }
            // Unlike the claim-all check, this one does not require goods.GameDia to be present.
            if ((jsonRecvGoodsData == null) || (jsonRecvGoodsData.recvGoods == null) || 
                (jsonRecvGoodsData.goods == null) || (jsonRecvGoodsData.mailDatas == null) || (jsonRecvGoodsData.mailDatas.items == null) || (jsonRecvGoodsData.mailDatas.items.Length <= 0))
            {
                if (i < I_RETRY)
                {
                    continue;
                }
                Debug.Log(strResult);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invaliddata"), -1, null, null);
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }
            break;
        }
        gameMgr.SetGoods(jsonRecvGoodsData.goods);
        if (jsonRecvGoodsData.equipData != null)
        {
            gameMgr.SetEquipBox(jsonRecvGoodsData.equipData);
        }
        int iaccumcnt = 0;
        for (int i = 0; i < jsonRecvGoodsData.recvGoods.EBoxes.Length; i++)
        {
            iaccumcnt += jsonRecvGoodsData.recvGoods.EBoxes[i];
        }
        gameMgr.AddEquipBoxAccum(iaccumcnt);

        // Reads ItemCount1 and SubType1 from mailDataList[index] here, which must happen before
        // LoadMailData below replaces the list. Material types 3 and 13 add their points and show
        // an extra ItemCount entry in the result text.
        if (itemtype == 3)
        {
            gameMgr.AddReinPoint(DataMgr.Instance.mailDataList[index].ItemCount1);
            lblMailGetCon.text = StringMgr.Instance.GetItemCountTextAll(
                                                jsonRecvGoodsData.recvGoods,
                                                new SelroLin.ItemCount(
                                                    itemtype,
                                                    DataMgr.Instance.mailDataList[index].SubType1,
                                                    DataMgr.Instance.mailDataList[index].ItemCount1));
        }
        else if (itemtype == 13)
        {
            gameMgr.AddArtfPoint(DataMgr.Instance.mailDataList[index].ItemCount1);
            lblMailGetCon.text = StringMgr.Instance.GetItemCountTextAll(
                                                jsonRecvGoodsData.recvGoods,
                                                new SelroLin.ItemCount(
                                                    itemtype,
                                                    DataMgr.Instance.mailDataList[index].SubType1,
                                                    DataMgr.Instance.mailDataList[index].ItemCount1));
        }
        else
        {
            lblMailGetCon.text = StringMgr.Instance.GetItemCountTextAll(jsonRecvGoodsData.recvGoods);
        }

        svMailGet.ResetPosition();
        // Same rule as the claim-all path: the result list scrolls only if the label is taller
        // than the clip height minus 20.
        svMailGet.enabled = lblMailGetCon.height > panelMailGet.baseClipRegion.w - 20;

        if (jsonRecvGoodsData.mailDatas.items[0].ID < 0)
        {
            DataMgr.Instance.LoadMailData(null);
        }
        else
        {
            DataMgr.Instance.LoadMailData(jsonRecvGoodsData.mailDatas.items);
        }

        btnMailGetAll.IsEnabled = DataMgr.Instance.mailDataList.Count > 0;
        svMail.ResetPosition();
        yield return null;
        // Only these item types open the result popup; for other types the label is updated but no
        // popup is opened here.
        switch (itemtype)
        {
            case 14:        // スタミナパック
            case 15:        // 友情ポイントパック
            case 1:        // ゲームダイヤモンド
            case 5:        // ゲーム金貨
            case 9:        // ゴールド金貨
                gameUIMgr.OpenPopupMailGet();
                break;
        }
        ReInitMail();
        CoverMgr.CoverRelease();
        bMailLoading = false;
    }

    /// <summary>
    /// サーバから指定したメール情報を開封
    /// </summary>
    /// <returns></returns>
    IEnumerator SvPostRecvMailChar(int index, int charindex)
    {
        // Both the mail type check and the later request body read mailDataList[index] before any
        // reload, so index must still point at the mail the picker was opened for.
        int itemtype = DataMgr.Instance.mailDataList[index].ItemType1;
        bool berror = false;
        bool bdupchar = false;
        int icharcnt = 0;

        // キャラ以外で呼ばれた時
        if (itemtype != 16)
        {
            yield break;
        }

        // ネットワークチェック
        gameUIMgr.CheckNetwork();
        while (Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.5f);
        }
        // IDトークンの取得
        DataMgr.Instance.RefreshUserToken();
        while (DataMgr.Instance.iRefreshUserToken == -1)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.1f);
        }

        SelroLin.JsonCharMailGoodsData jsonRecvGoodsData = null;
        for (int i = 0; i <= I_RETRY; i++)
        {
            string strtoken = DataMgr.Instance.GetAccessToken();
            // トークンチェック
            if ((DataMgr.Instance.iRefreshUserToken != 0) || string.IsNullOrEmpty(strtoken))
            {
                Debug.Log(DataMgr.Instance.iRefreshUserToken);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"), -1, null, null);
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }

            // サーバから指定したメールを開封
            UnityWebRequest requesttotal = new UnityWebRequest("https://game-server.example/api/v1/data/mail/recvchar", "POST");
            // The body carries both the mail ID and the chosen character's ID from
            // charDataList[charindex].
            requesttotal.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(new SelroLin.jIdLvBody(DataMgr.Instance.mailDataList[index].ID, DataMgr.Instance.charDataList[charindex].ID))));
            requesttotal.downloadHandler = new DownloadHandlerBuffer();
            requesttotal.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
            requesttotal.SetRequestHeader("Access-Token", strtoken);
            requesttotal.SetRequestHeader("Content-Type", "application/json");
            yield return requesttotal.Send();
            if (!requesttotal.isDone || requesttotal.isError || string.IsNullOrEmpty(requesttotal.downloadHandler.text))
            {
                Debug.Log("Error: RecvDataFromServer");
                requesttotal.Dispose();
                if (i < I_RETRY)
                {
                    continue;
                }
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_network"), -1, null, null);
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }
            string strResult = requesttotal.downloadHandler.text.Trim();
            requesttotal.Dispose();

            // デシリアライズ処理
            SelroLin.ReqError errorcode = null;
            try
            {
                errorcode = JsonUtility.FromJson<SelroLin.ReqError>(strResult);
            }
            catch
            {
            }
            if (errorcode != null)
            {
                // エラーコードチェック
                if (errorcode.errors != null && errorcode.errors.code != 0)
                {
                    switch (errorcode.errors.code)
                    {
                        case 4:        // トークンチェックエラー
                            SignOut();
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
                            CoverMgr.CoverRelease();
                            yield break;
                        case 9:        // メール情報取得失敗
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_nomail"), -1, null, null);
                            CoverMgr.CoverRelease();
                            bMailLoading = false;
                            yield break;
                        case 10:        // メール開封済み
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_readmail"), -1, null, null);
                            CoverMgr.CoverRelease();
                            bMailLoading = false;
                            yield break;
                        default:
                            if (i < I_RETRY)
                            {
                                continue;
                            }
                            Debug.Log(strResult);
                            berror = true;
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null, null);
                            break;
                    }
                }
            }
            if (berror)
            {
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }

            try
            {
                jsonRecvGoodsData = JsonUtility.FromJson<SelroLin.JsonCharMailGoodsData>(strResult);
            }
            catch (Exception e)
            {
                Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
                if (i < I_RETRY)
                {
                    continue;
                }
                Debug.Log(strResult);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invalidrequest"), -1, null, null);
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }
            if ((jsonRecvGoodsData == null) || (jsonRecvGoodsData.recvGoods == null) || 
                (jsonRecvGoodsData.goods == null) || (jsonRecvGoodsData.mailDatas == null) || (jsonRecvGoodsData.mailDatas.items == null) || (jsonRecvGoodsData.mailDatas.items.Length <= 0))
            {
                if (i < I_RETRY)
                {
                    continue;
                }
                Debug.Log(strResult);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invaliddata"), -1, null, null);
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }
            break;
        }
        // The server reports whether the character is new; bdupchar is its inverse and is passed
        // on to PostCharGet.
        bdupchar = !jsonRecvGoodsData.isNewChar;
        icharcnt = jsonRecvGoodsData.charData.CharCount;
        // Only a new character copies the server's stats into the local entry. A duplicate keeps
        // its local fields, and its count goes to PostCharGet through icharcnt.
        if (!bdupchar)
        {
            // 内部データの更新（星が変化しない時がある）
            DataMgr.Instance.charDataList[charindex].ReinStep      = jsonRecvGoodsData.charData.ReinStep;
            DataMgr.Instance.charDataList[charindex].CurStar       = jsonRecvGoodsData.charData.CurStar;
            DataMgr.Instance.charDataList[charindex].CharCount     = jsonRecvGoodsData.charData.CharCount;
            DataMgr.Instance.charDataList[charindex].PasvLevel     = jsonRecvGoodsData.charData.PasvLevel;
            DataMgr.Instance.charDataList[charindex].ActvLevel     = jsonRecvGoodsData.charData.ActvLevel;
            DataMgr.Instance.charDataList[charindex].KanoLevel     = jsonRecvGoodsData.charData.KanoLevel;
            DataMgr.Instance.charDataList[charindex].arAbilLevel[0] = jsonRecvGoodsData.charData.AbilLevel1;
            DataMgr.Instance.charDataList[charindex].arAbilLevel[1] = jsonRecvGoodsData.charData.AbilLevel2;
            DataMgr.Instance.charDataList[charindex].arAbilLevel[2] = jsonRecvGoodsData.charData.AbilLevel3;
            DataMgr.Instance.charDataList[charindex].arAbilLevel[3] = jsonRecvGoodsData.charData.AbilLevel4;
            DataMgr.Instance.charDataList[charindex].arAbilLevel[4] = jsonRecvGoodsData.charData.AbilLevel5;
            DataMgr.Instance.charDataList[charindex].arEquipLevel[0] = jsonRecvGoodsData.charData.EquipLevel1;
            DataMgr.Instance.charDataList[charindex].arEquipLevel[1] = jsonRecvGoodsData.charData.EquipLevel2;
            DataMgr.Instance.charDataList[charindex].arEquipLevel[2] = jsonRecvGoodsData.charData.EquipLevel3;
            DataMgr.Instance.charDataList[charindex].arEquipLevel[3] = jsonRecvGoodsData.charData.EquipLevel4;
        }

        // Character claims apply goods only; unlike the other claim paths, they do not touch
        // equipment boxes or material points.
        gameMgr.SetGoods(jsonRecvGoodsData.goods);

        if (jsonRecvGoodsData.mailDatas.items[0].ID < 0)
        {
            DataMgr.Instance.LoadMailData(null);
        }
        else
        {
            DataMgr.Instance.LoadMailData(jsonRecvGoodsData.mailDatas.items);
        }

        btnMailGetAll.IsEnabled = DataMgr.Instance.mailDataList.Count > 0;
        svMail.ResetPosition();
        yield return null;
        ReInitMail();
        // The character result is handed to charMgr only after the mail slots have been refreshed,
        // with a delay argument of 0.
        charMgr.PostCharGet(bdupchar, charindex, icharcnt, 0f);
        CoverMgr.CoverRelease();
        bMailLoading = false;
    }

    /// <summary>
    /// サーバから指定したメール情報を開封
    /// </summary>
    /// <returns></returns>
    IEnumerator SvPostRecvMailCharSet(int index, int charindex)
    {
        // Same structure as SvPostRecvMailChar, but for type 17 mails and a different endpoint.
        int itemtype = DataMgr.Instance.mailDataList[index].ItemType1;
        bool berror = false;
        bool bdupchar = false;
        int icharcnt = 0;

        // 確定キャラセット以外で呼ばれた時
        if (itemtype != 17)
        {
            yield break;
        }

        // ネットワークチェック
        gameUIMgr.CheckNetwork();
        while (Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.5f);
        }
        // IDトークンの取得
        DataMgr.Instance.RefreshUserToken();
        while (DataMgr.Instance.iRefreshUserToken == -1)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.1f);
        }

        SelroLin.JsonCharMailGoodsData jsonRecvGoodsData = null;
        for (int i = 0; i <= I_RETRY; i++)
        {
            string strtoken = DataMgr.Instance.GetAccessToken();
            // トークンチェック
            if ((DataMgr.Instance.iRefreshUserToken != 0) || string.IsNullOrEmpty(strtoken))
            {
                Debug.Log(DataMgr.Instance.iRefreshUserToken);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"), -1, null, null);
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }

            // サーバから指定したメールを開封
            UnityWebRequest requesttotal = new UnityWebRequest("https://game-server.example/api/v1/data/mail/recvcharset", "POST");
            requesttotal.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(new SelroLin.jIdLvBody(DataMgr.Instance.mailDataList[index].ID, DataMgr.Instance.charDataList[charindex].ID))));
            requesttotal.downloadHandler = new DownloadHandlerBuffer();
            requesttotal.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
            requesttotal.SetRequestHeader("Access-Token", strtoken);
            requesttotal.SetRequestHeader("Content-Type", "application/json");
            yield return requesttotal.Send();
            if (!requesttotal.isDone || requesttotal.isError || string.IsNullOrEmpty(requesttotal.downloadHandler.text))
            {
                Debug.Log("Error: RecvDataFromServer");
                requesttotal.Dispose();
                if (i < I_RETRY)
                {
                    continue;
                }
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_network"), -1, null, null);
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }
            string strResult = requesttotal.downloadHandler.text.Trim();
            requesttotal.Dispose();

            // デシリアライズ処理
            SelroLin.ReqError errorcode = null;
            try
            {
                errorcode = JsonUtility.FromJson<SelroLin.ReqError>(strResult);
            }
            catch
            {
            }
            if (errorcode != null)
            {
                // エラーコードチェック
                if (errorcode.errors != null && errorcode.errors.code != 0)
                {
                    switch (errorcode.errors.code)
                    {
                        case 4:        // トークンチェックエラー
                            SignOut();
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1, LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);
                            CoverMgr.CoverRelease();
                            yield break;
                        case 9:        // メール情報取得失敗
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_nomail"), -1, null, null);
                            CoverMgr.CoverRelease();
                            bMailLoading = false;
                            yield break;
                        case 10:        // メール開封済み
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_readmail"), -1, null, null);
                            CoverMgr.CoverRelease();
                            bMailLoading = false;
                            yield break;
                        default:
                            if (i < I_RETRY)
                            {
                                continue;
                            }
                            Debug.Log(strResult);
                            berror = true;
                            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1, null, null);
                            break;
                    }
                }
            }
            if (berror)
            {
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }

            try
            {
                jsonRecvGoodsData = JsonUtility.FromJson<SelroLin.JsonCharMailGoodsData>(strResult);
            }
            catch (Exception e)
            {
                Debug.Log("ERROR JSON PARSE: " + e.StackTrace);
                if (i < I_RETRY)
                {
                    continue;
                }
                Debug.Log(strResult);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invalidrequest"), -1, null, null);
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }
            if ((jsonRecvGoodsData == null) || (jsonRecvGoodsData.recvGoods == null) || 
                (jsonRecvGoodsData.goods == null) || (jsonRecvGoodsData.mailDatas == null) || (jsonRecvGoodsData.mailDatas.items == null) || (jsonRecvGoodsData.mailDatas.items.Length <= 0))
            {
                if (i < I_RETRY)
                {
                    continue;
                }
                Debug.Log(strResult);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invaliddata"), -1, null, null);
                CoverMgr.CoverRelease();
                bMailLoading = false;
                yield break;
            }
            break;
        }
        // As in the type 16 path, local character data is overwritten only when the server marks
        // the character as new.
        bdupchar = !jsonRecvGoodsData.isNewChar;
        icharcnt = jsonRecvGoodsData.charData.CharCount;
        if (!bdupchar)
        {
            // 内部データの更新（星が変化しない時がある）
            DataMgr.Instance.charDataList[charindex].ReinStep = jsonRecvGoodsData.charData.ReinStep;
            DataMgr.Instance.charDataList[charindex].CurStar = jsonRecvGoodsData.charData.CurStar;
            DataMgr.Instance.charDataList[charindex].CharCount = jsonRecvGoodsData.charData.CharCount;
            DataMgr.Instance.charDataList[charindex].PasvLevel = jsonRecvGoodsData.charData.PasvLevel;
            DataMgr.Instance.charDataList[charindex].ActvLevel = jsonRecvGoodsData.charData.ActvLevel;
            DataMgr.Instance.charDataList[charindex].KanoLevel = jsonRecvGoodsData.charData.KanoLevel;
            DataMgr.Instance.charDataList[charindex].arAbilLevel[0] = jsonRecvGoodsData.charData.AbilLevel1;
            DataMgr.Instance.charDataList[charindex].arAbilLevel[1] = jsonRecvGoodsData.charData.AbilLevel2;
            DataMgr.Instance.charDataList[charindex].arAbilLevel[2] = jsonRecvGoodsData.charData.AbilLevel3;
            DataMgr.Instance.charDataList[charindex].arAbilLevel[3] = jsonRecvGoodsData.charData.AbilLevel4;
            DataMgr.Instance.charDataList[charindex].arAbilLevel[4] = jsonRecvGoodsData.charData.AbilLevel5;
            DataMgr.Instance.charDataList[charindex].arEquipLevel[0] = jsonRecvGoodsData.charData.EquipLevel1;
            DataMgr.Instance.charDataList[charindex].arEquipLevel[1] = jsonRecvGoodsData.charData.EquipLevel2;
            DataMgr.Instance.charDataList[charindex].arEquipLevel[2] = jsonRecvGoodsData.charData.EquipLevel3;
            DataMgr.Instance.charDataList[charindex].arEquipLevel[3] = jsonRecvGoodsData.charData.EquipLevel4;
        }

        gameMgr.SetGoods(jsonRecvGoodsData.goods);

        if (jsonRecvGoodsData.mailDatas.items[0].ID < 0)
        {
            DataMgr.Instance.LoadMailData(null);
        }
        else
        {
            DataMgr.Instance.LoadMailData(jsonRecvGoodsData.mailDatas.items);
        }

        btnMailGetAll.IsEnabled = DataMgr.Instance.mailDataList.Count > 0;
        svMail.ResetPosition();
        yield return null;
        ReInitMail();
        charMgr.PostCharGet(bdupchar, charindex, icharcnt, 0f);
        CoverMgr.CoverRelease();
        bMailLoading = false;
    }

    //==========================================
    // フロントエンド処理
    //==========================================

    /// <summary>
    /// サーバから全ての受信できるメールを開封
    /// </summary>
    public void GetMailItemAll()
    {
        // Entry point for claim-all; follows the same guard, flag and cover steps as LoadMail
        // before starting SvGetRecvMailAll.
        if (IsLoading())
        {
            return;
        }
        // ネットワークチェック
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"), -1, null, null);
            return;
        }
        bMailLoading = true;
        CoverMgr.CoverHold();
        StartCoroutine(SvGetRecvMailAll());
    }

    /// <summary>
    /// サーバから指定したメール情報を開封
    /// </summary>
    public void GetMailItem(int index)
    {
        if (IsLoading())
        {
            return;
        }

        // Indices outside the current mail list are ignored, since a slot can be pressed while it
        // shows the empty state.
        if (index < 0 || index >= DataMgr.Instance.mailDataList.Count)
        {
            return;
        }

        // ネットワークチェック
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"), -1, null, null);
            return;
        }
        // Type 16 mails do not start a request here: the index is remembered and the picker opens
        // with the grade from SubType1, and the loading flag is set only when OK is pressed.
        if (DataMgr.Instance.mailDataList[index].ItemType1 == 16)        // キャラ
        {
            iMailIndex = index;
            OpenCharSel(DataMgr.Instance.mailDataList[index].SubType1);
            return;
        }
        // Type 17 mails open the picker with the ID list in ItemSrc1 instead of a grade.
        if (DataMgr.Instance.mailDataList[index].ItemType1 == 17)        // 確定キャラセット
        {
            iMailIndex = index;
            OpenCharSel(DataMgr.Instance.mailDataList[index].ItemSrc1);
            return;
        }
        bMailLoading = true;
        CoverMgr.CoverHold();
        StartCoroutine(SvPostRecvMail(index));
    }

    //==========================================
    // キャラ選択
    //==========================================

    /// <summary>
    /// 選択肢表示
    /// </summary>
    /// <param name="igrade">星0は全てから、星1~星5はそれぞれ</param>
    public void OpenCharSel(int igrade)
    {
        // The picker opens and the mail popup closes, with a flag set so that leaving the picker
        // can return to the mail popup.
        gameUIMgr.OpenPopupCharSel();
        gameUIMgr.ClosePopupMailOnly();
        gameUIMgr.SetReturnMail(true);

        // The first call sets up the grid and builds every star bucket, and each cell gets this
        // manager, the sound and the character icon atlas.
        if (!bInitCharSel) {
            bInitCharSel = true;        // 最初のみ、データ取得
            rgridCharSel.InitData(null);
            for(int i = 0; i < rgridCharSel.CellListData.Length; i++) {
                CharSelItem item = rgridCharSel.CellListData[i] as CharSelItem;
                item.SetMailMgr(this);
                item.SetSound(asCommon);
                item.SetAtlas(atlasCharIcon);
            }
            CreateCharSelDatas();
        }

        // Skips rebuilding only when the same grade is requested again and the grid still holds
        // grade content; after the string overload, bMailCharGrade is false and the grid is
        // rebuilt.
        if ((iSelectedGrade != igrade) || !bMailCharGrade)        // 選択したキャラが同じだったら、何もしない
        {
            // 全クリア
            if (igrade <= 0)
            {
                iSelectedGrade = -1;
                bMailCharGrade = true;        // レアリティを含む
                rgridCharSel.ClearItem(true);
                btnCharSel.IsEnabled = false;
                svCharSel.ResetPosition();
                svCharSel.enabled = false;
                return;
            }

            // レアリティを含む
            iSelectedGrade = igrade;
            bMailCharGrade = true;

            // 作成キャラリストをやめて、キャラデータを持つ（トータルなので）
            rgridCharSel.ClearItem();        // 初期化
            // Grades map to buckets as grade minus one, so valid grades are 1 to 6; grade 3 shows
            // arWCharSelData[2].
            rgridCharSel.AddItem(arWCharSelData[igrade - 1], true);
            btnCharSel.IsEnabled = false;        // ボタン有効か無効かの初期化
            svCharSel.ResetPosition();
            // Scrolling turns on only above 15 entries, which is one screen of 3 by 5 cells;
            // exactly 15 stays fixed.
            svCharSel.enabled = arWCharSelData[igrade - 1].Length > 15;        // 15個以下なら、初期位置から移動できない（3×5分）
        }
    }

    /// <summary>
    /// 選択肢表示
    /// </summary>
    /// <param name="stridlist">,区切りのリスト</param>
    public void OpenCharSel(string stridlist)
    {
        // Cleared first so the next call to the grade overload always rebuilds the grid.
        bMailCharGrade = false;

        gameUIMgr.OpenPopupCharSel();
        gameUIMgr.ClosePopupMailOnly();
        gameUIMgr.SetReturnMail(true);

        if (!bInitCharSel)
        {
            bInitCharSel = true;        // 最初のみ、データ取得
            rgridCharSel.InitData(null);
            for (int i = 0; i < rgridCharSel.CellListData.Length; i++)
            {
                CharSelItem item = rgridCharSel.CellListData[i] as CharSelItem;
                item.SetMailMgr(this);
                item.SetSound(asCommon);
                item.SetAtlas(atlasCharIcon);
            }
            CreateCharSelDatas();
        }

        btnCharSel.IsEnabled = false;        // ボタン有効か無効かの初期化
        // A null or empty list leaves an empty grid with OK disabled.
        if (string.IsNullOrEmpty(stridlist))
        {
            rgridCharSel.ClearItem(true);        // 初期化
            return;
        }
        try
        {
            rgridCharSel.ClearItem();        // 初期化

            // int配列に変換
            string[] stridarray = stridlist.Split(',');
            // Parses each comma-separated piece as an integer. "12,34" gives [12, 34], while a
            // piece such as "12a" makes int.Parse throw, which the catch below handles.
            int[] iidarray = Array.ConvertAll(stridarray,int.Parse);
            for (int i = 0; i < iidarray.Length; i++)
            {
                int iindex = DataMgr.Instance.CharIDToIndex(iidarray[i]);
                // IDs with no matching character are skipped instead of failing the whole list.
                if (iindex < 0 || iindex >= DataMgr.Instance.charDataList.Length)
                {
                    continue;
                }
                // Finds the prebuilt entry through the character's star bucket and its position
                // there. A three-star character stored at position 4 of its bucket is
                // arWCharSelData[2][4].
                rgridCharSel.AddItem(arWCharSelData[DataMgr.Instance.charDataList[iindex].BaseStar - 1][arISubSelIndex[iindex]], true);
            }
            // The grid redraws all cells once after adding every entry, not after each one.
            rgridCharSel.UpdateAllCellData();
            svCharSel.ResetPosition();
            svCharSel.enabled = rgridCharSel.DataList.Count > 15;        // 15個以下なら、初期位置から移動できない（3×5分）
        }
        catch
        {
            // Any parse or lookup exception resets the picker to the same empty, disabled state as
            // grade 0.
            iSelectedGrade = -1;
            bMailCharGrade = true;        // レアリティを含む
            rgridCharSel.ClearItem(true);
            btnCharSel.IsEnabled = false;
            svCharSel.ResetPosition();
            svCharSel.enabled = false;
            return;
        }

    }

    /// <summary>
    /// Clears any highlight and returns to the mail popup without sending a request; iMailIndex is
    /// left as it was.
    /// </summary>
    public void OnCloseCharSel()
    {
        btnCharSel.IsEnabled = false;
        // The previous entry's display is switched back and its cell redrawn before the selection
        // is cleared.
        if (iSelectedChar >= 0)
        {
            SelroLin.rItemSelData item = rgridCharSel.DataList[iSelectedChar] as SelroLin.rItemSelData;
            item.ChangeInfo(false);        // 表示情報切り替え
            rgridCharSel.UpdateCellData(iSelectedChar);
        }
        iSelectedChar = -1;
        gameUIMgr.OpenPopupMailOnly();
    }

    /// <summary>
    /// サプキャラ選択肢を事前に作成しておく
    /// </summary>
    private void CreateCharSelDatas()
    {
        // Six buckets, one per BaseStar from 1 to 6; a BaseStar outside that range makes the index
        // below throw.
        List<SelroLin.rItemSelData>[] arListItem = new List<SelroLin.rItemSelData>[6];
        arISubSelIndex = new int[DataMgr.Instance.charDataList.Length];

        for (int i = 0; i < 6; i++) {
            arListItem[i] = new List<SelroLin.rItemSelData>();
        }
        // キャラごとの星を取り出し、星ごとに素材選択肢を作成、同時に星素材キャラインデックスのテーブルを作る
        for (int i = 0; i < DataMgr.Instance.charDataList.Length; i++) {
            int istar = DataMgr.Instance.charDataList[i].BaseStar;        // 星を取得
            arListItem[istar - 1].Add(new SelroLin.rItemSelData(i, istar, DataMgr.Instance.charDataList[i].Path, false, false));
            arISubSelIndex[i] = arListItem[istar - 1].Count - 1;
        }
        // The lists become fixed arrays, so OpenCharSel can index them directly and reuse the same
        // entries on every opening.
        arWCharSelData = new SelroLin.rItemSelData[6][];
        for (int i = 0; i < 6;  i++) {
            arWCharSelData[i] = arListItem[i].ToArray();
        }
    }

    public void CharSelected(int index)
    {
        // Indices outside the grid's current data are ignored.
        if (index < 0 || index >= rgridCharSel.DataList.Count)
        {
            return;
        }
        // Only one entry is highlighted at a time, so the previous selection is switched back
        // before the new one is switched on.
        if (iSelectedChar >= 0)
        {
            SelroLin.rItemSelData item = rgridCharSel.DataList[iSelectedChar] as SelroLin.rItemSelData;
            item.ChangeInfo(false);        // 表示情報切り替え
            rgridCharSel.UpdateCellData(iSelectedChar);
        }
        iSelectedChar = index;
        SelroLin.rItemSelData item2 = rgridCharSel.DataList[index] as SelroLin.rItemSelData;
        item2.ChangeInfo(true);        // 表示情報切り替え
        rgridCharSel.UpdateCellData(index);
        // OK becomes usable only once a character is highlighted.
        btnCharSel.IsEnabled = true;

        // Pressing a character also opens its info view with the picker hidden, and the flag set
        // here lets the info view return to the picker.
        gameUIMgr.SetReturnCharSel(true);        // キャラ情報の表示は戻るおそう
        charMgr.BtnCharInfoLv1PpPressed(item2.ItemIndex);
        gameUIMgr.ClosePopupCharSelOnly();
    }

    public void BtnCharSelOKPressed()
    {
        // Without a highlighted character there is nothing to send.
        if ((iSelectedChar < 0))
        {
            return;
        }
        // 処理中止
        if (bMailLoading)
        {
            return;
        }

        // ネットワークチェック
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"), -1, null, null);
            return;
        }

        // The flag and cover are set here, not in GetMailItem, because character mails only reach
        // the server from this button.
        bMailLoading = true;
        CoverMgr.CoverHold();
        // The saved mail's type decides the endpoint: 16 sends a single-character claim and 17 a
        // character-set claim. The grid entry's ItemIndex is passed as the character index into
        // charDataList.
        if (DataMgr.Instance.mailDataList[iMailIndex].ItemType1 == 16)        // キャラ
        {
            SelroLin.rItemSelData item = rgridCharSel.DataList[iSelectedChar] as SelroLin.rItemSelData;
            StartCoroutine(SvPostRecvMailChar(iMailIndex, item.ItemIndex));
        }
        else if (DataMgr.Instance.mailDataList[iMailIndex].ItemType1 == 17)        // 確定キャラセット
        {
            SelroLin.rItemSelData item = rgridCharSel.DataList[iSelectedChar] as SelroLin.rItemSelData;
            StartCoroutine(SvPostRecvMailCharSet(iMailIndex, item.ItemIndex));
        }
        // The picker closes right away while the coroutine keeps running behind the cover.
        gameUIMgr.ClosePopupCharSel();
    }
    /// <summary>
    /// Both badge objects follow the same rule: visible while at least one mail remains.
    /// </summary>
    private void SetBadge()
    {
        goBadge.SetActive(DataMgr.Instance.mailDataList.Count > 0);
        goBadgeIndex.SetActive(goBadge.activeSelf);
    }

    //==========================================
    // Firebase処理
    //==========================================

    /// <summary>
    /// サインアウト
    /// </summary>
    private void SignOut()
    {
        // Signs out of Firebase when an auth instance exists, and resets the stored preferences in
        // either case.
        FirebaseAuth auth = FirebaseAuth.DefaultInstance;
        if (auth != null)
        {
            auth.SignOut();
        }
        Global.ResetPrefs();
    }
}
