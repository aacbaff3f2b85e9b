/*
 * Resolves battle actions against the two teams of characters held in parallel arrays: a
 * GameObject array for visibility and a CharFSM array for state. Most methods take an attacking
 * team, where 0 aims at the enemy arrays and 1 at the friendly arrays; team-scoped helpers such as
 * GetTeamsLowHp, GetTeamHighAtk, DecActiveReuseTimeAll and IncTargetAtk use the caller's own side
 * instead. A target counts only while its GameObject is active and its character is not dead.
 * After damage, PvP mode refreshes the struck team's HP display, and dungeon mode refreshes the HP
 * display of each friendly character that was hit. The bAllDamZero flag zeroes damage amounts but
 * still lets hits through, while it skips status effects entirely.
 */
using UnityEngine;
using BigInteger = ScottGarland.BigInteger;

public partial class BattleMgr : MonoBehaviour
{
    /// <summary>
    /// Returns the indices of the icnt lowest-HP living members of the attacker's own team, lowest
    /// first, or null for an unknown team. Slots that no character fills keep the team's fallback
    /// index (8 for friendly, I_SpawnEnemy for enemy), so callers receive a full-length array
    /// either way. An icnt of 0 gives an empty array.
    /// </summary>
    public int[] GetTeamsLowHp(int iatkteam, int icnt)
    {
        // lowIndices and lowHps are kept in step as a sorted list of (index, hp) pairs, in
        // ascending order of hp.
        int[] lowIndices = new int[icnt];

        float[] lowHps = new float[icnt];

        switch (iatkteam)
        {
            case 0:

                // Each slot is seeded with the fallback index and a sentinel HP of 1.1, so only a
                // character whose HP value is below 1.1 can take a slot.
                for (int slot = 0; slot < icnt; slot++)
                {
                    lowIndices[slot] = 8;

                    lowHps[slot] = 1.1f;
                }

                // The walk stops at iFriendlyCurMax or at the end of the character array,
                // whichever comes first.
                for (int index = 0; index < iFriendlyCurMax; index++)
                {
                    if (index >= arFriendlyChar.Length)
                        break;

                    if (arFriendlyGo[index].activeSelf && !arFriendlyChar[index].IsDead())
                    {
                        float hp = arFriendlyChar[index].GetCharHpFloat();

                        int candidate = index;

                        // Once the candidate beats a slot, every later slot shifts down by one and
                        // the pair in the last slot drops out. Example with icnt 2: HPs 0.5, 0.3
                        // and 0.8 for indices 0, 1 and 2 give [0, 8], then [1, 0], and 0.8 beats
                        // neither slot, so the result is [1, 0]. The comparison is strict, so on
                        // equal HP the earlier index stays ahead.
                        bool shifting = false;

                        for (int slot = 0; slot < icnt; slot++)
                        {
                            if (!shifting && hp < lowHps[slot])
                                shifting = true;

                            if (shifting)
                            {
                                // The displaced pair becomes the new candidate for the next slot
                                // down, which works like one pass of an insertion sort.
                                int displacedIndex = lowIndices[slot];

                                float displacedHp = lowHps[slot];

                                lowIndices[slot] = candidate;

                                lowHps[slot] = hp;

                                hp = displacedHp;

                                candidate = displacedIndex;
                            }
                        }
                    }
                }
                break;

            // Mirrors the friendly branch over the enemy arrays, with I_SpawnEnemy as the fallback
            // index.
            case 1:

                for (int slot = 0; slot < icnt; slot++)
                {
                    lowIndices[slot] = I_SpawnEnemy;

                    lowHps[slot] = 1.1f;
                }

                for (int index = 0; index < iEnemyCurMax; index++)
                {
                    if (index >= arEnemyChar.Length)
                        break;

                    if (arEnemyGo[index].activeSelf && !arEnemyChar[index].IsDead())
                    {
                        float hp = arEnemyChar[index].GetCharHpFloat();

                        int candidate = index;

                        bool shifting = false;

                        for (int slot = 0; slot < icnt; slot++)
                        {
                            if (!shifting && hp < lowHps[slot])
                                shifting = true;

                            if (shifting)
                            {
                                int displacedIndex = lowIndices[slot];

                                float displacedHp = lowHps[slot];

                                lowIndices[slot] = candidate;

                                lowHps[slot] = hp;

                                hp = displacedHp;

                                candidate = displacedIndex;
                            }
                        }
                    }
                }
                break;

            default:

                // Any team value other than 0 or 1 triggers CheckBattle before returning null, so
                // callers must handle a null result.
                CheckBattle();

                return null;
        }

        return lowIndices;
    }

