/*
 * Runs the quest list: one UI row (QuestItem) and one timer object (QuestItemgr) for each entry of
 * DataMgr.Instance.questDataList, with each quest's scaled reward, level-up prices and cycle time
 * cached in parallel arrays indexed the same way as that list. Level-up buttons compare gold
 * against the cached prices, and LvUpQuest then changes the quest data, saves it through
 * connectDBMgr and recomputes the caches; the ReInit* methods rebuild the caches when reward,
 * price or time modifiers or the gold balance change. DecreaseTime grants offline progress, a
 * coroutine completes a random unlocked quest on an interval, and the auto-reward upgrade is
 * bought either locally with gold or with diamonds through a server request with retries.
 * DecreaseTime can run before Start: the remaining times it computes are kept in fRemainTimeList
 * until CreateItems applies them. bLoading is shared as a re-entry guard by the button handlers
 * and the purchase coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using ScottGarland;

public class QuestMgr : MonoBehaviour
{
    /// <summary>
    /// Retry bound for the server loop, which runs iretry from 0 through I_RETRY inclusive, so a
    /// request is tried at most four times.
    /// </summary>
    protected const int I_RETRY = 3;

    [Header("Manager Component")]
    [SerializeField] protected ConnectDBMgr connectDBMgr;
    [SerializeField] protected GameUIMgr gameUIMgr;
    [SerializeField] protected GameMgr gameMgr;
    [SerializeField] protected CharMgr charMgr;
    [SerializeField] protected ShopMgr shopMgr;
    /// <summary>
    /// Set by ResetItems through SetMoveToFirst and consumed by CheckMoveToFirst, which scrolls the
    /// list back to its start one frame later.
    /// </summary>
    protected bool bMoveToFirst = false;

    [Space(5.0f)]
    [Header("Quest Sound")]
    [SerializeField] protected AudioSource asCommon;
    [SerializeField] protected AudioSource asLvUp;
    [SerializeField] protected AudioSource asReward;

    [Space(5.0f)]
    [Header("Quest UI")]
    [SerializeField] protected UISprite sprQuestAuto;
    [SerializeField] protected UILabel lblQuestAuto;
    [SerializeField] protected UILabel lblQuestAutoDia;
    [SerializeField] protected UILabel lblQuestAutoGold;
    [SerializeField] protected UITable tblQuestAutoDia;
    [SerializeField] protected UITable tblQuestAutoGold;
    [SerializeField] protected UIButtonIV btnQuestAutoDia;
    [SerializeField] protected UIButtonIV btnQuestAutoGold;
    [SerializeField] protected UILabel lblAutoQuest;

    [Space(5.0f)]
    [Header("Quest Item UI")]
    [SerializeField] protected GameObject prfQuestItem;
    [SerializeField] protected GameObject prfQuestItemgr;

    [SerializeField] protected UITable tblQuest;
    [SerializeField] protected UIScrollView svQuest;
    [SerializeField] protected Transform trfEmptyItem;

    /// <summary>
    /// Parallel arrays, all sized to questDataList.Length in CreateItems; index i in every one of
    /// them refers to questDataList[i].
    /// </summary>
    protected QuestItem[]       questItemList;
    protected QuestItemgr[]     questItemgrList;
    /// <summary>
    /// CurReward of each quest multiplied by the QGoldMgr total percent; the sum of all entries is
    /// kept in DataMgr.Instance.biCurQuestGold.
    /// </summary>
    protected BigInteger[]      biCurRewardList;
    /// <summary>
    /// Single-level price, which is CurPrice scaled by the QPriceMgr decrease percent and raised to
    /// 1 when it comes out zero.
    /// </summary>
    protected BigInteger[]      biPriceList;
    /// <summary>
    /// Multi-level prices start at 0 and are recomputed only for rows whose multi-level panel is
    /// open (GetMultiOpen); otherwise they keep their last value.
    /// </summary>
    protected BigInteger[]      biPrice10List;
    protected BigInteger[]      biPrice100List;
    protected BigInteger[]      biPriceMaxList;

    /// <summary>
    /// Stays null unless DecreaseTime runs before the rows exist; it then holds each quest's
    /// remaining seconds for CreateItems to apply, and is emptied afterwards.
    /// </summary>
    protected List<float>       fRemainTimeList = null;
    /// <summary>
    /// Seconds per reward cycle for each quest, never below 1.
    /// </summary>
    protected float[]           fQuestTimeList;

    protected int               iCurAdsLevelUp = 0;

    /// <summary>
    /// True from Awake until Start finishes, and raised by the purchase and level-up handlers while
    /// they work; while it is true those handlers return at once.
    /// </summary>
    protected bool              bLoading = true;
    /// <summary>
    /// -1 until CreateItems runs, then one past the last quest with Level &gt; 0 (0 when none has).
    /// Levels 5, 3, 0, 0 give 2. It bounds QCompRandom and the auto-upgrade purchases.
    /// </summary>
    protected int               iNewItemIndex = -1;
    /// <summary>
    /// Quest index that is passed on when a character is assigned to a quest.
    /// </summary>
    protected int               iCurQuest = -1;
    protected int               iCurChar = -1;
    /// <summary>
    /// Character index kept between the confirmation popup and ActionSetQuest, which reads it when
    /// the player accepts.
    /// </summary>
    protected int               iTempChar = -1;

    /// <summary>
    /// Index of the character row whose menu is open, or -1 when none is open.
    /// </summary>
    protected int               iCurCharMenu = -1;
    protected QuestCharItem[]   questCharItemList;
    protected GameObject[]      goEmptyCharItemList;

    /// <summary>
    /// Gold granted by the last DecreaseTime call, shown through GetOfflineQuest; it is 0 when
    /// network time is unavailable.
    /// </summary>
    protected BigInteger        biOfflineQuest = 0;

    /// <summary>
    /// Makes sure SetAutoQComp starts the auto-completion coroutine at most once, because the flag
    /// is never cleared.
    /// </summary>
    protected bool              bAutoQComp = false;

    private UIAtlas             atlasQuestIcon;


    void Awake()
    {
        // Raised early so the purchase and level-up handlers ignore input until Start has built
        // the rows.
        bLoading = true;
    }

    void Start()
    {
        // The atlas must be loaded first because CreateItems hands atlasQuestIcon to every row.
        // SetAutoQComp comes after CreateItems because QCompRandom indexes questItemgrList.
        LoadAssetQuestIcon();
        CreateItems();
        SetQuestAuto();

        SetAutoQComp();

        Localization();

        // Input is accepted only once every step above is done.
        bLoading = false;
    }

    public void Localization()
    {
        lblAutoQuest.text = LocalizationText.GetText("quest_autorun");
    }

    public void LoadAssetQuestIcon()
    {
        // Cached for CreateItems, which passes it to each row's SetIcon; ResetItems relies on the
        // rows already holding it.
        atlasQuestIcon                  = DataMgr.Instance.GetAtlasQuestIcon();
        sprQuestAuto.atlas              = atlasQuestIcon;
    }

    //Offline
    public void DecreaseTime(long totalsec)
    {
        // Without network time no offline reward is given and the displayed offline gold is zero.
        if (!TimeUtils.IsNetworkTime())
        {
            biOfflineQuest = 0;
            return;
        }

        // Offline time is capped at 172800 seconds (48 hours).
        if (totalsec > 172800)
        {
            totalsec = 172800;
        }

        BigInteger biResultReward = new BigInteger(0);

        // A negative index means CreateItems has not run yet: values then come straight from the
        // data, and the results are stored in fRemainTimeList instead of in timers.
        int tempNewItemIndex = iNewItemIndex;

        if (tempNewItemIndex < 0)
        {
            fRemainTimeList = new List<float>();
        }

        // The loop stops at the first quest below level 1, so only the leading run of unlocked
        // quests earns offline gold.
        for (int i = 0; i < DataMgr.Instance.questDataList.Length; i++)
        {
            if (DataMgr.Instance.questDataList[i].Level < 1)
            {
                break;
            }

            // Each quest is credited with the full elapsed time on its own.
            float fRemainSec = totalsec;
            int iRewardCnt = 0;
            float fRemainTime = 0.0f;

            float fResultTime = 0.0f;
            float fCurQTime = 0.0f;
            BigInteger biLocalReward = 0;

            // Before the rows exist, the quest is treated as if a full cycle were still left. This
            // cycle time is not raised to the 1-second floor that fQuestTimeList uses.
            if (tempNewItemIndex < 0)
            {
                fCurQTime = DataMgr.Instance.questDataList[i].RewardTime * Singleton<QTimeMgr>.Instance.GetDecPercent();
                biLocalReward = BigInteger.MultiplyFloat(DataMgr.Instance.questDataList[i].CurReward, Singleton<QGoldMgr>.Instance.GetTotalPercent());
                fResultTime = fCurQTime;
            }
            else
            {
                // After the rows exist, the cached cycle time and reward are used, together with
                // the timer's actual remaining time.
                fCurQTime = fQuestTimeList[i];
                biLocalReward = biCurRewardList[i];
                fResultTime = questItemgrList[i].GetRemainTime();
            }

            // The elapsed time ends inside the current cycle, so no reward is paid and the
            // remaining time only shrinks.
            if (fRemainSec <= fResultTime)
            {
                fRemainTime = fResultTime - fRemainSec;
            }
            else
            {
                // Auto quests finish the current cycle and then every whole cycle that fits; the
                // leftover sets the new remaining time. With 10 s left, a 30 s cycle and 75 s
                // elapsed: 65 s are left over, giving 2 whole cycles plus the finished one, so 3
                // rewards and 30-(65-60)=25 s remaining.
                if (DataMgr.Instance.questDataList[i].AutoReward)
                {
                    fRemainSec -= fResultTime;
                    iRewardCnt = (int)(fRemainSec / fCurQTime);
                    fRemainTime = fCurQTime - (fRemainSec - iRewardCnt * fCurQTime);
                    ++iRewardCnt;
                    biResultReward += biLocalReward * iRewardCnt;
                }
                else
                {
                    // A quest without auto reward pays once for the cycle that finished, and its
                    // timer is left at zero.
                    fRemainTime = 0.0f;
                    biResultReward += biLocalReward;
                }
            }

            // The result goes to the pending list before the rows exist, or straight into the
            // quest's timer afterwards.
            if (tempNewItemIndex < 0)
            {
                fRemainTimeList.Add(fRemainTime);
            }
            else
            {
                questItemgrList[i].SetRemainTime(fRemainTime);
            }
        }

        // All quests' gold is added in one call and kept for the offline summary.
        gameMgr.AddGold(biResultReward);
        biOfflineQuest = biResultReward;
    }

    public string GetOfflineQuest()
    {
        // Formatted with the BigInteger display formatting that the rows also use.
        return biOfflineQuest.ToStringFormat();
    }

    public void GetTimeReward(int index)
    {
        // Pays the cached scaled reward of one quest; QCompRandom uses this after resetting the
        // timer.
        gameMgr.AddGold(biCurRewardList[index]);
    }

    public void QuestIconPressed(int index)
    {
        // Restarts this quest's timer; no gold is paid here.
        questItemgrList[index].ResetTime();
    }

    public bool IsAvailGetReward(int index)
    {
        // Rejects a negative index, a list that is not built yet, an index past the end or a
        // missing row, and otherwise reports the row's reward-button state.
        if (index < 0 ||
            questItemList == null ||
            index >= questItemList.Length ||
            questItemList[index] == null)
        {
            return false;
        }

        return questItemList[index].GetBtnReward();
    }

    public void SetAutoQComp()
    {
        // Starts only when QCompMgr reports a positive interval; calling this again after the
        // coroutine is running does nothing.
        if(Singleton<QCompMgr>.Instance.GetTotalTime() > 0 && !bAutoQComp)
        {
            bAutoQComp = true;

            StartCoroutine(CheckAutoQComp());
        }
    }

    protected IEnumerator CheckAutoQComp()
    {
        // Counts down in real-time seconds, which Time.timeScale does not affect. When the count
        // reaches zero the interval is read again, so changes to QCompMgr apply from the next
        // round; with an interval of 5, a random quest completes every 5 seconds.
        int itick = Singleton<QCompMgr>.Instance.GetTotalTime();

        while (true)
        {
            yield return new WaitForSecondsRealtime(1.0f);
            --itick;

            if(itick <= 0)
            {
                itick = Singleton<QCompMgr>.Instance.GetTotalTime();
                QCompRandom();
            }
        }
    }

    protected void QCompRandom()
    {
        // The integer Random.Range excludes its upper bound, so the index falls in
        // 0..iNewItemIndex-1 and only unlocked quests are picked.
        int index = UnityEngine.Random.Range(0, iNewItemIndex);

        questItemgrList[index].ResetTime();
        GetTimeReward(index);
    }

    /* Quest Item UI */

    protected void CreateItems()
    {
        // Every cache array is allocated here with the quest count; later ReInit* methods assume
        // these arrays exist.
        questItemList       = new QuestItem[DataMgr.Instance.questDataList.Length];
        questItemgrList     = new QuestItemgr[DataMgr.Instance.questDataList.Length];
        biCurRewardList     = new BigInteger[DataMgr.Instance.questDataList.Length];

        // Reset before the loop, which rebuilds the total by adding each quest's scaled reward.
        DataMgr.Instance.biCurQuestGold = 0;

        biPriceList         = new BigInteger[DataMgr.Instance.questDataList.Length];
        biPrice10List       = new BigInteger[DataMgr.Instance.questDataList.Length];
        biPrice100List      = new BigInteger[DataMgr.Instance.questDataList.Length];
        biPriceMaxList      = new BigInteger[DataMgr.Instance.questDataList.Length];
        fQuestTimeList      = new float[DataMgr.Instance.questDataList.Length];

        iNewItemIndex       = 0;

        // Stays true until the first quest below level 1 has been handled. That quest is still
        // checked with it true, so the first locked quest can be levelled up and the ones after it
        // cannot.
        bool    availlvup   = true;
        for (int i = 0; i < DataMgr.Instance.questDataList.Length; ++i)
        {
            GameObject questitem    = Instantiate(prfQuestItem) as GameObject;
            // Rows go into the scroll table; the timer objects are parented to this manager and
            // are not part of the table layout.
            questitem.transform.SetParent(tblQuest.transform);
            questitem.transform.localScale      = Vector3.one;
            questitem.transform.localPosition   = Vector3.zero;
            questItemList[i]                    = questitem.GetComponent<QuestItem>();

            GameObject questitemgr  = Instantiate(prfQuestItemgr) as GameObject;
            questitemgr.transform.SetParent(transform);
            questitemgr.transform.localScale    = Vector3.one;
            questitemgr.transform.localPosition = Vector3.zero;
            questItemgrList[i]                  = questitemgr.GetComponent<QuestItemgr>();

            questItemList[i].SetIndex(i);
            questItemList[i].SetQuestMgr(this);
            questItemList[i].Localization();
            questItemList[i].SetName(DataMgr.Instance.questDataList[i].Name);
            questItemList[i].SetLevel(DataMgr.Instance.questDataList[i].Level);
            questItemList[i].SetIcon(atlasQuestIcon, DataMgr.Instance.questDataList[i].Path);
            questItemList[i].SetSound(asLvUp, asReward);

            questItemgrList[i].SetIndex(i);
            questItemgrList[i].SetQuestMgrItem(this, questItemList[i]);

            biCurRewardList[i] = BigInteger.MultiplyFloat(DataMgr.Instance.questDataList[i].CurReward, Singleton<QGoldMgr>.Instance.GetTotalPercent());
            DataMgr.Instance.biCurQuestGold += biCurRewardList[i];

            // Unlocked quests show their current reward and locked ones their base reward, both
            // scaled by the gold percent; both show the per-level increment from
            // CalcQuestRewardAdd.
            if (DataMgr.Instance.questDataList[i].Level > 0)
            {
                questItemList[i].SetReward(biCurRewardList[i].ToStringFormat());
                questItemList[i].SetAddReward(BigInteger.MultiplyFloat(DataMgr.Instance.CalcQuestRewardAdd(DataMgr.Instance.questDataList[i].BaseReward), Singleton<QGoldMgr>.Instance.GetTotalPercent()).ToStringFormat());
            }
            else
            {
                questItemList[i].SetReward(BigInteger.MultiplyFloat(DataMgr.Instance.questDataList[i].BaseReward, Singleton<QGoldMgr>.Instance.GetTotalPercent()).ToStringFormat());
                questItemList[i].SetAddReward(BigInteger.MultiplyFloat(DataMgr.Instance.CalcQuestRewardAdd(DataMgr.Instance.questDataList[i].BaseReward), Singleton<QGoldMgr>.Instance.GetTotalPercent()).ToStringFormat());
            }

            biPriceList[i]      = BigInteger.MultiplyFloat(DataMgr.Instance.questDataList[i].CurPrice, Singleton<QPriceMgr>.Instance.GetDecPercent());
            // The multi-level prices start at zero and are shown as "0" until ReInitPrice fills
            // them while the row's multi panel is open.
            biPrice10List[i]    = 0;
            biPrice100List[i]   = 0;
            biPriceMaxList[i]   = 0;
            // A price that scales down to zero is raised to 1, so a level-up always costs
            // something.
            if (biPriceList[i].IsZero)
                biPriceList[i] = 1;

            // The level-up button needs both the unlock-order rule and enough gold for the
            // single-level price.
            bool bAvailLvUp     = availlvup && DataMgr.playData.GameGold >= biPriceList[i];
            bool bMaxLevel      = DataMgr.Instance.questDataList[i].Level >= DataMgr.constData.QUEST_MaxLevel;
            questItemList[i].SetAvail(DataMgr.Instance.questDataList[i].Level >= 1);
            questItemList[i].SetBtnLvUp(bAvailLvUp, false, false, false, bMaxLevel);
            if (bMaxLevel)
            {
                questItemList[i].SetPriceMax();
            }
            else
            {
                questItemList[i].SetPrice(biPriceList[i].ToStringFormat(), "0", "0", "0");
            }

            // Cycle time is RewardTime scaled by the QTimeMgr decrease percent, with a floor of 1
            // second: 1.2 × 0.5 = 0.6 becomes 1.
            fQuestTimeList[i]   = DataMgr.Instance.questDataList[i].RewardTime * Singleton<QTimeMgr>.Instance.GetDecPercent();
            if (fQuestTimeList[i] < 1.0f)
            {
                fQuestTimeList[i] = 1.0f;
            }
            questItemList[i].SetAuto(DataMgr.Instance.questDataList[i].AutoReward);
            questItemgrList[i].SetAuto(DataMgr.Instance.questDataList[i].AutoReward);
            // The timer runs only for quests with Level > 0; false is passed here, unlike the
            // first level-up in LvUpQuest, which passes true.
            questItemgrList[i].SetTime((DataMgr.Instance.questDataList[i].Level > 0), fQuestTimeList[i], false);
            // Applies the offline remaining times that DecreaseTime computed before the rows
            // existed, for as many quests as it covered.
            if (fRemainTimeList != null)
            {
                if(i < fRemainTimeList.Count)
                {
                    questItemgrList[i].SetRemainTime(fRemainTimeList[i]);
                }
            }

            // Adding 0.5 before the int cast rounds to the nearest second: 2.5 shows 3 and 2.4
            // shows 2.
            questItemList[i].SetTimeLabel((int)(fQuestTimeList[i] + 0.5f));

            if (DataMgr.Instance.questDataList[i].Level > 0)
            {
                iNewItemIndex = i + 1;
            }

            if (DataMgr.Instance.questDataList[i].Level < 1 &&
                availlvup)
            {
                availlvup   = false;
            }
        }

        // Emptied once applied; ResetItems does not read this list.
        if(fRemainTimeList != null)
        {
            fRemainTimeList.Clear();
        }

        // SetParent appends the transform as the last child, so moving it out and back places the
        // empty item after every quest row.
        this.trfEmptyItem.SetParent(svQuest.transform);
        this.trfEmptyItem.SetParent(tblQuest.transform);

        // Asks the table to lay out its children again on its next update.
        tblQuest.repositionNow = true;
    }

    public void ResetItems()    //Login
    {
        // Reuses the rows built by CreateItems, so it must run after Start. It reloads the data
        // and repeats the per-quest setup, except that pending offline times are not applied.
        iNewItemIndex       = 0;

        DataMgr.Instance.ReloadQuestData();
        // Refreshes the auto-upgrade panel from the reloaded data before the rows are rebuilt.
        SetQuestAuto();

        DataMgr.Instance.biCurQuestGold     = 0;

        bool    availlvup   = true;
        for (int i = 0; i < DataMgr.Instance.questDataList.Length; ++i)
        {
            questItemList[i].SetIndex(i);
            questItemList[i].SetName(DataMgr.Instance.questDataList[i].Name);
            questItemList[i].SetLevel(DataMgr.Instance.questDataList[i].Level);
            // This icon overload takes only the path; the atlas stays the one given during
            // CreateItems.
            questItemList[i].SetIcon(DataMgr.Instance.questDataList[i].Path);
            questItemList[i].SetSound(asLvUp, asReward);

            questItemgrList[i].SetIndex(i);
            questItemgrList[i].SetQuestMgrItem(this, questItemList[i]);

            biCurRewardList[i] = BigInteger.MultiplyFloat(DataMgr.Instance.questDataList[i].CurReward, Singleton<QGoldMgr>.Instance.GetTotalPercent());
            DataMgr.Instance.biCurQuestGold += biCurRewardList[i];

            if (DataMgr.Instance.questDataList[i].Level > 0)
            {
                questItemList[i].SetReward(biCurRewardList[i].ToStringFormat());
                questItemList[i].SetAddReward(BigInteger.MultiplyFloat(DataMgr.Instance.CalcQuestRewardAdd(DataMgr.Instance.questDataList[i].BaseReward), Singleton<QGoldMgr>.Instance.GetTotalPercent()).ToStringFormat());
            }
            else
            {
                questItemList[i].SetReward(BigInteger.MultiplyFloat(DataMgr.Instance.questDataList[i].BaseReward, Singleton<QGoldMgr>.Instance.GetTotalPercent()).ToStringFormat());
                questItemList[i].SetAddReward(BigInteger.MultiplyFloat(DataMgr.Instance.CalcQuestRewardAdd(DataMgr.Instance.questDataList[i].BaseReward), Singleton<QGoldMgr>.Instance.GetTotalPercent()).ToStringFormat());
            }

            biPriceList[i]  = BigInteger.MultiplyFloat(DataMgr.Instance.questDataList[i].CurPrice, Singleton<QPriceMgr>.Instance.GetDecPercent());
            biPrice10List[i]    = 0;
            biPrice100List[i]   = 0;
            biPriceMaxList[i]   = 0;
            if (biPriceList[i].IsZero)
                biPriceList[i] = 1;

            bool    bAvailLvUp  = availlvup && DataMgr.playData.GameGold >= biPriceList[i];
            bool bMaxLevel = DataMgr.Instance.questDataList[i].Level >= DataMgr.constData.QUEST_MaxLevel;
            questItemList[i].SetAvail(DataMgr.Instance.questDataList[i].Level >= 1);
            questItemList[i].SetBtnLvUp(bAvailLvUp, false, false, false, bMaxLevel);
            if (bMaxLevel)
            {
                questItemList[i].SetPriceMax();
            }
            else
            {
                questItemList[i].SetPrice(biPriceList[i].ToStringFormat(), "0", "0", "0");
            }

            fQuestTimeList[i] = DataMgr.Instance.questDataList[i].RewardTime * Singleton<QTimeMgr>.Instance.GetDecPercent();
            if (fQuestTimeList[i] < 1.0f)
            {
                fQuestTimeList[i] = 1.0f;
            }
            questItemList[i].SetAuto(DataMgr.Instance.questDataList[i].AutoReward);
            questItemgrList[i].SetAuto(DataMgr.Instance.questDataList[i].AutoReward);
            questItemgrList[i].SetTime((DataMgr.Instance.questDataList[i].Level > 0), fQuestTimeList[i], false);
            questItemList[i].SetTimeLabel((int)(fQuestTimeList[i] + 0.5f));

            if (DataMgr.Instance.questDataList[i].Level > 0)
            {
                iNewItemIndex = i + 1;
            }

            if (DataMgr.Instance.questDataList[i].Level < 1 &&
                availlvup)
            {
                availlvup   = false;
            }
        }

        tblQuest.repositionNow = true;
        // Only flags the scroll reset; CheckMoveToFirst carries it out later.
        SetMoveToFirst();
    }

    public void ReInitReward()  //Refresh
    {
        // Does nothing before CreateItems has allocated the caches; the total gold is rebuilt from
        // zero by the loop.
        if (DataMgr.Instance.questDataList == null ||
            questItemList == null ||
            biCurRewardList == null)
        {
            return;
        }

        DataMgr.Instance.biCurQuestGold = 0;

        for (int i = 0; i < DataMgr.Instance.questDataList.Length; ++i)
        {
            // Stops at the first quest with no cached reward or no row; the total then covers only
            // the quests before it.
            if (biCurRewardList[i] == null ||
                questItemList[i] == null)
            {
                break;
            }

            biCurRewardList[i] = BigInteger.MultiplyFloat(DataMgr.Instance.questDataList[i].CurReward, Singleton<QGoldMgr>.Instance.GetTotalPercent());
            DataMgr.Instance.biCurQuestGold += biCurRewardList[i];

            questItemList[i].SetReward(biCurRewardList[i].ToStringFormat());
            if (DataMgr.Instance.questDataList[i].Level > 0)
            {
                questItemList[i].SetReward(biCurRewardList[i].ToStringFormat());
                questItemList[i].SetAddReward(BigInteger.MultiplyFloat(DataMgr.Instance.CalcQuestRewardAdd(DataMgr.Instance.questDataList[i].BaseReward), Singleton<QGoldMgr>.Instance.GetTotalPercent()).ToStringFormat());
            }
            else
            {
                questItemList[i].SetReward(BigInteger.MultiplyFloat(DataMgr.Instance.questDataList[i].BaseReward, Singleton<QGoldMgr>.Instance.GetTotalPercent()).ToStringFormat());
                questItemList[i].SetAddReward(BigInteger.MultiplyFloat(DataMgr.Instance.CalcQuestRewardAdd(DataMgr.Instance.questDataList[i].BaseReward), Singleton<QGoldMgr>.Instance.GetTotalPercent()).ToStringFormat());
            }
        }
    }

    public void ReInitReward(int index)  //Reset
    {
        if (DataMgr.Instance.questDataList == null ||
            questItemList == null ||
            biCurRewardList == null)
        {
            return;
        }

        // Removes the old contribution before adding the new one, so the total stays the sum of
        // all entries: total 100, old 20, new 35 gives 115.
        DataMgr.Instance.biCurQuestGold     -= biCurRewardList[index];

        biCurRewardList[index] = BigInteger.MultiplyFloat(DataMgr.Instance.questDataList[index].CurReward, Singleton<QGoldMgr>.Instance.GetTotalPercent());
        DataMgr.Instance.biCurQuestGold     += biCurRewardList[index];

        if (DataMgr.Instance.questDataList[index].Level > 0)
        {
            questItemList[index].SetReward(biCurRewardList[index].ToStringFormat());
            questItemList[index].SetAddReward(BigInteger.MultiplyFloat(DataMgr.Instance.CalcQuestRewardAdd(DataMgr.Instance.questDataList[index].BaseReward), Singleton<QGoldMgr>.Instance.GetTotalPercent()).ToStringFormat());
        }
        else
        {
            questItemList[index].SetReward(BigInteger.MultiplyFloat(DataMgr.Instance.questDataList[index].BaseReward, Singleton<QGoldMgr>.Instance.GetTotalPercent()).ToStringFormat());
            questItemList[index].SetAddReward(BigInteger.MultiplyFloat(DataMgr.Instance.CalcQuestRewardAdd(DataMgr.Instance.questDataList[index].BaseReward), Singleton<QGoldMgr>.Instance.GetTotalPercent()).ToStringFormat());
        }
    }

    /// <summary>
    /// Recomputes every price after the price modifier changes. Multi-level prices are computed
    /// only for rows with the multi panel open; other rows get the single price.
    /// </summary>
    public void ReInitPrice()   //Refresh
    {
        if (DataMgr.Instance.questDataList == null ||
            questItemList == null ||
            biPriceList == null)
        {
            return;
        }

        bool    availlvup   = true;
        for (int i = 0; i < DataMgr.Instance.questDataList.Length; ++i)
        {
            biPriceList[i]      = BigInteger.MultiplyFloat(DataMgr.Instance.questDataList[i].CurPrice, Singleton<QPriceMgr>.Instance.GetDecPercent());
            if (biPriceList[i].IsZero)
                biPriceList[i] = 1;

            // Uses the same unlock-order rule as CreateItems: quests up to and including the first
            // locked one may be enabled.
            bool    bAvailLvUp  = availlvup && DataMgr.playData.GameGold >= biPriceList[i];
            bool bMaxLevel = DataMgr.Instance.questDataList[i].Level >= DataMgr.constData.QUEST_MaxLevel;

            if (questItemList[i].GetMultiOpen())
            {
                biPrice10List[i]    = GetMultiLvUpPrice(i, 10);
                biPrice100List[i]   = GetMultiLvUpPrice(i, 100);
                biPriceMaxList[i]   = GetMaxLvUpPrice(i);

                questItemList[i].SetBtnLvUp(bAvailLvUp, DataMgr.playData.GameGold >= biPrice10List[i], DataMgr.playData.GameGold >= biPrice100List[i], DataMgr.playData.GameGold >= biPriceMaxList[i], bMaxLevel);
                if (bMaxLevel)
                {
                    questItemList[i].SetPriceMax();
                }
                else
                {
                    questItemList[i].SetPrice(biPriceList[i].ToStringFormat(), biPrice10List[i].ToStringFormat(), biPrice100List[i].ToStringFormat(), biPriceMaxList[i].ToStringFormat());
                }
            }
            else
            {
                questItemList[i].SetBtnLvUp(bAvailLvUp, false, false, false, bMaxLevel);
                if (bMaxLevel)
                {
                    questItemList[i].SetPriceMax();
                }
                else
                {
                    questItemList[i].SetPrice(biPriceList[i].ToStringFormat());
                }
            }

            if (DataMgr.Instance.questDataList[i].Level < 1 &&
                availlvup)
            {
                availlvup   = false;
            }
        }
    }

    public void ReInitPrice(int index)  //Reset
    {
        if (DataMgr.Instance.questDataList == null ||
            questItemList == null ||
            biPriceList == null)
        {
            return;
        }

        // Matches the loop rule without a loop: with iNewItemIndex 3, indices 0 to 3 may be
        // enabled and index 4 may not.
        bool    availlvup   = (index <= iNewItemIndex);

        biPriceList[index]          = BigInteger.MultiplyFloat(DataMgr.Instance.questDataList[index].CurPrice, Singleton<QPriceMgr>.Instance.GetDecPercent());
        if (biPriceList[index].IsZero)
            biPriceList[index] = 1;

        bool    bAvailLvUp      = availlvup && DataMgr.playData.GameGold >= biPriceList[index];
        bool bMaxLevel = DataMgr.Instance.questDataList[index].Level >= DataMgr.constData.QUEST_MaxLevel;

        if (questItemList[index].GetMultiOpen())
        {
            biPrice10List[index]    = GetMultiLvUpPrice(index, 10);
            biPrice100List[index]   = GetMultiLvUpPrice(index, 100);
            biPriceMaxList[index]   = GetMaxLvUpPrice(index);

            questItemList[index].SetBtnLvUp(bAvailLvUp, DataMgr.playData.GameGold >= biPrice10List[index], DataMgr.playData.GameGold >= biPrice100List[index], DataMgr.playData.GameGold >= biPriceMaxList[index], bMaxLevel);
            if (bMaxLevel)
            {
                questItemList[index].SetPriceMax();
            }
            else
            {
                questItemList[index].SetPrice(biPriceList[index].ToStringFormat(), biPrice10List[index].ToStringFormat(), biPrice100List[index].ToStringFormat(), biPriceMaxList[index].ToStringFormat());
            }
        }
        else
        {
            questItemList[index].SetBtnLvUp(bAvailLvUp, false, false, false, bMaxLevel);
            if (bMaxLevel)
            {
                questItemList[index].SetPriceMax();
            }
            else
            {
                questItemList[index].SetPrice(biPriceList[index].ToStringFormat());
            }
        }
    }

    /// <summary>
    /// Recomputes every cycle time after the time modifier changes and passes it to each timer's
    /// ReInitTime.
    /// </summary>
    public void ReInitTime()    //Refresh
    {
        if (DataMgr.Instance.questDataList == null ||
            questItemList == null ||
            questItemgrList == null ||
            fQuestTimeList == null)
        {
            return;
        }

        for (int i = 0; i < DataMgr.Instance.questDataList.Length; ++i)
        {
            fQuestTimeList[i] = DataMgr.Instance.questDataList[i].RewardTime * Singleton<QTimeMgr>.Instance.GetDecPercent();
            if (fQuestTimeList[i] < 1.0f)
            {
                fQuestTimeList[i] = 1.0f;
            }
            questItemgrList[i].ReInitTime(fQuestTimeList[i]);
            questItemList[i].SetTimeLabel((int)(fQuestTimeList[i] + 0.5f));
        }
    }

    public void ReInitTime(int index)   //Reset
    {
        if (DataMgr.Instance.questDataList == null ||
            questItemList == null ||
            questItemgrList == null ||
            fQuestTimeList == null)
        {
            return;
        }

        fQuestTimeList[index] = DataMgr.Instance.questDataList[index].RewardTime * Singleton<QTimeMgr>.Instance.GetDecPercent();
        if (fQuestTimeList[index] < 1.0f)
        {
            fQuestTimeList[index] = 1.0f;
        }
        questItemgrList[index].ReInitTime(fQuestTimeList[index]);
        questItemList[index].SetTimeLabel((int)(fQuestTimeList[index] + 0.5f));
    }

    /// <summary>
    /// Refreshes only the button states from the cached prices, for use when gold changes, and
    /// recomputes iNewItemIndex along the way. The multi-level flags use cached prices that may
    /// date from the last time the panel was open.
    /// </summary>
    public void ReInitItems()   //Refresh
    {
        if (biPriceList == null)
        {
            return;
        }

        iNewItemIndex   = 0;

        bool    availlvup   = true;
        for (int i = 0; i < biPriceList.Length; ++i)
        {
            // A missing cached price ends the refresh at once, leaving later rows and
            // iNewItemIndex as they are.
            if(biPriceList[i] == null)
            {
                return;
            }

            bool    bAvailLvUp      = availlvup && DataMgr.playData.GameGold >= biPriceList[i];
            bool bMaxLevel = DataMgr.Instance.questDataList[i].Level >= DataMgr.constData.QUEST_MaxLevel;

            if (questItemList[i].GetMultiOpen())
            {
                questItemList[i].SetBtnLvUp(bAvailLvUp, DataMgr.playData.GameGold >= biPrice10List[i], DataMgr.playData.GameGold >= biPrice100List[i], DataMgr.playData.GameGold >= biPriceMaxList[i], bMaxLevel);
            }
            else
            {
                questItemList[i].SetBtnLvUp(bAvailLvUp, false, false, false, bMaxLevel);
            }

            if (DataMgr.Instance.questDataList[i].Level > 0)
            {
                iNewItemIndex = i + 1;
            }

            if (DataMgr.Instance.questDataList[i].Level < 1 &&
                availlvup)
            {
                availlvup   = false;
            }
        }
    }

    public void SetMoveToFirst()
    {
        bMoveToFirst    = true;
    }

    /// <summary>
    /// Runs the pending scroll reset at most once for each SetMoveToFirst call.
    /// </summary>
    public void CheckMoveToFirst()
    {
        if (bMoveToFirst)
        {
            bMoveToFirst    = false;

            StartCoroutine(MoveToFirst());
        }
    }

    private IEnumerator MoveToFirst()
    {
        // Waits one frame so the table has repositioned its rows before the scroll view is reset.
        yield return null;

        svQuest.ResetPosition();
    }

    public void OpenItemMenu(int index)
    {
        iCurCharMenu = index;
    }

    public void CloseItemMenu(int index)
    {
        // Clears the index only if the menu being closed is the one on record.
        if(iCurCharMenu == index)
        {
            iCurCharMenu = -1;
        }
    }

    public void CloseOtherItemMenu()
    {
        // Treats -1 or an out-of-range index as no menu being open.
        if (iCurCharMenu < 0 ||
            iCurCharMenu >= questCharItemList.Length)
        {
            return;
        }

        questCharItemList[iCurCharMenu].CloseMenu();
    }

    public bool IsOtherItemMenu()
    {
        if (iCurCharMenu < 0 ||
            iCurCharMenu >= questCharItemList.Length)
        {
            return false;
        }

        return true;
    }

    protected void CreateCharItems()
    {
    }

    public void ReInitCharItems()
    {
    }

    public void ReInitCharItem(int icharindex)
    {
    }

    public void ReInitCharItemsState()
    {
    }

    public void ReInitCharItemState(int icharindex)
    {
    }

    public void ReInitEmptyCharItems()
    {
    }

    protected void ShowCharPercent()
    {
    }

    public void BtnSetCharPressed(int index)
    {
    }

    public void BtnSetNonePressedAt(int icharindex)
    {
        // Ignores a negative index and characters at level 0 or below.
        if (icharindex < 0 || DataMgr.Instance.charDataList[icharindex].Level <= 0)
        {
            return;
        }

        charMgr.SetCharStateNone(icharindex);
    }

    public void BtnSetQuestPressedAt(int icharindex)
    {
        if (icharindex < 0 || DataMgr.Instance.charDataList[icharindex].Level <= 0)
        {
            return;
        }

        // Characters in state 1 can be moved to a quest only if more than 3 are in the battle
        // list, so at least 3 always stay there. Otherwise the player must confirm first.
        if(DataMgr.Instance.charDataList[icharindex].CharState == 1)
        {
            if (DataMgr.Instance.iCharBattleList.Count <= 3)
            {
                gameUIMgr.OpenPopup1Button(string.Format(LocalizationText.GetText("msg_minbattle"), 3), -1, null, null);
                return;
            }

            //Set
            iTempChar           = icharindex;

            gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_confirmset"), -1,
                                        "네", "아니오", ActionSetQuest, null);
        }
        else
        {
            // Characters in any other state are assigned without confirmation.
            charMgr.SetCharStateQuest(icharindex, iCurQuest);
            SetCharQuest(icharindex);
        }
    }

    public void ActionSetQuest()
    {
        charMgr.SetCharStateQuest(iTempChar, iCurQuest);
        SetCharQuest(iTempChar);
    }

    public void SetCharNone(int icharindex)
    {
    }

    public void SetCharQuest(int icharindex)
    {
    }

    public void SetCharApply()
    {
    }

    protected void SetQuestAuto()
    {
        // DataMgr.Instance.iQuestAuto is the next quest whose auto reward can be bought, in list
        // order. The panel shows its icon, name, diamond price and gold price; the gold button is
        // enabled only when the gold price is affordable.
        if (DataMgr.Instance.iQuestAuto < DataMgr.Instance.questDataList.Length)
        {
            int     iindex  = DataMgr.Instance.iQuestAuto;
            BigInteger      iprice  = DataMgr.Instance.CalcQuestAutoPrice(iindex);
            sprQuestAuto.spriteName     = DataMgr.Instance.questDataList[iindex].Path;
            lblQuestAuto.text           = DataMgr.Instance.questDataList[iindex].Name;
            lblQuestAutoDia.text        = DataMgr.constData.PRICE_QuestAutoDia.ToString();
            lblQuestAutoGold.text       = iprice.ToStringFormat();
            tblQuestAutoDia.repositionNow    = true;
            tblQuestAutoGold.repositionNow   = true;
            btnQuestAutoDia.IsEnabled   = true;
            btnQuestAutoGold.IsEnabled  = (DataMgr.playData.GameGold >= iprice);
        }
        else
        {
            // Once every quest has auto reward, the panel shows placeholders and both buttons are
            // disabled.
            sprQuestAuto.spriteName     = "takeout";
            lblQuestAuto.text           = "-";
            lblQuestAutoDia.text        = "-";
            lblQuestAutoGold.text       = "-";
            tblQuestAutoDia.repositionNow    = true;
            tblQuestAutoGold.repositionNow   = true;
            btnQuestAutoDia.IsEnabled   = false;
            btnQuestAutoGold.IsEnabled  = false;
        }
    }

    public bool IsAvailAutoQuest()
    {
        // Reports the gold button state last set by SetQuestAuto or ReInitQuestAuto.
        return btnQuestAutoGold.IsEnabled;
    }

    public void ReInitQuestAuto()
    {
        // Only updates button enablement after a gold change; labels and icon stay as they are.
        if (DataMgr.Instance.iQuestAuto < DataMgr.Instance.questDataList.Length)
        {
            btnQuestAutoDia.IsEnabled   = true;
            btnQuestAutoGold.IsEnabled  = DataMgr.playData.GameGold >= DataMgr.Instance.CalcQuestAutoPrice(DataMgr.Instance.iQuestAuto);
        }
    }

    public void BuyQuestAutoDia()
    {
        if (bLoading)
            return;

        bLoading  = true;

        // Rejected when every quest already has auto reward.
        if (DataMgr.Instance.iQuestAuto >= DataMgr.Instance.questDataList.Length)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_questmax"), -1, null, null);

            bLoading  = false;
            return;
        }

        // Rejected when the next quest is not unlocked yet: with iNewItemIndex 2 and iQuestAuto 2,
        // the player sees msg_questneed.
        if(DataMgr.Instance.iQuestAuto >= iNewItemIndex)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_questneed"), -1, null, null);

            bLoading = false;
            return;
        }

        BigInteger      price   = DataMgr.constData.PRICE_QuestAutoDia;

        // With too few diamonds the shop popup opens; otherwise a confirmation popup calls
        // ActionBuyQuestAuto if accepted.
        if (DataMgr.playData.GameDia < price)
        {
            gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), (int)ShopMgr.ESHOPTYPE.DIA,
                LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"),
                gameUIMgr.GoToShopDia, null);
        }
        else
        {
            gameUIMgr.OpenPopupUseDia(DataMgr.constData.PRICE_QuestAutoDia, ActionBuyQuestAuto, null, null);
        }

        // Released before the player answers; ActionBuyQuestAuto raises it again when the request
        // starts.
        bLoading  = false;
    }

    public void ActionBuyQuestAuto()
    {
        // Connectivity and diamonds are checked again because time may have passed since the
        // confirmation popup opened.
        if(Application.internetReachability == NetworkReachability.NotReachable)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_checknetwork"), -1, null, null);
            return;
        }

        BigInteger      price   = DataMgr.constData.PRICE_QuestAutoDia;

        if (DataMgr.playData.GameDia < price)
        {
            gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), (int)ShopMgr.ESHOPTYPE.DIA,
                LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"),
                gameUIMgr.GoToShopDia, null);
        }
        else
        {
            bLoading  = true;

            // The cover is held for the whole request, and the coroutine releases it on each of
            // its exits.
            CoverMgr.CoverHold();

            // Passes the quest index captured now, so a later change to iQuestAuto does not affect
            // which quest is bought.
            StartCoroutine(SvPostQuestAuto(DataMgr.Instance.iQuestAuto, BigInteger.ToInt64(price)));
        }
    }

    public void BuyQuestAutoGold()
    {
        if (bLoading)
            return;

        bLoading  = true;

        if (DataMgr.Instance.iQuestAuto >= DataMgr.Instance.questDataList.Length)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_questmax"), -1, null, null);

            bLoading  = false;
            return;
        }

        if (DataMgr.Instance.iQuestAuto >= iNewItemIndex)
        {
            gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_questneed"), -1, null, null);

            bLoading = false;
            return;
        }


        // Gold purchases are handled locally without a server call. When gold is short nothing
        // happens and no message is shown.
        BigInteger      price   = DataMgr.Instance.CalcQuestAutoPrice(DataMgr.Instance.iQuestAuto);

        if (DataMgr.playData.GameGold >= price)
        {
            gameMgr.SubGold(price);
            DataMgr.Instance.questDataList[DataMgr.Instance.iQuestAuto].AutoReward  = true;
            questItemList[DataMgr.Instance.iQuestAuto].SetAuto(true);
            questItemgrList[DataMgr.Instance.iQuestAuto].SetAuto(true);

            // Saves the auto flag through connectDBMgr for this quest's ID.
            connectDBMgr.UpdateQuestData(DataMgr.Instance.questDataList[DataMgr.Instance.iQuestAuto].ID, true, false);

            // Moves on to the next quest in order and refreshes the panel for it.
            ++DataMgr.Instance.iQuestAuto;
            SetQuestAuto();
        }

        bLoading  = false;
    }

    private IEnumerator SvPostQuestAuto(int index, long iprice)
    {
        gameUIMgr.CheckNetwork();

        // Polls every half second until the device reports connectivity.
        while (Application.internetReachability == NetworkReachability.NotReachable)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.5f);
        }

        //Refresh Access Token
        DataMgr.Instance.RefreshUserToken();

        // -1 means the token refresh is still running; the loop below treats 0 as success and any
        // other value as an invalid user.
        while(DataMgr.Instance.iRefreshUserToken == -1)
        {
            yield return YieldInstructionCache.WaitForSeconds(0.1f);
        }

        SelroLin.jGoodsData     data    = null;

        // Transport errors, unknown server codes, parse failures and missing diamond data are
        // retried. Known error codes end the request at once. The token is not refreshed between
        // attempts.
        for(int iretry = 0; iretry <= I_RETRY; ++iretry)
        {
            string      accesstoken = DataMgr.Instance.GetAccessToken();

            if (DataMgr.Instance.iRefreshUserToken != 0 ||
                string.IsNullOrEmpty(accesstoken))
            {
                Debug.Log(DataMgr.Instance.iRefreshUserToken);
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_invaliduser"), -1, null, null);

                CoverMgr.CoverRelease();

                bLoading = false;
                yield break;
            }

            var request = new UnityWebRequest("https://game.example/api/v1/data2/quest/autoquestdia", "POST");
            // The JSON body carries the quest ID and the price, cast to int.
            request.uploadHandler = (UploadHandler)new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(new SelroLin.jIdLvBody(DataMgr.Instance.questDataList[index].ID, (int)iprice))));
            request.downloadHandler = (DownloadHandler)new DownloadHandlerBuffer();
            request.SetRequestHeader("Device-ID", SystemInfo.deviceUniqueIdentifier);
            request.SetRequestHeader("Access-Token", accesstoken);
            request.SetRequestHeader("Content-Type", "application/json");

            // Yields until the request completes.
            yield return request.Send();

            // An empty response body is treated like a transport error.
            if (!request.isDone || request.isError || string.IsNullOrEmpty(request.downloadHandler.text))  //전송 오류
            {
                Debug.Log("Error: RecvDataFromServer");
                request.Dispose();

                if (iretry < I_RETRY)
                    continue;

                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_networkrestart"), -1, null, null);

                CoverMgr.CoverRelease();

                bLoading = false;
                yield break;
            }

            //Success
            string      strresult       = request.downloadHandler.text.Trim();
            request.Dispose();

            //Error
            SelroLin.ReqError   error   = null;
            try
            {
                // A parse failure is ignored and leaves error null, so the response is then read
                // as goods data.
                error        = JsonUtility.FromJson<SelroLin.ReqError>(strresult);
            }
            catch { }

            // Only a code other than SUCC counts as an error.
            if (error != null && error.errors != null && error.errors.code != (int)ECODE.SUCC)
            {
                if(error.errors.code == (int)ECODE.MULTICON)
                {
                    // A duplicate-login code signs the user out, and the popup's OK button ends
                    // the game; there is no retry.
                    SignOut();

                    //중복 로그인
                    gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_multicon"), -1,
                                LocalizationText.GetText("all_ok"), gameUIMgr.GameFinish);

                    CoverMgr.CoverRelease();
                    yield break;
                }
                else if (error.errors.code == (int)ECODE.NODIA)
                {
                    //Lack Dia
                    gameUIMgr.OpenPopup2Button(LocalizationText.GetText("msg_nodia"), (int)ShopMgr.ESHOPTYPE.DIA,
                                LocalizationText.GetText("all_buydia"), LocalizationText.GetText("all_ok"),
                                gameUIMgr.GoToShopDia, null);

                    CoverMgr.CoverRelease();

                    bLoading = false;
                    yield break;
                }
                else if (error.errors.code == (int)ECODE.INVALIDDATA)
                {
                    //Invalid Data
                    gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_invaliddata"), -1, null, null);
                    
                    CoverMgr.CoverRelease();

                    bLoading = false;
                    yield break;
                }
                else if (error.errors.code == (int)ECODE.DETAILDATA)
                {
                    //No Detail Data
                    gameUIMgr.OpenPopup1Button(LocalizationText.GetText("error_detaildata"), -1, null, null);

                    CoverMgr.CoverRelease();

                    bLoading = false;
                    yield break;
                }
                else
                {
                    // Unrecognized codes are retried until the last attempt, which shows a restart
                    // message.
                    if (iretry < I_RETRY)
                        continue;

                    //Unknown Error
                    Debug.Log(strresult);

                    //Close & Reset
                    gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1,
                                null, null);

                    CoverMgr.CoverRelease();

                    bLoading = false;
                    yield break;
                }
            }

            //Load Json Data
            try
            {
                data        = JsonUtility.FromJson<SelroLin.jGoodsData>(strresult);
            }
            catch (Exception e)
            {
                // 예외 객체를 이용해 부가 정보 얻기
                Debug.Log("ERROR JSON PARSE: " + e.StackTrace);

                if (iretry < I_RETRY)
                    continue;

                //Unknown Error
                Debug.Log(strresult);

                //Close & Reset
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1,
                            null, null);

                CoverMgr.CoverRelease();

                bLoading = false;
                yield break;
            }


            // The response must carry diamond data. The loop can only be left through the break
            // below with valid data, because every failure on the last attempt ends the coroutine.
            if (data == null ||
                data.GameDia == null || data._GameDia.Length <= 0)
            {
                if (iretry < I_RETRY)
                    continue;

                //Unknown Error
                Debug.Log(strresult);

                //Close & Reset
                gameUIMgr.OpenPopup1Button(LocalizationText.GetText("msg_loaddatarestart"), -1,
                            null, null);

                CoverMgr.CoverRelease();

                bLoading = false;
                yield break;
            }

            break;
        }

        //Set Goods
        gameMgr.SetGoods(data);

        //Set Quest Auto
        DataMgr.Instance.questDataList[index].AutoReward = true;
        questItemList[index].SetAuto(true);
        questItemgrList[index].SetAuto(true);

        connectDBMgr.UpdateQuestData(DataMgr.Instance.questDataList[index].ID, true, false);

        // Set from the captured index rather than incremented, so the next quest follows the one
        // just bought.
        DataMgr.Instance.iQuestAuto     = index + 1;
        SetQuestAuto();

        CoverMgr.CoverRelease();

        bLoading = false;
    }

    protected void LvUpQuest(int index, long iaddlv)
    {
        // Remembered so the timer is started only when the quest moves up from level 0.
        long iprevlv = DataMgr.Instance.questDataList[index].Level;

        // A negative count means buy up to the maximum level; 100 and 10 use the cached
        // multi-level prices; any other count is charged the single-level price. The level is
        // capped at QUEST_MaxLevel in every branch.
        if (iaddlv < 0)
        {
            gameMgr.SubGold(biPriceMaxList[index]);
            DataMgr.Instance.questDataList[index].Level = DataMgr.constData.QUEST_MaxLevel;
        }
        else if (iaddlv == 100)
        {
            gameMgr.SubGold(biPrice100List[index]);
            DataMgr.Instance.questDataList[index].Level += iaddlv;
            if (DataMgr.Instance.questDataList[index].Level >= DataMgr.constData.QUEST_MaxLevel)
            {
                DataMgr.Instance.questDataList[index].Level = DataMgr.constData.QUEST_MaxLevel;
            }
        }
        else if (iaddlv == 10)
        {
            gameMgr.SubGold(biPrice10List[index]);
            DataMgr.Instance.questDataList[index].Level += iaddlv;
            if (DataMgr.Instance.questDataList[index].Level >= DataMgr.constData.QUEST_MaxLevel)
            {
                DataMgr.Instance.questDataList[index].Level = DataMgr.constData.QUEST_MaxLevel;
            }
        }
        else
        {
            gameMgr.SubGold(biPriceList[index]);
            DataMgr.Instance.questDataList[index].Level += iaddlv;
            if (DataMgr.Instance.questDataList[index].Level >= DataMgr.constData.QUEST_MaxLevel)
            {
                DataMgr.Instance.questDataList[index].Level = DataMgr.constData.QUEST_MaxLevel;
            }
        }

        // Reward and price are recomputed from the base values for the new level, and the price is
        // scaled and raised to at least 1 as elsewhere.
        DataMgr.Instance.questDataList[index].CurReward = DataMgr.Instance.CalcQuestReward(DataMgr.Instance.questDataList[index].BaseReward, DataMgr.Instance.questDataList[index].Level);
        DataMgr.Instance.questDataList[index].CurPrice  = DataMgr.Instance.CalcQuestPrice(DataMgr.Instance.questDataList[index].BasePrice, DataMgr.Instance.questDataList[index].Level);
        biPriceList[index]  = BigInteger.MultiplyFloat(DataMgr.Instance.questDataList[index].CurPrice, Singleton<QPriceMgr>.Instance.GetDecPercent());
        if (biPriceList[index].IsZero)
            biPriceList[index] = 1;

        // Saves the new level through connectDBMgr.
        connectDBMgr.UpdateQuestData(DataMgr.Instance.questDataList[index].ID, DataMgr.Instance.questDataList[index].Level, false);

        questItemList[index].SetLevel(DataMgr.Instance.questDataList[index].Level);

        // Keeps biCurQuestGold equal to the sum of the cached rewards by swapping this quest's old
        // share for the new one.
        DataMgr.Instance.biCurQuestGold -= biCurRewardList[index];
        biCurRewardList[index]  = BigInteger.MultiplyFloat(DataMgr.Instance.questDataList[index].CurReward, Singleton<QGoldMgr>.Instance.GetTotalPercent());
        DataMgr.Instance.biCurQuestGold += biCurRewardList[index];
        questItemList[index].SetReward(biCurRewardList[index].ToStringFormat());
        questItemList[index].SetAddReward(BigInteger.MultiplyFloat(DataMgr.Instance.CalcQuestRewardAdd(DataMgr.Instance.questDataList[index].BaseReward), Singleton<QGoldMgr>.Instance.GetTotalPercent()).ToStringFormat());

        bool bMaxLevel = DataMgr.Instance.questDataList[index].Level >= DataMgr.constData.QUEST_MaxLevel;

        // Multi-level prices are refreshed only while the row's panel is open; a quest at maximum
        // level shows the max-price state.
        if (questItemList[index].GetMultiOpen())
        {
            biPrice10List[index]    = GetMultiLvUpPrice(index, 10);
            biPrice100List[index]   = GetMultiLvUpPrice(index, 100);
            biPriceMaxList[index]   = GetMaxLvUpPrice(index);

            if (bMaxLevel)
            {
                questItemList[index].SetPriceMax();
            }
            else
            {
                questItemList[index].SetPrice(biPriceList[index].ToStringFormat(), biPrice10List[index].ToStringFormat(), biPrice100List[index].ToStringFormat(), biPriceMaxList[index].ToStringFormat());
            }
        }
        else
        {
            if (bMaxLevel)
            {
                questItemList[index].SetPriceMax();
            }
            else
            {
                questItemList[index].SetPrice(biPriceList[index].ToStringFormat());
            }
        }

        // Any level-up marks the row as unlocked.
        questItemList[index].SetAvail(true);

        // Gold has dropped and the next locked quest may now be open, so every row's buttons and
        // iNewItemIndex are refreshed.
        ReInitItems();

        questItemList[index].ShowLvUpEfc();

        // On the first level-up (from level 0) the quest's timer starts, with the last argument true.
        // Later levels leave the running timer alone.
        if(iprevlv < 1)
        {
            questItemgrList[index].SetTime((DataMgr.Instance.questDataList[index].Level > 0), fQuestTimeList[index], true);
        }
    }

    public void OnLvUpTutorial()
    {
        // Scrolls the list back and adds exactly the first quest's single-level price to gold.
        svQuest.ResetPosition();
        gameMgr.AddGold(biPriceList[0]);
    }

    //Button pressed
    public void LvUpForce(int index)
    {
        // Neither gold nor bLoading is checked here, but LvUpQuest still subtracts the
        // single-level price.
        bLoading    = true;

        LvUpQuest(index, 1);

        bLoading    = false;
    }

    public void LvUpGold(int index)
    {
        if (bLoading)
            return;

        bLoading  = true;

        // When gold is short, every level-up button on this row is disabled.
        if (DataMgr.playData.GameGold >= biPriceList[index])
        {
            LvUpQuest(index, 1);
        }
        else
        {
            questItemList[index].SetBtnLvUp(false, false, false, false, (DataMgr.Instance.questDataList[index].Level >= DataMgr.constData.QUEST_MaxLevel));
        }

        bLoading  = false;
    }

    public void LvUpGold10(int index)
    {
        if (bLoading)
            return;

        bLoading  = true;

        // Each multi-level handler re-checks only the cheaper options when gold is short; here
        // only the single-level button stays tied to gold.
        if (DataMgr.playData.GameGold >= biPrice10List[index])
        {
            LvUpQuest(index, 10);
        }
        else
        {
            questItemList[index].SetBtnLvUp(DataMgr.playData.GameGold >= biPriceList[index], false, false, false, (DataMgr.Instance.questDataList[index].Level >= DataMgr.constData.QUEST_MaxLevel));
        }

        bLoading  = false;
    }

    public void LvUpGold100(int index)
    {
        if (bLoading)
            return;

        bLoading  = true;

        if (DataMgr.playData.GameGold >= biPrice100List[index])
        {
            LvUpQuest(index, 100);
        }
        else
        {
            questItemList[index].SetBtnLvUp(DataMgr.playData.GameGold >= biPriceList[index], DataMgr.playData.GameGold >= biPrice10List[index], false, false, (DataMgr.Instance.questDataList[index].Level >= DataMgr.constData.QUEST_MaxLevel));
        }

        bLoading  = false;
    }

    public void LvUpGoldMax(int index)
    {
        if (bLoading)
            return;

        bLoading = true;

        // -1 tells LvUpQuest to buy up to the maximum level at the cached max price.
        if (DataMgr.playData.GameGold >= biPriceMaxList[index])
        {
            LvUpQuest(index, -1);
        }
        else
        {
            questItemList[index].SetBtnLvUp(DataMgr.playData.GameGold >= biPriceList[index], DataMgr.playData.GameGold >= biPrice10List[index], DataMgr.playData.GameGold >= biPrice100List[index], false, (DataMgr.Instance.questDataList[index].Level >= DataMgr.constData.QUEST_MaxLevel));
        }

        bLoading = false;
    }

    public bool IsAvailLvUp(int index)
    {
        // Same checks as IsAvailGetReward; reports the row's single-level button state.
        if (index < 0 ||
            questItemList == null ||
            index >= questItemList.Length ||
            questItemList[index] == null)
        {
            return false;
        }

        return questItemList[index].GetBtnLvUp1();
    }

    protected BigInteger GetMultiLvUpPrice(int index, long iaddlv)
    {
        // The count is clamped to the levels that remain: with a maximum of 1000 and level 995, a
        // request for 10 prices 5 levels. The summed price from CalcQuestPriceAccum is then scaled
        // by the price percent.
        if(DataMgr.Instance.questDataList[index].Level + iaddlv >= DataMgr.constData.QUEST_MaxLevel)
        {
            iaddlv  = DataMgr.constData.QUEST_MaxLevel - DataMgr.Instance.questDataList[index].Level;
        }

        return BigInteger.MultiplyFloat(DataMgr.Instance.CalcQuestPriceAccum(DataMgr.Instance.questDataList[index].BasePrice, DataMgr.Instance.questDataList[index].Level, iaddlv), Singleton<QPriceMgr>.Instance.GetDecPercent());
    }

    protected BigInteger GetMaxLvUpPrice(int index)
    {
        // Covers every level that remains; a quest already at maximum asks for zero levels.
        long iaddlv = DataMgr.constData.QUEST_MaxLevel - DataMgr.Instance.questDataList[index].Level;

        return BigInteger.MultiplyFloat(DataMgr.Instance.CalcQuestPriceAccum(DataMgr.Instance.questDataList[index].BasePrice, DataMgr.Instance.questDataList[index].Level, iaddlv), Singleton<QPriceMgr>.Instance.GetDecPercent());
    }

    private void SignOut()
    {
        // Signs out of Firebase authentication when an instance exists, then clears the stored
        // preferences.
        Firebase.Auth.FirebaseAuth auth = Firebase.Auth.FirebaseAuth.DefaultInstance;
        if (auth != null)
        {
            auth.SignOut();
        }

        Global.ResetPrefs();
    }
}
