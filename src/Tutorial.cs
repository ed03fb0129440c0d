/*
 * Draws a tutorial rope from a start point to a handle. Once released, the handle glides to a
 * snapping point, and the rope wraps around pins on the Pins layer and unwraps as it clears them.
 * FixedUpdate moves the handle, adds or removes bend points through AddPoint and PopPoint, and
 * keeps the LineRenderer matched to ConnectedPoints. When the handle snaps, m_wait lets the Wait
 * coroutine call Reset after m_seconds, so the demonstration repeats. Clicking any rope hides the
 * tutorial; a rope's return shows it again and restarts Wait.
 */
using UnityEngine;

public class Tutorial : MonoBehaviour
{
    private PullRope[] m_ropes;

    private Pin[] m_pins;

    [SerializeField] private Transform m_startPoint;

    [SerializeField] private Transform m_handle;

    [SerializeField] private Transform m_snappingPoint;

    /// <summary>
    /// The first entry is the start point, the last is the rope end near the handle, and any
    /// entries between are bend points around pins in wrap order, so the length is never below two.
    /// </summary>
    public Vector3[] ConnectedPoints { get; private set; } = new Vector3[2];

    public LineRenderer LineRenderer { get; private set; }

    private LayerMask m_collisionMask;

    [SerializeField] private Transform m_arrow;
    [SerializeField] private float m_seconds = 1;

    [SerializeField] private Animator m_fingerAnimator;

    private bool m_released;
    private bool m_wait;

    private Animator m_animator;
    private Vector3 m_position;
    private Vector3 m_euler;
    private Vector3 m_scale;

    private void Awake()
    {
        // The finger's local pose is captured once so Reset can restore it after each animation
        // run.
        m_position = m_fingerAnimator.transform.localPosition;
        m_euler = m_fingerAnimator.transform.localEulerAngles;
        m_scale = m_fingerAnimator.transform.localScale;
        m_animator = GetComponent<Animator>();
        LineRenderer = GetComponent<LineRenderer>();
        m_collisionMask = LayerMask.GetMask("Pins");
        m_ropes = FindObjectsOfType<PullRope>();
        m_pins = FindObjectsOfType<Pin>();
    }

    private System.Collections.IEnumerator Start()
    {
        yield return new WaitForSeconds(0.25f);

        foreach (var rope in m_ropes)
        {
            var pin = rope.GetComponentInChildren<Pin>();
            if (pin != null)
                pin.ActivatePin(rope);

            rope.OnMouseClick.AddListener(() =>
            {
                StopAllCoroutines();
                Reset();
                gameObject.SetActive(false);
            });
            // The object is reactivated before StartCoroutine, because Unity cannot start a
            // coroutine on an inactive GameObject.
            rope.OnReturned.AddListener(() =>
            {
                var ropePin = rope.GetComponentInChildren<Pin>();
                if (ropePin != null)
                    ropePin.ActivatePin(rope);

                gameObject.SetActive(true);

                StartCoroutine(Wait());
            });
        }

        m_animator.enabled = true;
        StartCoroutine(Wait());
    }

    private void FixedUpdate()
    {
        // Once within 0.01 of the snapping point, the handle is placed on it and the frame ends
        // early, so the line and the pin casts are not updated while it sits there.
        if (Vector3.Distance(m_handle.position, m_snappingPoint.position) < 0.01f)
        {
            m_handle.position = m_snappingPoint.position;
            m_wait = true;
            return;
        }

        if (m_released)
        {
            m_handle.position =
                Vector3.Lerp(m_handle.position, m_snappingPoint.position, Time.deltaTime * 10);
        }

        ConnectedPoints[0] = m_startPoint.position + Vector3.forward * 0.1f;
        ConnectedPoints[ConnectedPoints.Length - 1] = m_handle.position - Vector3.forward * 0.1f;

        ConnectedPoints[0] = m_startPoint.position + Vector3.forward * 0.1f;
        // CalculateOffset pulls the rope end back from the handle centre toward the previous
        // point.
        ConnectedPoints[ConnectedPoints.Length - 1] =
            CalculateOffset(m_handle.position) - Vector3.forward * 0.1f;

        var nextToLastPoint = ConnectedPoints[ConnectedPoints.Length - 2];
        var direction = m_handle.position - nextToLastPoint;
        direction = direction.normalized;
        // The ray runs from the last fixed point toward the handle, stopping 0.17 short, to find a
        // pin the rope now crosses.
        var distance = Vector2.Distance(nextToLastPoint, m_handle.position) - 0.17f;

        LineRenderer.positionCount = ConnectedPoints.Length;
        LineRenderer.SetPositions(ConnectedPoints);

        var hit = Physics2D.Raycast(nextToLastPoint, direction, distance, m_collisionMask);
        Debug.DrawRay(nextToLastPoint, direction * distance, Color.red, 0);
        if (hit.collider != null)
        {
            var point = new Vector3(hit.point.x, hit.point.y, 0);
            var directionFromPinToPoint = point - hit.transform.position;
            directionFromPinToPoint = directionFromPinToPoint.normalized;
            float ropeOutsideRadius = 0.02f;
            // The hit point is pushed 0.02 outward from the pin's centre before becoming a bend
            // point.
            point = new Vector3(point.x + directionFromPinToPoint.x * ropeOutsideRadius,
                point.y + directionFromPinToPoint.y * ropeOutsideRadius, 0);
            AddPoint(point);

            var newPin = hit.collider.GetComponent<Pin>();
            if (newPin != null)
            {
                foreach (var p in m_ropes)
                {
                    // A pin touched by the tutorial rope is activated for every rope in the scene.
                    newPin.ActivatePin(p);
                }
            }
        }

        // Unwrapping check. A circle cast of radius 0.02 runs from the handle back past the
        // midpoint of the previous segment. If no Pin blocks it and the signed angle between the
        // last two segments is below 179.5, the last bend is removed. Straight segments give 180
        // and stay; a 90 or -90 degree bend is popped.
        if (ConnectedPoints.Length > 2)
        {
            var toEnd = ConnectedPoints[ConnectedPoints.Length - 1] -
                           ConnectedPoints[ConnectedPoints.Length - 2];
            var toPrevious = ConnectedPoints[ConnectedPoints.Length - 3] -
                               ConnectedPoints[ConnectedPoints.Length - 2];

            float angle = Mathf.DeltaAngle(Mathf.Atan2(toEnd.y, toEnd.x) * Mathf.Rad2Deg,
                Mathf.Atan2(toPrevious.y, toPrevious.x) * Mathf.Rad2Deg);

            direction = (ConnectedPoints[ConnectedPoints.Length - 1] -
                         Vector3.Lerp(ConnectedPoints[ConnectedPoints.Length - 3], ConnectedPoints[ConnectedPoints.Length - 2],
                             0.5f));
            distance = direction.magnitude + 0.1f;
            direction.Normalize();
            Debug.DrawRay(m_handle.position, -direction * distance, Color.green);
            var hit2 = Physics2D.CircleCast(m_handle.position, 0.02f, -direction, distance, m_collisionMask);
            if (hit2.collider == null || hit2.collider.GetComponent<Pin>() == null)
            {
                if (angle < 179.5f)
                {
                    PopPoint();
                }
            }
        }
    }