    /// <summary>
    /// Returns the largest battle attack among living members of the given team. It returns 0 when
    /// nobody qualifies or when the team is neither 0 nor 1, so a 0 result does not tell those
    /// cases apart.
    /// </summary>
    public BigInteger GetTeamHighAtk(int iatkteam)
    {
        BigInteger highest = (BigInteger)0L;

        if (iatkteam == 0)
        {
            for (int index = 0; index < iFriendlyCurMax; index++)
            {
                if (index >= arFriendlyChar.Length)
                    break;

                // GetCharAtkBattle is called once for the comparison and again for the assignment;
                // the value kept is the second call's result.
                if (arFriendlyGo[index].activeSelf && !arFriendlyChar[index].IsDead() && highest < arFriendlyChar[index].GetCharAtkBattle())
                    highest = arFriendlyChar[index].GetCharAtkBattle();
            }
        }
        else if (iatkteam == 1)
        {
            for (int index = 0; index < iEnemyCurMax; index++)
            {
                if (index >= arEnemyChar.Length)
                    break;

                if (arEnemyGo[index].activeSelf && !arEnemyChar[index].IsDead() && highest < arEnemyChar[index].GetCharAtkBattle())
                    highest = arEnemyChar[index].GetCharAtkBattle();
            }
        }

        return highest;
    }

    /// <summary>
    /// Reports whether the opposing character at itarget has the type that attack type ictype
    /// counters. Attack type 0 matches target type 1 and attack type 1 matches target type 0; any
    /// other attack type, a negative target or an unknown team gives false.
    /// </summary>
    public bool GetTargetSynastry(int iatkteam, int itarget, int ictype)
    {
        if (itarget < 0)
            return false;

        // The target is taken from the opposite side: team 0 looks in the enemy arrays and team 1
        // in the friendly arrays.
        CharFSM target;

        if (iatkteam == 0)
            target = arEnemyChar[itarget];
        else if (iatkteam == 1)
            target = arFriendlyChar[itarget];
        else
            return false;

        switch (ictype)
        {
            case 0:
                return target.GetCType() == 1;

            case 1:
                return target.GetCType() == 0;

            default:
                return false;
        }
    }

    /// <summary>
    /// True only if the opposing character at itarget is active and not dead. A negative index or
    /// an unknown team gives false, but an index past the array end is not guarded here.
    /// </summary>
    public bool GetTargetAlive(int iatkteam, int itarget)
    {
        if (itarget < 0)
            return false;

        switch (iatkteam)
        {
            case 0:
                return arEnemyGo[itarget].activeSelf && !arEnemyChar[itarget].IsDead();

            case 1:
                return arFriendlyGo[itarget].activeSelf && !arFriendlyChar[itarget].IsDead();

            default:
                return false;
        }
    }

    /// <summary>
    /// Returns the opposing target's HP value, or 0 for a negative index or an unknown team. A dead
    /// target still returns its stored value, because liveness is not checked.
    /// </summary>
    public float GetTargetHp(int iatkteam, int itarget)
    {
        if (itarget < 0)
            return 0f;

        switch (iatkteam)
        {
            case 0:
                return arEnemyChar[itarget].GetCharHpFloat();

            case 1:
                return arFriendlyChar[itarget].GetCharHpFloat();

            default:
                return 0f;
        }
    }

    /// <summary>
    /// Gives the world position of an opposing character. Any index outside the array falls back to
    /// that side's spawn slot (I_SpawnEnemy for enemies, 8 for friendlies), so an invalid target
    /// still yields a usable point. An unknown team gives Vector3.zero.
    /// </summary>
    public Vector3 GetTargetPos(int iatkteam, int itarget)
    {
        switch (iatkteam)
        {
            case 0:

                if (itarget < 0 || itarget >= arEnemyChar.Length)
                    return arEnemyChar[I_SpawnEnemy].GetPosition();

                return arEnemyChar[itarget].GetPosition();

            case 1:

                if (itarget < 0 || itarget >= arFriendlyChar.Length)
                    return arFriendlyChar[8].GetPosition();

                return arFriendlyChar[itarget].GetPosition();

            default:
                return Vector3.zero;
        }
    }

    /// <summary>
    /// Mirror of GetTargetPos for the attacker's own side; FireBullet uses it for a projectile's
    /// start point.
    /// </summary>
    public Vector3 GetTeamPos(int iatkteam, int itarget)
    {
        switch (iatkteam)
        {
            case 0:

                if (itarget < 0 || itarget >= arFriendlyChar.Length)
                    return arFriendlyChar[8].GetPosition();

                return arFriendlyChar[itarget].GetPosition();

            case 1:

                if (itarget < 0 || itarget >= arEnemyChar.Length)
                    return arEnemyChar[I_SpawnEnemy].GetPosition();

                return arEnemyChar[itarget].GetPosition();

            default:
                return Vector3.zero;
        }
    }

    /// <summary>
    /// Gives the fallback slot index of the opposing side, the same one that GetTargetPos uses for
    /// out-of-range targets. An unknown team gives -1, which the damage methods treat as no target.
    /// </summary>
    public int GetTargetSpawn(int iatkteam)
    {
        switch (iatkteam)
        {
            case 0:
                return I_SpawnEnemy;

            case 1:
                return 8;

            default:
                return -1;
        }
    }

