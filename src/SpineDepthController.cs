/*
 * Each frame, keeps the MeshRenderer sorted above the target UIWidget's draw call, skipping
 * inactive targets and targets without a draw call.
 */
using UnityEngine;

public class SpineDepthController : MonoBehaviour
{
    [SerializeField]
    private MeshRenderer mRend;
    [SerializeField]
    private UIWidget target;

    void Update()
    {
        if( target == null || target.isActiveAndEnabled == false || target.drawCall == null)
        {
            return;
        }
        // Only raises the order. Equal orders also bump, so 5 and 5 gives 6, while 7 over 5 stays.
        if( mRend.sortingOrder > target.drawCall.sortingOrder)
        {
            return;
        }
        Debug.Log(mRend.sortingOrder + " -> " + target.drawCall.sortingOrder);
        mRend.sortingOrder = target.drawCall.sortingOrder + 1;
    }
}
