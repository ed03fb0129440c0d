/*
 * Forwards mouse press, drag and release on this collider to the PullRope on this object or above.
 */
using UnityEngine;

public class Docking : MonoBehaviour
{
    private PullRope rope;

    private void Awake()
    {
        rope = GetComponentInParent<PullRope>();
    }

    private void OnMouseDown()
    {
        rope.OnMouseDown();
    }
    private void OnMouseDrag()
    {
        rope.OnMouseDrag();

    }

    private void OnMouseUp()
    {
        rope.OnMouseUp();
    }
}