    /// <summary>
    /// Delivers an attack either as a pooled projectile or as instant damage. A negative bullet
    /// type, or a pool with no free bullet, sends the hit straight to SetTargetDamage. With a
    /// projectile, the bullet controller carries all damage arguments and applies them itself, so
    /// no damage happens here.
    /// </summary>
    public void FireBullet(int ibullettype, int iatkteam, int ifrom, int ictype, bool bcritical, float fdefign, BigInteger biatk, int itarget)
    {
        if (itarget < 0)
            return;

        // A negative bullet type means the attack has no projectile and lands at once.
        if (ibullettype < 0)
        {
            SetTargetDamage(iatkteam, ifrom, ictype, bcritical, fdefign, biatk, itarget);

            return;
        }

        // The first bullet that is neither active nor still playing is claimed; pool order decides
        // which one is used.
        foreach (BulletController bullet in arBulletCtrl)
        {
            if (bullet.gameObject.activeSelf || bullet.IsPlaying())
                continue;

            // Activating the object first marks the bullet as in use, so a later call in the same
            // frame skips it.
            bullet.gameObject.SetActive(true);

            bullet.PlayBullet(GetTeamPos(iatkteam, ifrom), GetTargetPos(iatkteam, itarget), ibullettype, iatkteam, ifrom, itarget, ictype, bcritical, fdefign, biatk);

            return;
        }

        // Reached only when every pooled bullet is busy. The hit still lands immediately, so
        // attacks are never lost to pool exhaustion.
        SetTargetDamage(iatkteam, ifrom, ictype, bcritical, fdefign, biatk, itarget);
    }

    /// <summary>
    /// Applies one precomputed hit to a single opposing character, passing true as SetDamage's
    /// final flag. Dead or inactive targets, negative indices and unknown teams are ignored
    /// silently.
    /// </summary>
    public void SetTargetDamage(int iatkteam, int ifrom, int ictype, bool bcritical, float fdefign, BigInteger biatk, int itarget)
    {
        if (itarget < 0)
            return;

        // bAllDamZero zeroes the amount but still calls SetDamage, so the hit goes through with
        // nothing subtracted.
        if (bAllDamZero)
            biatk = (BigInteger)0L;

        switch (iatkteam)
        {
            case 0:

                if (!arEnemyGo[itarget].activeSelf || arEnemyChar[itarget].IsDead())
                    return;

                arEnemyChar[itarget].SetDamage(bcritical, fdefign, ictype, biatk, ifrom, true);

                // The struck side's PvP HP display is refreshed: side 1 when enemies take damage
                // and side 0 when friendlies do.
                if (bPvp)
                    UpdatePvpTeamHp(1);

                return;

            case 1:

                if (!arFriendlyGo[itarget].activeSelf || arFriendlyChar[itarget].IsDead())
                    return;

                arFriendlyChar[itarget].SetDamage(bcritical, fdefign, ictype, biatk, ifrom, true);

                // Dungeon mode refreshes the per-character display only for friendly characters,
                // because enemy damage has no such hook.
                if (bDungeon)
                    UpdateDgCharItem(itarget);

                if (bPvp)
                    UpdatePvpTeamHp(0);

                return;
        }
    }

    /// <summary>
    /// Identical to SetTargetDamage except that it passes false as SetDamage's final flag. The
    /// parameter order also differs, with itarget before bcritical, so positional calls must not be
    /// copied between the two.
    /// </summary>
    public void SetTargetDamageNoReflect(int iatkteam, int ifrom, int ictype, int itarget, bool bcritical, float fdefign, BigInteger biatk)
    {
        if (itarget < 0)
            return;

        if (bAllDamZero)
            biatk = (BigInteger)0L;

        switch (iatkteam)
        {
            case 0:

                if (!arEnemyGo[itarget].activeSelf || arEnemyChar[itarget].IsDead())
                    return;

                arEnemyChar[itarget].SetDamage(bcritical, fdefign, ictype, biatk, ifrom, false);

                if (bPvp)
                    UpdatePvpTeamHp(1);

                return;

            case 1:

                if (!arFriendlyGo[itarget].activeSelf || arFriendlyChar[itarget].IsDead())
                    return;

                arFriendlyChar[itarget].SetDamage(bcritical, fdefign, ictype, biatk, ifrom, false);

                if (bDungeon)
                    UpdateDgCharItem(itarget);

                if (bPvp)
                    UpdatePvpTeamHp(0);

                return;
        }
    }

