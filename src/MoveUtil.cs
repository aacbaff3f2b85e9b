using UnityEngine;

public class MoveUtil : MonoBehaviour
{

    public static readonly float LIMIT_LEFT_X = -1f;            // range -1 to 1. circle area range so pos x range -1 to 1
    public static readonly float LIMIT_RIGHT_X = 1f;            // range -1 to 1

    /// <summary>
    /// Moves toward the target by at most fmovespd per second and returns the distance still left
    /// after this frame's step.
    /// </summary>
    public static float MoveFrame(CharacterController cc, Vector3 v3targetpos, float fmovespd, bool ballaxis)   // easy coding version
    {                                                                                           // return remain dist    
        if (ballaxis)
        {
            Transform trfcached = cc.transform;
            Vector3 v3newpos = Vector3.MoveTowards(trfcached.position, v3targetpos, fmovespd * Time.deltaTime);                   // x,y,z axis.

            Vector3 v3movepos = v3newpos - trfcached.position;                        
            // The x step is clamped to the range -1 to 1, so one frame can never move more than
            // one unit left or right.
            v3movepos.x = Mathf.Clamp(v3movepos.x, LIMIT_LEFT_X, LIMIT_RIGHT_X);                    // 좌우로 이동중에는 안끼이게하기
            // The move is skipped while the object is inactive, but the distance left is still
            // worked out from the planned position.
            bool bcchack = cc.gameObject.activeSelf;     // in lounching active false

            if (bcchack)
            {
                cc.Move(v3movepos);
            }

            return Vector3.Distance(v3newpos, v3targetpos);                          // remain
        }
        else
        {
            Transform trfcached = cc.transform;
            Vector3 v3newpos = Vector3.MoveTowards(trfcached.position, v3targetpos, fmovespd * Time.deltaTime);               // only x axis

            Vector3 v3movepos = v3newpos - trfcached.position;
            v3movepos.y = 0f;
            v3movepos.z = 0f;
            v3movepos.x = Mathf.Clamp(v3movepos.x, LIMIT_LEFT_X, LIMIT_RIGHT_X);
            bool bcchack = cc.gameObject.activeSelf;     // in lounching active false

            if (bcchack)
            {
                cc.Move(v3movepos);
            }

            return Mathf.Abs(v3newpos.x - v3targetpos.x);                            // remain
        }
    }

    public static float MoveFrameAxisX(CharacterController cc, Vector3 v3targetpos, float fmovespd)   // easy coding version
    {                                                                               // return remain dist    
        Transform trfcached = cc.transform;
        Vector3 v3newpos = Vector3.MoveTowards(trfcached.position, v3targetpos, fmovespd * Time.deltaTime);

        Vector3 v3movepos = v3newpos - trfcached.position;
        v3movepos.y = 0f;           // 수직부분 마스크
        v3movepos.z = 0f;           // 수직부분 마스크
        v3movepos.x = Mathf.Clamp(v3movepos.x, LIMIT_LEFT_X, LIMIT_RIGHT_X);
        bool bcchack = cc.gameObject.activeSelf;     // in lounching active false

        if (bcchack)
        {
            cc.Move(v3movepos);
        }

        return Mathf.Abs(v3newpos.x - v3targetpos.x);                               // remain
    }

    public static float MoveFrameAllAxis(CharacterController cc, Vector3 v3targetpos, float fmovespd)   // easy coding version
    {                                                                               // return remain dist    
        Transform trfcached = cc.transform;
        Vector3 v3newpos = Vector3.MoveTowards(trfcached.position, v3targetpos, fmovespd * Time.deltaTime);

        Vector3 v3movepos = v3newpos - trfcached.position;
        v3movepos.x = Mathf.Clamp(v3movepos.x, LIMIT_LEFT_X, LIMIT_RIGHT_X);
        bool bcchack = cc.gameObject.activeSelf;     // in lounching active false

        if (bcchack)
        {
            cc.Move(v3movepos);
        }

        return Vector3.Distance(v3newpos, v3targetpos);                               // remain
    }

    /// <summary>
    /// Pushes the character toward a point 10 units left or right; the 10 only sets the direction,
    /// because the step length comes from fmovespd.
    /// </summary>
    public static void PushFrame(CharacterController cc, bool bmoveleft, float fmovespd)
    {
        Transform trfcached = cc.transform;
        Vector3 v3newpos = trfcached.position;

        // The speed becomes a per-call distance and does not use deltaTime, so the push depends on
        // the frame rate. For example, speed 100 gives 0.5 per call.
        fmovespd *= 0.005f;                     // 1 - 100

        if (bmoveleft)
        {
            v3newpos.x -= 10f;                  // forcus go to x -10f;
        }
        else
        {
            v3newpos.x += 10f;          // forcus go to x 10f;
        }

        Vector3 v3movepos = Vector3.MoveTowards(trfcached.position, v3newpos, fmovespd);        // x,y,z all axis
        // This clamps the absolute x position to the range -0.65 to 0.65, not the step, so a push
        // cannot carry the character past those bounds.
        v3movepos.x = Mathf.Clamp(v3movepos.x, -0.65f, 0.65f);     // only with enemy deltadist limit

        Vector3 v3_2newpos = v3movepos - trfcached.position;                                     // diffrence
        v3_2newpos.y = 0f;
        v3_2newpos.z = 0f;
        v3_2newpos.x = Mathf.Clamp(v3_2newpos.x, LIMIT_LEFT_X, LIMIT_RIGHT_X);


        bool bcchack = cc.gameObject.activeSelf;     // in lounching active false

        if (bcchack)
        {
            cc.Move(v3_2newpos);
        }
    }

    /// <summary>
    /// Same push as the overload above, but it also returns the 3D distance from the planned
    /// position to v3targetpos, even when the move is skipped.
    /// </summary>
    public static float PushFrame(CharacterController cc, Vector3 v3targetpos, bool bmoveleft, float fmovespd)
    {                                                                               // return remain dist // push with character distance
        Transform trfcached = cc.transform;
        Vector3 v3newpos = trfcached.position;

        fmovespd *= 0.005f;                     // 1 - 100

        if(bmoveleft)
        {
            v3newpos.x -= 10f;                  // forcus go to x -10f;
        }
        else
        {
            v3newpos.x += 10f;                  // forcus go to x 10f;
        }

        Vector3 v3movepos = Vector3.MoveTowards(trfcached.position, v3newpos, fmovespd);        // x,y,z all axis
        v3movepos.x = Mathf.Clamp(v3movepos.x, -0.65f, 0.65f);     // only with enemy deltadist limit

        Vector3 v3_2newpos = v3movepos - trfcached.position;                                     // diffrence
        v3_2newpos.y = 0f;
        v3_2newpos.z = 0f;
        v3_2newpos.x = Mathf.Clamp(v3_2newpos.x, LIMIT_LEFT_X, LIMIT_RIGHT_X);                  // for not move bad axis

        bool bcchack = cc.gameObject.activeSelf;     // in loung active false

        if (bcchack)            // in game case back and for and character
        {
            cc.Move(v3_2newpos);
        }

        return Vector3.Distance(v3movepos, v3targetpos);                                        // enemy remain distance
    }
}
