/*
 * Drives a per-object state machine: each frame Update schedules, through Unity's Invoke, the
 * method whose name matches the current eState, and subclasses override those per-state methods.
 * SetState filters requests: it ignores inactive objects, dead objects and repeats, and turns
 * blocked Move or Attack into Idle. SetStateForce skips these checks. Both setters keep bDead and
 * the death timer in step with the Die state and send the state's integer to the Animator
 * parameter "iState".
 */
using UnityEngine;

public class FSMBase : MonoBehaviour
{
    protected bool bDead;
    protected bool bBattleNow;
    protected bool bAttackable;
    protected bool bCanMove = true;
    protected bool bCanAttack = true;

    /// <summary>
    /// Seconds spent in Die: reset to zero on entering Die, then grown by Die() each frame.
    /// </summary>
    protected float fDeadTick;

    /// <summary>
    /// Member names must match the per-state method names, since Update invokes by name, and their
    /// order sets the integers sent to the Animator (Idle 0 through Stun 7).
    /// </summary>
    public enum eState
    {
        Idle,
        Move,
        Attack,
        Damage,
        Die,
        Clear,
        Skill,
        Stun
    };

    protected eState state;

    protected GameObject goSelf;

    [SerializeField]            // inspector
    protected Transform trfSelf;

    [SerializeField]
    protected CharacterController charController;

    [SerializeField]
    protected Animator animator;

    protected virtual void Awake()
    {
        goSelf = gameObject;
    }

    protected virtual void Update()
    {
        Invoke(state.ToString(), 0f);
    }

    public void SetBattleNow(bool bable)
    {
        bBattleNow = bable;
    }

    public bool GetBattleNow()
    {
        return bBattleNow;
    }

    public void SetCanMove(bool bable)
    {
        bCanMove = bable;
    }

    public bool GetCanMove()
    {
        return bCanMove;
    }

    public void SetCanAttack(bool bable)
    {
        bCanAttack = bable;
    }

    public bool GetCanAttack()
    {
        return bCanAttack;
    }

    public void SetAttackable(bool bable)
    {
        bAttackable = bable;
    }

    public bool GetAttackable()
    {
        return bAttackable;
    }

    public string GetState()
    {
        return state.ToString();
    }

    public bool IsAttack()
    {
        return state == eState.Attack;
    }

    public virtual bool IsDead()
    {
        return bDead;
    }

    public bool IsClear()
    {
        return state == eState.Clear;
    }

    protected virtual void SetState(eState newstate)           // setstate from extern
    {
        if(gameObject.activeSelf == false)
        {
            return;
        }

        if (bDead)                                             // die block
        {
            return;
        }

        // With movement blocked, a Move request becomes Idle; if the state is already Idle, the
        // check below then drops the call.
        if(GetCanMove() == false && newstate == eState.Move)
        {
            newstate = eState.Idle;
        }

        if (GetCanAttack() == false && newstate == eState.Attack)
        {
            newstate = eState.Idle;
        }

        if (state == newstate)
        {
            return;
        }

        // bDead is known false here, so this only sets it, on entering Die.
        bDead = newstate == eState.Die;

        if (bDead)
        {
            fDeadTick = 0f;
        }

        state = newstate;

        if (animator.isActiveAndEnabled)
        {
            animator.SetInteger("iState", (int)state);
        }
    }

    /// <summary>
    /// Skips every SetState check, so it can leave Die or re-enter the current state, and it writes
    /// to the Animator even when that is inactive.
    /// </summary>
    protected virtual void SetStateForce(eState newstate)           // setstate from extern
    {
        bDead = newstate == eState.Die;

        if (bDead)
        {
            fDeadTick = 0f;
        }

        state = newstate;
        animator.SetInteger("iState", (int)state);
    }

    protected virtual void Idle()
    {

    }

    protected virtual void Move()
    {

    }

    protected virtual void Attack()
    {
        
    }

    protected virtual void Damage()
    {

    }

    protected virtual void Die()
    {
        fDeadTick += Time.deltaTime;
    }

    protected virtual void Clear()
    {

    }

    protected virtual void Skill()
    {

    }

    protected virtual void Stun()
    {

    }
}