    /// <summary>
    /// Damages every living opposing character whose position lies inside bounds. Each target gets
    /// its own critical roll and counter-type check, which pick one of four precomputed amounts.
    /// </summary>
    public void SetTargetDamageInside(int iatkteam, int ifrom, int ictype, int icritical, float fdefign, BigInteger biatk, BigInteger biatksyn, BigInteger bicrt, BigInteger bicrtsyn, Bounds bounds)
    {
        // All four amounts are zeroed together, so no combination of critical and counter type can
        // slip damage through.
        if (bAllDamZero)
        {
            biatk = (BigInteger)0L;

            biatksyn = (BigInteger)0L;

            bicrt = (BigInteger)0L;

            bicrtsyn = (BigInteger)0L;
        }

        switch (iatkteam)
        {
            case 0:

                // The loop runs over the GameObject array's length, without the character-array
                // bound that SetTargetDamageAll adds.
                for (int index = 0; index < arEnemyGo.Length; index++)
                {
                    if (!arEnemyGo[index].activeSelf || arEnemyChar[index].IsDead())
                        continue;

                    if (!bounds.Contains(arEnemyChar[index].GetPosition()))
                        continue;

                    // The critical roll is made separately for each target, so one area hit can
                    // crit some targets and not others.
                    bool critical = Singleton<CRateMgr>.Instance.IsWithinBound(icritical);

                    // Counter type and critical status select the amount: both give bicrtsyn,
                    // counter type alone gives biatksyn, critical alone gives bicrt and neither
                    // gives biatk.
                    BigInteger damage = GetTargetSynastry(iatkteam, index, ictype) ? (critical ? bicrtsyn : biatksyn) : (critical ? bicrt : biatk);

                    arEnemyChar[index].SetDamage(critical, fdefign, ictype, damage, ifrom, true);
                }

                // The PvP refresh runs once after the loop, even if no target was inside the
                // bounds.
                if (bPvp)
                    UpdatePvpTeamHp(1);

                return;

            case 1:

                for (int index = 0; index < arFriendlyGo.Length; index++)
                {
                    if (!arFriendlyGo[index].activeSelf || arFriendlyChar[index].IsDead())
                        continue;

                    if (!bounds.Contains(arFriendlyChar[index].GetPosition()))
                        continue;

                    bool critical = Singleton<CRateMgr>.Instance.IsWithinBound(icritical);

                    BigInteger damage = GetTargetSynastry(iatkteam, index, ictype) ? (critical ? bicrtsyn : biatksyn) : (critical ? bicrt : biatk);

                    arFriendlyChar[index].SetDamage(critical, fdefign, ictype, damage, ifrom, true);

                    if (bDungeon)
                        UpdateDgCharItem(index);
                }

                if (bPvp)
                    UpdatePvpTeamHp(0);

                return;
        }
    }

    /// <summary>
    /// Same as SetTargetDamageInside without the position test, so every living opposing character
    /// is hit. The loop also stops at the end of the character array.
    /// </summary>
    public void SetTargetDamageAll(int iatkteam, int ifrom, int ictype, int icritical, float fdefign, BigInteger biatk, BigInteger biatksyn, BigInteger bicrt, BigInteger bicrtsyn)
    {
        if (bAllDamZero)
        {
            biatk = (BigInteger)0L;

            biatksyn = (BigInteger)0L;

            bicrt = (BigInteger)0L;

            bicrtsyn = (BigInteger)0L;
        }

        switch (iatkteam)
        {
            case 0:

                for (int index = 0; index < arEnemyGo.Length; index++)
                {
                    if (index >= arEnemyChar.Length)
                        break;

                    if (!arEnemyGo[index].activeSelf || arEnemyChar[index].IsDead())
                        continue;

                    bool critical = Singleton<CRateMgr>.Instance.IsWithinBound(icritical);

                    BigInteger damage = GetTargetSynastry(iatkteam, index, ictype) ? (critical ? bicrtsyn : biatksyn) : (critical ? bicrt : biatk);

                    arEnemyChar[index].SetDamage(critical, fdefign, ictype, damage, ifrom, true);
                }

                if (bPvp)
                    UpdatePvpTeamHp(1);

                return;

            case 1:

                for (int index = 0; index < arFriendlyGo.Length; index++)
                {
                    if (index >= arFriendlyChar.Length)
                        break;

                    if (!arFriendlyGo[index].activeSelf || arFriendlyChar[index].IsDead())
                        continue;

                    bool critical = Singleton<CRateMgr>.Instance.IsWithinBound(icritical);

                    BigInteger damage = GetTargetSynastry(iatkteam, index, ictype) ? (critical ? bicrtsyn : biatksyn) : (critical ? bicrt : biatk);

                    arFriendlyChar[index].SetDamage(critical, fdefign, ictype, damage, ifrom, true);

                    if (bDungeon)
                        UpdateDgCharItem(index);
                }

                if (bPvp)
                    UpdatePvpTeamHp(0);

                return;
        }
    }

    /// <summary>
    /// Applies percentage-based damage through SetDamageHpRate to one opposing character, with the
    /// same liveness, dungeon and PvP handling as SetTargetDamage. What the rate is a percentage of
    /// is decided inside SetDamageHpRate.
    /// </summary>
    public void SetTargetDamageHpRate(int iatkteam, int ifrom, int ictype, int itarget, float fdamrate)
    {
        if (itarget < 0)
            return;

        // Zeroing the rate keeps the call, and anything SetDamageHpRate triggers, while removing
        // the damage itself.
        if (bAllDamZero)
            fdamrate = 0f;

        switch (iatkteam)
        {
            case 0:

                if (!arEnemyGo[itarget].activeSelf || arEnemyChar[itarget].IsDead())
                    return;

                arEnemyChar[itarget].SetDamageHpRate(ictype, fdamrate, ifrom, true);

                if (bPvp)
                    UpdatePvpTeamHp(1);

                return;

            case 1:

                if (!arFriendlyGo[itarget].activeSelf || arFriendlyChar[itarget].IsDead())
                    return;

                arFriendlyChar[itarget].SetDamageHpRate(ictype, fdamrate, ifrom, true);

                if (bDungeon)
                    UpdateDgCharItem(itarget);

                if (bPvp)
                    UpdatePvpTeamHp(0);

                return;
        }
    }