    /// <summary>
    /// Starts the glide: FixedUpdate lerps the handle toward the snapping point at a rate of ten
    /// times the frame time. The tutorial animator is stopped so it no longer drives the scene, and
    /// the finger animation is triggered.
    /// </summary>
    public void Release()
    {
        m_released = true;

        m_animator.enabled = false;
        m_fingerAnimator.SetTrigger("Start");

        var newPin = m_snappingPoint.GetComponent<Pin>();
        if (newPin != null)
        {
            foreach (var p in m_ropes)
            {
                newPin.ActivatePin(p);
            }
        }
    }

    /// <summary>
    /// Moves pos 0.25 times the handle's x scale toward the second-to-last point: a handle at (0,0)
    /// with the previous point at (1,0) and scale 1 gives (0.25,0).
    /// </summary>
    private Vector3 CalculateOffset(Vector3 pos)
    {
        return pos + (ConnectedPoints[ConnectedPoints.Length - 2] - pos).normalized * 0.25f *
            m_handle.localScale.x;
    }

    private void AddPoint(Vector3 pos)
    {
        var n = ConnectedPoints.Length;
        n++;
        var old = ConnectedPoints;
        ConnectedPoints = new Vector3[n];
        for (int i = 0; i < old.Length - 1; i++)
        {
            ConnectedPoints[i] = old[i];
        }

        // The bend is written before the end is recomputed, so CalculateOffset aims at the new
        // bend: [A,E] becomes [A,P,E'].
        ConnectedPoints[n - 2] = pos;
        ConnectedPoints[ConnectedPoints.Length - 1] =
            CalculateOffset(m_handle.position) - Vector3.forward * 0.1f;

        LineRenderer.positionCount = ConnectedPoints.Length;
        LineRenderer.SetPositions(ConnectedPoints);
    }

    private void PopPoint()
    {
        var n = ConnectedPoints.Length;
        n--;
        var old = ConnectedPoints;
        ConnectedPoints = new Vector3[n];
        for (int i = 0; i < old.Length - 1; i++)
        {
            ConnectedPoints[i] = old[i];
        }

        // The copy kept the popped bend in the last slot; overwriting it with the recomputed end
        // turns [A,P,E] into [A,E'] aimed at A.
        ConnectedPoints[ConnectedPoints.Length - 1] =
            CalculateOffset(m_handle.position) - Vector3.forward * 0.1f;

        LineRenderer.positionCount = ConnectedPoints.Length;
        LineRenderer.SetPositions(ConnectedPoints);
    }

    private System.Collections.IEnumerator Wait()
    {
        while (true)
        {
            if (m_wait)
            {
                // Reset clears m_wait, so each snap yields a single reset after m_seconds.
                yield return new WaitForSeconds(m_seconds);
                Reset();
            }

            yield return null;
        }
    }

    private void Reset()
    {
        m_fingerAnimator.SetTrigger("Reset");
        m_fingerAnimator.transform.localPosition = m_position;
        m_fingerAnimator.transform.localEulerAngles = m_euler;
        m_fingerAnimator.transform.localScale = m_scale;

        m_wait = false;
        m_animator.enabled = true;
        // Update(0) applies the animator's pose immediately instead of on the next frame.
        m_animator.Update(0);
        ConnectedPoints = new Vector3[2];

        m_released = false;
        m_handle.position = m_startPoint.position;

        // Both ends sit at the origin until the next FixedUpdate rebuilds them from the start
        // point and handle.
        ConnectedPoints[1] = ConnectedPoints[0];
        LineRenderer.positionCount = 2;
        LineRenderer.SetPositions(ConnectedPoints);

        // Every pin is deactivated for every rope. Each rope's own child pin is then reactivated
        // below, matching the state set up in Start.
        foreach (var pin in m_pins)
        {
            foreach (var p in m_ropes)
            {
                pin.DeactivatePin(p);
                pin.OnTriggerExit2D(null);
            }
        }

        foreach (var rope in m_ropes)
        {
            var pin = rope.GetComponentInChildren<Pin>();
            if (pin == null)
                continue;
            pin.ActivatePin(rope);
        }
    }
}
