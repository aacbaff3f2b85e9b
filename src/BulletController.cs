using UnityEngine;
using ScottGarland;

/// <summary>
/// A pooled projectile. BattleMgr activates a free one and starts it; it flies from the shooter to
/// the target, then lands the hit through BattleMgr.SetTargetDamage (what BattleMgr does itself
/// when no bullet is free) and deactivates.
/// </summary>
public class BulletController : MonoBehaviour {

	protected BattleMgr battleMgr;

	/// <summary>
	/// One look per bullet type; only the fired type is shown.
	/// </summary>
	[SerializeField]	protected GameObject[] arGoBullet;
	[SerializeField]	protected float fSpeed = 12f;

	protected bool bPlaying = false;
	protected Vector3 v3From;
	protected Vector3 v3To;
	protected float fFlyTime;
	protected float fTick;

	protected int iAtkTeam;
	protected int iFrom;
	protected int iTarget;
	protected int iCType;
	protected bool bCritical;
	protected float fDefIgn;
	protected BigInteger biAtk;

	public void SetBattleMgr(BattleMgr mgr)
	{
		battleMgr = mgr;
	}

	public bool IsPlaying()
	{
		return bPlaying;
	}

	public void PlayBullet(Vector3 v3from, Vector3 v3to, int ibullettype, int iatkteam, int ifrom, int itarget, int ictype, bool bcritical, float fdefign, BigInteger biatk)
	{
		v3From = v3from;
		v3To = v3to;
		iAtkTeam = iatkteam;
		iFrom = ifrom;
		iTarget = itarget;
		iCType = ictype;
		bCritical = bcritical;
		fDefIgn = fdefign;
		biAtk = biatk;

		if (arGoBullet != null)
			for (int i = 0; i < arGoBullet.Length; i++)
				arGoBullet[i].SetActive(i == ibullettype);

		fFlyTime = (fSpeed > 0) ? Vector3.Distance(v3from, v3to) / fSpeed : 0f;
		fTick = 0;
		transform.position = v3from;
		bPlaying = true;
	}

	void OnDisable()
	{
		// A bullet put away mid-flight (battle reset) is free again; its hit is dropped.
		bPlaying = false;
	}

	void Update()
	{
		if (!bPlaying)
			return;

		fTick += Time.deltaTime;
		if (fTick < fFlyTime)
		{
			transform.position = Vector3.Lerp(v3From, v3To, fTick / fFlyTime);
			return;
		}

		transform.position = v3To;
		bPlaying = false;
		battleMgr.SetTargetDamage(iAtkTeam, iFrom, iCType, bCritical, fDefIgn, biAtk, iTarget);
		gameObject.SetActive(false);
	}
}