    /// <summary>
    /// Area version of the rate-based hit: each living opposing character inside bounds receives
    /// the same rate. No critical roll or counter-type check is made.
    /// </summary>
    public void SetTargetDamageInsideHpRate(int iatkteam, int ifrom, int ictype, float fdamrate, Bounds bounds)
    {
        if (bAllDamZero)
            fdamrate = 0f;

        switch (iatkteam)
        {
            case 0:

                for (int index = 0; index < arEnemyGo.Length; index++)
                {
                    if (!arEnemyGo[index].activeSelf || arEnemyChar[index].IsDead())
                        continue;

                    if (!bounds.Contains(arEnemyChar[index].GetPosition()))
                        continue;

                    arEnemyChar[index].SetDamageHpRate(ictype, fdamrate, ifrom, true);
                }

                if (bPvp)
                    UpdatePvpTeamHp(1);

                return;

            case 1:

                for (int index = 0; index < arFriendlyGo.Length; index++)
                {
                    if (!arFriendlyGo[index].activeSelf || arFriendlyChar[index].IsDead())
                        continue;

                    if (!bounds.Contains(arFriendlyChar[index].GetPosition()))
                        continue;

                    arFriendlyChar[index].SetDamageHpRate(ictype, fdamrate, ifrom, true);

                    if (bDungeon)
                        UpdateDgCharItem(index);
                }

                if (bPvp)
                    UpdatePvpTeamHp(0);

                return;
        }
    }

    /// <summary>
    /// Rate-based hit on every living opposing character, bounded by both array lengths.
    /// </summary>
    public void SetTargetDamageAllHpRate(int iatkteam, int ifrom, int ictype, float fdamrate)
    {
        if (bAllDamZero)
            fdamrate = 0f;

        switch (iatkteam)
        {
            case 0:

                for (int index = 0; index < arEnemyGo.Length; index++)
                {
                    if (index >= arEnemyChar.Length)
                        break;

                    if (!arEnemyGo[index].activeSelf || arEnemyChar[index].IsDead())
                        continue;

                    arEnemyChar[index].SetDamageHpRate(ictype, fdamrate, ifrom, true);
                }

                if (bPvp)
                    UpdatePvpTeamHp(1);

                return;

            case 1:

                for (int index = 0; index < arFriendlyGo.Length; index++)
                {
                    if (index >= arFriendlyChar.Length)
                        break;

                    if (!arFriendlyGo[index].activeSelf || arFriendlyChar[index].IsDead())
                        continue;

                    arFriendlyChar[index].SetDamageHpRate(ictype, fdamrate, ifrom, true);

                    if (bDungeon)
                        UpdateDgCharItem(index);
                }

                if (bPvp)
                    UpdatePvpTeamHp(0);

                return;
        }
    }

    /// <summary>
    /// Overload of SetTargetDamage that strikes only when the target's current HP value lies within
    /// fhpfrom to fhpto, both ends inclusive. For example, with a window of 0 to 0.5, a target at
    /// 0.5 is hit and one at 0.6 is skipped.
    /// </summary>
    public void SetTargetDamage(int iatkteam, int ifrom, int ictype, bool bcritical, float fdefign, BigInteger biatk, int itarget, float fhpfrom, float fhpto)
    {
        if (itarget < 0)
            return;

        if (bAllDamZero)
            biatk = (BigInteger)0L;

        switch (iatkteam)
        {
            case 0:

                if (!arEnemyGo[itarget].activeSelf || arEnemyChar[itarget].IsDead())
                    return;

                // The window is checked after the liveness test, and a target outside it is
                // skipped silently without any PvP refresh.
                if (arEnemyChar[itarget].GetCharHpFloat() < fhpfrom || arEnemyChar[itarget].GetCharHpFloat() > fhpto)
                    return;

                arEnemyChar[itarget].SetDamage(bcritical, fdefign, ictype, biatk, ifrom, true);

                if (bPvp)
                    UpdatePvpTeamHp(1);

                return;

            case 1:

                if (!arFriendlyGo[itarget].activeSelf || arFriendlyChar[itarget].IsDead())
                    return;

                if (arFriendlyChar[itarget].GetCharHpFloat() < fhpfrom || arFriendlyChar[itarget].GetCharHpFloat() > fhpto)
                    return;

                arFriendlyChar[itarget].SetDamage(bcritical, fdefign, ictype, biatk, ifrom, true);

                if (bDungeon)
                    UpdateDgCharItem(itarget);

                if (bPvp)
                    UpdatePvpTeamHp(0);

                return;
        }
    }

