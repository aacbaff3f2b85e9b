using UnityEngine;

/// <summary>
/// Timer of one quest, beside its QuestItem row. It counts the cycle down in game time; at the end
/// an auto quest is paid through QuestMgr.GetTimeReward and starts again, and a manual quest stops
/// at 0 and waits for the row's collect button.
/// </summary>
public class QuestItemgr : MonoBehaviour {

	protected int iIndex = -1;
	protected QuestMgr questMgr;
	protected QuestItem questItem;

	protected bool bActive = false;
	protected bool bAuto = false;
	protected float fCycleTime = 0;
	/// <summary>
	/// Seconds left in the cycle; negative until a cycle is first set.
	/// </summary>
	protected float fRemainTime = -1f;


	void Update()
	{
		if (!bActive || fCycleTime <= 0 || fRemainTime < 0)
			return;

		// A manual quest that finished waits for collection.
		if (!bAuto && fRemainTime <= 0)
			return;

		fRemainTime -= Time.deltaTime;
		if (fRemainTime <= 0)
		{
			if (bAuto)
			{
				// One payout per finished cycle, so a long frame cannot lose a cycle.
				while (fRemainTime <= 0)
				{
					questMgr.GetTimeReward(iIndex);
					fRemainTime += fCycleTime;
				}
			}
			else
			{
				fRemainTime = 0;
				questItem.SetRewardReady(true);
			}
		}
		questItem.SetGauge(1f - fRemainTime / fCycleTime);
	}

	public void SetIndex(int idx)
	{
		iIndex = idx;
	}

	public void SetQuestMgrItem(QuestMgr mgr, QuestItem item)
	{
		questMgr = mgr;
		questItem = item;
	}

	public void SetAuto(bool bauto)
	{
		bAuto = bauto;
	}

	/// <summary>
	/// Starts or stops the countdown. brestart begins a full new cycle; otherwise the time left is
	/// kept (a first call starts a full cycle).
	/// </summary>
	public void SetTime(bool bactive, float fcycletime, bool brestart)
	{
		bActive = bactive;
		fCycleTime = fcycletime;
		if (brestart || fRemainTime < 0)
			fRemainTime = fcycletime;
		else if (fRemainTime > fcycletime)
			fRemainTime = fcycletime;
		if (bActive && fCycleTime > 0)
			questItem.SetGauge(1f - fRemainTime / fCycleTime);
	}

	/// <summary>
	/// The cycle length changed: the part already done is kept in proportion.
	/// </summary>
	public void ReInitTime(float fcycletime)
	{
		if (fCycleTime > 0 && fRemainTime >= 0)
			fRemainTime = fRemainTime / fCycleTime * fcycletime;
		fCycleTime = fcycletime;
	}

	public float GetRemainTime()
	{
		if (fRemainTime < 0)
			return fCycleTime;
		return fRemainTime;
	}

	/// <summary>
	/// Sets the time left (offline catch-up). 0 on a manual quest means a finished cycle waiting to
	/// be collected.
	/// </summary>
	public void SetRemainTime(float fremaintime)
	{
		fRemainTime = fremaintime;
		if (!bAuto && bActive && fRemainTime <= 0)
		{
			fRemainTime = 0;
			questItem.SetRewardReady(true);
		}
	}

	/// <summary>
	/// Starts a new full cycle (on collect).
	/// </summary>
	public void ResetTime()
	{
		fRemainTime = fCycleTime;
		questItem.SetRewardReady(false);
		questItem.SetGauge(0);
	}
}
