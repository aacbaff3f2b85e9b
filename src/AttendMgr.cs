/*
 * Runs a daily attendance popup. Start fills each slot with its day number and reward from DataMgr
 * attendance data, then either opens the popup or only refreshes which days are claimed. In the
 * shared play data, AttendCount marks the current day and an AttendGet of 2 marks that day as
 * claimed. AttendCount falls back to 1 when it is out of range, but only when network time is
 * available or the first-attend flag is set. BtnGetAttendPressed claims the day, sets AttendGet to
 * 2 and saves play data through ConnectDBMgr.
 */
using System;
using System.Xml.Serialization;

using UnityEngine;
using ScottGarland;

public class AttendMgr : MonoBehaviour {
    protected bool bAttend = false;
    protected bool bFirstAttend = false;

    [Header("Attend UI")]
    [SerializeField]
    protected AudioSource asGetDia;
    [SerializeField]
    protected AttendItem[] arAttendItem;
    [SerializeField]
    protected UILabel lblAttendTitle;
    
    [Header("Manager Component")]
    [SerializeField]
    protected ConnectDBMgr cmpConnectDBMgr;
    [SerializeField]
    protected GameMgr gameMgr;
    [SerializeField]
    protected GameUIMgr gameUIMgr;

    protected bool bLoading = true;

    void Awake () {
        bLoading = true;
    }

    void Start () {
        SetItems();
        Localization();

        // bAttend is set when ShowAttendPopup ran before the items existed, so the deferred popup
        // opens here.
        if(bAttend){
            ShowAttendPopup();
        }else{
            SetAttendPopup();
        }

        bLoading = false;
    }

    public void Localization()
    {
        lblAttendTitle.text = LocalizationText.GetText("all_attend");
    }

    // items setting
    void SetItems()
    {
        // Slot i takes entry i of attendDataList, so that list needs at least as many entries as
        // there are slots.
        for(int i=0; i<arAttendItem.Length; ++i)
        {
            // days
            arAttendItem[i].SetDay(i+1);

            // reward type
            arAttendItem[i].SetReward(DataMgr.Instance.attendDataList[i].RewType, DataMgr.Instance.attendDataList[i].SubType, DataMgr.Instance.attendDataList[i].RewCnt);
        }
    }

    public void SetFirstAttend(bool battend)
    {
        bFirstAttend = battend;
    }

    public bool GetFirstAttend()
    {
        return bFirstAttend;
    }

    public void SetAttendPopup()
    {
        // check secure time
        if (TimeUtils.IsNetworkTime() == true || bFirstAttend == true)
        {
            // play attend count zero?
            if (DataMgr.playData.AttendCount <= 0
            || DataMgr.playData.AttendCount > arAttendItem.Length)
            {
                DataMgr.playData.AttendCount = 1;
            }
        }

        for (int i = 0; i < arAttendItem.Length; ++i)
        {
            int iDay = i + 1;
            // Earlier days are done, and the current day is done once AttendGet is 2. For example,
            // AttendCount 3 with AttendGet 2 marks days 1 to 3; any other AttendGet marks only
            // days 1 and 2.
            bool bEqualDay = (iDay.Equals(DataMgr.playData.AttendCount)) ? true : false;
            bool bGetDone = ((iDay < DataMgr.playData.AttendCount) || (bEqualDay && DataMgr.playData.AttendGet.Equals(2))) ? true : false;
            arAttendItem[i].SetGetDone(bGetDone);
        }
    }

    public void ShowAttendPopup()
    {
        // A null slot array defers the popup through bAttend, and Start opens it later.
        if(arAttendItem == null)
        {
            // for early login
            bAttend = true;
            return;
        }
        
        SetAttendPopup();
        gameUIMgr.OpenPopupAttend();
        bAttend = false;
    }

    public bool BtnGetAttendPressed()
    {
        bool bRet = false;

        // Without network time a claim is refused unless this is the first attendance.
        if (TimeUtils.IsNetworkTime() == false && !bFirstAttend)
        {
            return false;
        }

        // attend value setting
        if (!DataMgr.playData.AttendGet.Equals(2))
        {
            bLoading = true;

            if (DataMgr.playData.AttendCount <= 0
            || DataMgr.playData.AttendCount > arAttendItem.Length)
            {
                DataMgr.playData.AttendCount = 1;
            }
            // AttendCount is 1-based, so day 1 uses slot and data index 0.
            int idaycnt = (int)DataMgr.playData.AttendCount - 1;
            arAttendItem[idaycnt].ShowGetDoneEfc();
            // default reward
            if (DataMgr.Instance.attendDataList[idaycnt].RewType == 9)
            {
               gameMgr.AddEquipBoxAccum(DataMgr.Instance.attendDataList[idaycnt].RewCnt);
            }
            
            // Set before saving so the stored play data records the claim and a repeat press
            // returns false.
            DataMgr.playData.AttendGet = 2;
            // get save data
            cmpConnectDBMgr.UpdatePlayData(DataMgr.playData);

            asGetDia.Play();
            bLoading = false;
            bRet = true;
        }

        return bRet;
    }
}