    /// <summary>
    /// Area hit as in the other SetTargetDamageInside, with the HP window as an extra filter. The
    /// filter is applied before the critical roll, so skipped targets use up no random draws.
    /// </summary>
    public void SetTargetDamageInside(int iatkteam, int ifrom, int ictype, int icritical, float fdefign, BigInteger biatk, BigInteger biatksyn, BigInteger bicrt, BigInteger bicrtsyn, Bounds bounds, float fhpfrom, float fhpto)
    {
        if (bAllDamZero)
        {
            biatk = (BigInteger)0L;

            biatksyn = (BigInteger)0L;

            bicrt = (BigInteger)0L;

            bicrtsyn = (BigInteger)0L;
        }

        switch (iatkteam)
        {
            case 0:

                for (int index = 0; index < arEnemyGo.Length; index++)
                {
                    if (!arEnemyGo[index].activeSelf || arEnemyChar[index].IsDead())
                        continue;

                    if (!bounds.Contains(arEnemyChar[index].GetPosition()))
                        continue;

                    if (arEnemyChar[index].GetCharHpFloat() < fhpfrom || arEnemyChar[index].GetCharHpFloat() > fhpto)
                        continue;

                    bool critical = Singleton<CRateMgr>.Instance.IsWithinBound(icritical);

                    BigInteger damage = GetTargetSynastry(iatkteam, index, ictype) ? (critical ? bicrtsyn : biatksyn) : (critical ? bicrt : biatk);

                    arEnemyChar[index].SetDamage(critical, fdefign, ictype, damage, ifrom, true);
                }

                if (bPvp)
                    UpdatePvpTeamHp(1);

                return;

            case 1:

                for (int index = 0; index < arFriendlyGo.Length; index++)
                {
                    if (!arFriendlyGo[index].activeSelf || arFriendlyChar[index].IsDead())
                        continue;

                    if (!bounds.Contains(arFriendlyChar[index].GetPosition()))
                        continue;

                    if (arFriendlyChar[index].GetCharHpFloat() < fhpfrom || arFriendlyChar[index].GetCharHpFloat() > fhpto)
                        continue;

                    bool critical = Singleton<CRateMgr>.Instance.IsWithinBound(icritical);

                    BigInteger damage = GetTargetSynastry(iatkteam, index, ictype) ? (critical ? bicrtsyn : biatksyn) : (critical ? bicrt : biatk);

                    arFriendlyChar[index].SetDamage(critical, fdefign, ictype, damage, ifrom, true);

                    if (bDungeon)
                        UpdateDgCharItem(index);
                }

                if (bPvp)
                    UpdatePvpTeamHp(0);

                return;
        }
    }

    /// <summary>
    /// Hit on every opposing character, filtered by the inclusive HP window before the critical
    /// roll and damage selection.
    /// </summary>
    public void SetTargetDamageAll(int iatkteam, int ifrom, int ictype, int icritical, float fdefign, BigInteger biatk, BigInteger biatksyn, BigInteger bicrt, BigInteger bicrtsyn, float fhpfrom, float fhpto)
    {
        if (bAllDamZero)
        {
            biatk = (BigInteger)0L;

            biatksyn = (BigInteger)0L;

            bicrt = (BigInteger)0L;

            bicrtsyn = (BigInteger)0L;
        }

        switch (iatkteam)
        {
            case 0:

                for (int index = 0; index < arEnemyGo.Length; index++)
                {
                    if (index >= arEnemyChar.Length)
                        break;

                    if (!arEnemyGo[index].activeSelf || arEnemyChar[index].IsDead())
                        continue;

                    if (arEnemyChar[index].GetCharHpFloat() < fhpfrom || arEnemyChar[index].GetCharHpFloat() > fhpto)
                        continue;

                    bool critical = Singleton<CRateMgr>.Instance.IsWithinBound(icritical);

                    BigInteger damage = GetTargetSynastry(iatkteam, index, ictype) ? (critical ? bicrtsyn : biatksyn) : (critical ? bicrt : biatk);

                    arEnemyChar[index].SetDamage(critical, fdefign, ictype, damage, ifrom, true);
                }

                if (bPvp)
                    UpdatePvpTeamHp(1);

                return;

            case 1:

                for (int index = 0; index < arFriendlyGo.Length; index++)
                {
                    if (index >= arFriendlyChar.Length)
                        break;

                    if (!arFriendlyGo[index].activeSelf || arFriendlyChar[index].IsDead())
                        continue;

                    if (arFriendlyChar[index].GetCharHpFloat() < fhpfrom || arFriendlyChar[index].GetCharHpFloat() > fhpto)
                        continue;

                    bool critical = Singleton<CRateMgr>.Instance.IsWithinBound(icritical);

                    BigInteger damage = GetTargetSynastry(iatkteam, index, ictype) ? (critical ? bicrtsyn : biatksyn) : (critical ? bicrt : biatk);

                    arFriendlyChar[index].SetDamage(critical, fdefign, ictype, damage, ifrom, true);

                    if (bDungeon)
                        UpdateDgCharItem(index);
                }

                if (bPvp)
                    UpdatePvpTeamHp(0);

                return;
        }
    }

    /// <summary>
    /// Single-target rate-based hit that is applied only when the target's HP value is within the
    /// inclusive window.
    /// </summary>
    public void SetTargetDamageHpRate(int iatkteam, int ifrom, int ictype, int itarget, float fdamrate, float fhpfrom, float fhpto)
    {
        if (itarget < 0)
            return;

        if (bAllDamZero)
            fdamrate = 0f;

        switch (iatkteam)
        {
            case 0:

                if (!arEnemyGo[itarget].activeSelf || arEnemyChar[itarget].IsDead())
                    return;

                if (arEnemyChar[itarget].GetCharHpFloat() < fhpfrom || arEnemyChar[itarget].GetCharHpFloat() > fhpto)
                    return;

                arEnemyChar[itarget].SetDamageHpRate(ictype, fdamrate, ifrom, true);

                if (bPvp)
                    UpdatePvpTeamHp(1);

                return;

            case 1:

                if (!arFriendlyGo[itarget].activeSelf || arFriendlyChar[itarget].IsDead())
                    return;

                if (arFriendlyChar[itarget].GetCharHpFloat() < fhpfrom || arFriendlyChar[itarget].GetCharHpFloat() > fhpto)
                    return;

                arFriendlyChar[itarget].SetDamageHpRate(ictype, fdamrate, ifrom, true);

                if (bDungeon)
                    UpdateDgCharItem(itarget);

                if (bPvp)
                    UpdatePvpTeamHp(0);

                return;
        }
    }

    /// <summary>
    /// Area rate-based hit with three filters in order: liveness, position inside bounds, then the
    /// inclusive HP window.
    /// </summary>
    public void SetTargetDamageInsideHpRate(int iatkteam, int ifrom, int ictype, float fdamrate, Bounds bounds, float fhpfrom, float fhpto)
    {
        if (bAllDamZero)
            fdamrate = 0f;

        switch (iatkteam)
        {
            case 0:

                for (int index = 0; index < arEnemyGo.Length; index++)
                {
                    if (!arEnemyGo[index].activeSelf || arEnemyChar[index].IsDead())
                        continue;

                    if (!bounds.Contains(arEnemyChar[index].GetPosition()))
                        continue;

                    if (arEnemyChar[index].GetCharHpFloat() < fhpfrom || arEnemyChar[index].GetCharHpFloat() > fhpto)
                        continue;

                    arEnemyChar[index].SetDamageHpRate(ictype, fdamrate, ifrom, true);
                }

                if (bPvp)
                    UpdatePvpTeamHp(1);

                return;

            case 1:

                for (int index = 0; index < arFriendlyGo.Length; index++)
                {
                    if (!arFriendlyGo[index].activeSelf || arFriendlyChar[index].IsDead())
                        continue;

                    if (!bounds.Contains(arFriendlyChar[index].GetPosition()))
                        continue;

                    if (arFriendlyChar[index].GetCharHpFloat() < fhpfrom || arFriendlyChar[index].GetCharHpFloat() > fhpto)
                        continue;

                    arFriendlyChar[index].SetDamageHpRate(ictype, fdamrate, ifrom, true);

                    if (bDungeon)
                        UpdateDgCharItem(index);
                }

                if (bPvp)
                    UpdatePvpTeamHp(0);

                return;
        }
    }

    /// <summary>
    /// Rate-based hit on every living opposing character whose HP value falls within the inclusive
    /// window.
    /// </summary>
    public void SetTargetDamageAllHpRate(int iatkteam, int ifrom, int ictype, float fdamrate, float fhpfrom, float fhpto)
    {
        if (bAllDamZero)
            fdamrate = 0f;

        switch (iatkteam)
        {
            case 0:

                for (int index = 0; index < arEnemyGo.Length; index++)
                {
                    if (index >= arEnemyChar.Length)
                        break;

                    if (!arEnemyGo[index].activeSelf || arEnemyChar[index].IsDead())
                        continue;

                    if (arEnemyChar[index].GetCharHpFloat() < fhpfrom || arEnemyChar[index].GetCharHpFloat() > fhpto)
                        continue;

                    arEnemyChar[index].SetDamageHpRate(ictype, fdamrate, ifrom, true);
                }

                if (bPvp)
                    UpdatePvpTeamHp(1);

                return;

            case 1:

                for (int index = 0; index < arFriendlyGo.Length; index++)
                {
                    if (index >= arFriendlyChar.Length)
                        break;

                    if (!arFriendlyGo[index].activeSelf || arFriendlyChar[index].IsDead())
                        continue;

                    if (arFriendlyChar[index].GetCharHpFloat() < fhpfrom || arFriendlyChar[index].GetCharHpFloat() > fhpto)
                        continue;

                    arFriendlyChar[index].SetDamageHpRate(ictype, fdamrate, ifrom, true);

                    if (bDungeon)
                        UpdateDgCharItem(index);
                }

                if (bPvp)
                    UpdatePvpTeamHp(0);

                return;
        }
    }

    /// <summary>
    /// Applies a status effect of type subefctype, with rate, duration and damage values, to one
    /// living opposing character via SetUnusual. No PvP or dungeon refresh follows, because this
    /// path deals no direct hit.
    /// </summary>
    public void SetTargetSubEfc(int iatkteam, Global.eSkillSubEfcType subefctype, int irate, float ftime, BigInteger bidam, int itarget)
    {
        // Unlike the damage methods, bAllDamZero cancels the effect completely instead of applying
        // it with zero damage.
        if (bAllDamZero)
            return;

        if (itarget < 0)
            return;

        switch (iatkteam)
        {
            case 0:

                if (!arEnemyGo[itarget].activeSelf || arEnemyChar[itarget].IsDead())
                    return;

                arEnemyChar[itarget].SetUnusual(subefctype, irate, ftime, bidam);

                return;

            case 1:

                if (!arFriendlyGo[itarget].activeSelf || arFriendlyChar[itarget].IsDead())
                    return;

                arFriendlyChar[itarget].SetUnusual(subefctype, irate, ftime, bidam);

                return;
        }
    }

    /// <summary>
    /// Applies the status effect to each living opposing character inside bounds, using identical
    /// parameters for every target.
    /// </summary>
    public void SetTargetSubEfcInside(int iatkteam, Global.eSkillSubEfcType subefctype, int irate, float ftime, BigInteger bidam, Bounds bounds)
    {
        if (bAllDamZero)
            return;

        switch (iatkteam)
        {
            case 0:

                for (int index = 0; index < arEnemyGo.Length; index++)
                {
                    if (!arEnemyGo[index].activeSelf || arEnemyChar[index].IsDead())
                        continue;

                    if (!bounds.Contains(arEnemyChar[index].GetPosition()))
                        continue;

                    arEnemyChar[index].SetUnusual(subefctype, irate, ftime, bidam);
                }

                return;

            case 1:

                for (int index = 0; index < arFriendlyGo.Length; index++)
                {
                    if (!arFriendlyGo[index].activeSelf || arFriendlyChar[index].IsDead())
                        continue;

                    if (!bounds.Contains(arFriendlyChar[index].GetPosition()))
                        continue;

                    arFriendlyChar[index].SetUnusual(subefctype, irate, ftime, bidam);
                }

                return;
        }
    }

    /// <summary>
    /// Applies the status effect to every living opposing character, bounded by both array lengths.
    /// </summary>
    public void SetTargetSubEfcAll(int iatkteam, Global.eSkillSubEfcType subefctype, int irate, float ftime, BigInteger bidam)
    {
        if (bAllDamZero)
            return;

        switch (iatkteam)
        {
            case 0:

                for (int index = 0; index < arEnemyGo.Length; index++)
                {
                    if (index >= arEnemyChar.Length)
                        break;

                    if (!arEnemyGo[index].activeSelf || arEnemyChar[index].IsDead())
                        continue;

                    arEnemyChar[index].SetUnusual(subefctype, irate, ftime, bidam);
                }

                return;

            case 1:

                for (int index = 0; index < arFriendlyGo.Length; index++)
                {
                    if (index >= arFriendlyChar.Length)
                        break;

                    if (!arFriendlyGo[index].activeSelf || arFriendlyChar[index].IsDead())
                        continue;

                    arFriendlyChar[index].SetUnusual(subefctype, irate, ftime, bidam);
                }

                return;
        }
    }

    /// <summary>
    /// Shortens the active-skill reuse timer by fdectime for each living member of the caller's own
    /// team. Team 0 here means the friendly arrays, the reverse of the targeting methods. The loop
    /// is limited by the team's current count and by the character array length.
    /// </summary>
    public void DecActiveReuseTimeAll(int iatkteam, float fdectime)
    {
        switch (iatkteam)
        {
            case 0:

                for (int index = 0; index < iFriendlyCurMax; index++)
                {
                    if (index >= arFriendlyChar.Length)
                        break;

                    if (arFriendlyGo[index].activeSelf && !arFriendlyChar[index].IsDead())
                        arFriendlyChar[index].DecActiveReuseTime(fdectime);
                }

                return;

            case 1:

                for (int index = 0; index < iEnemyCurMax; index++)
                {
                    if (index >= arEnemyChar.Length)
                        break;

                    if (arEnemyGo[index].activeSelf && !arEnemyChar[index].IsDead())
                        arEnemyChar[index].DecActiveReuseTime(fdectime);
                }

                return;
        }
    }

    /// <summary>
    /// Raises attack by fpercent for ftime on one living member of the caller's own side, so team 0
    /// buffs friendlies and team 1 buffs enemies. The -1 passed to IncAtk is forwarded unchanged.
    /// </summary>
    public void IncTargetAtk(int iatkteam, int itarget, float fpercent, float ftime)
    {
        if (itarget < 0)
            return;

        switch (iatkteam)
        {
            case 0:

                // Indices past the array end are not guarded, so callers must pass a valid slot of
                // their own team.
                if (!arFriendlyGo[itarget].activeSelf || arFriendlyChar[itarget].IsDead())
                    return;

                arFriendlyChar[itarget].IncAtk(fpercent, ftime, -1);

                return;

            case 1:

                if (!arEnemyGo[itarget].activeSelf || arEnemyChar[itarget].IsDead())
                    return;

                arEnemyChar[itarget].IncAtk(fpercent, ftime, -1);

                return;
        }
    }
}
