/*
 * Lets the player drag a rope end (the handle) with the first touch, moving it toward the finger
 * each physics step while the rope bends around colliders on the "Pins" layer and unbends when the
 * path clears. ConnectedPoints is the shared polyline: its first element tracks the start point,
 * its last the handle end, and each point between is a bend whose pin transform is pushed onto
 * FullPinList. On release the handle docks if it overlaps a collider tagged "Dock"; otherwise
 * ReturnRope animates the rope back to the start one segment at a time. An optional linked
 * PullRope shares the length budget and has its checking flag switched together with this one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class PullRope : MonoBehaviour
{
    #region Variables
    /// <summary>
    /// Limit on the combined length of this rope and the linked rope; FixedUpdate clamps the
    /// handle's target once it is reached.
    /// </summary>
    [Range(1, 30)]
    [SerializeField]
    private float m_ropeLength = 30f;
    /// <summary>
    /// Radius both of the range collider, set in Awake, and of the overlap test that finds docks on
    /// release.
    /// </summary>
    [SerializeField]
    private float m_radius = 0.2f;
    /// <summary>
    /// Base speed of the handle in units per second before the movement curve scales it; the
    /// optional SpeedModifier field can replace it at runtime.
    /// </summary>
    [SerializeField]
    private float m_movementSpeed = 8;
    [SerializeField]
    private Transform m_startPoint = null;

    public List<Transform> requiredPins = new List<Transform>();
    /// <summary>
    /// Click fires after a grab is accepted, Draging on every drag frame, Release in FinishMouseUp
    /// before docking or returning, and Returned when ReturnRope finishes.
    /// </summary>
    public UnityEvent OnMouseClick;
    public UnityEvent OnMouseRelease;
    public UnityEvent OnMouseDraging;
    public UnityEvent OnReturned;

    /// <summary>
    /// Reassigned as a new array by AddPoint, PopPoint, RemoveForDocking and ReturnRope, so a
    /// reference taken earlier stops tracking the rope.
    /// </summary>
    public Vector3[] ConnectedPoints { get; private set; } = new Vector3[2];
    /// <summary>
    /// Used as a stack: FixedUpdate pushes the hit pin for each new bend and the unwrap, return and
    /// undock paths pop from the end; the same pin may appear several times in a row.
    /// </summary>
    public List<Transform> FullPinList { get; } = new List<Transform>();
    public LineRenderer LineRenderer { get; private set; }

    /// <summary>
    /// Collapses runs of the same pin so each wrap appears once, e.g. [A, A, B, A] gives [A, B, A];
    /// callers test a popped pin against it before deactivating, so a pin still wrapped elsewhere
    /// stays on.
    /// </summary>
    public List<Pin> PinList
    {
        get
        {
            List<Pin> pins = new List<Pin>();
            foreach (Transform pinTransform in FullPinList)
            {
                Pin pin = pinTransform.GetComponent<Pin>();
                if (pins.Count > 0 && pins[pins.Count - 1] == pin)
                    continue;
                pins.Add(pin);
            }
            return pins;
        }
    }

    // Internal Var
    private LevelManager m_levelManager = null;
    /// <summary>
    /// Fill drops from 1 toward 0 as the combined rope length nears m_ropeLength.
    /// </summary>
    [SerializeField]
    private Image m_lengthIndicator = null;
    [SerializeField]
    private GameObject m_limitReached = null;
    [SerializeField]
    private GameObject m_handle = null;
    /// <summary>
    /// Linked rope whose length counts against this rope's limit; OnValidate copies length and
    /// color to it.
    /// </summary>
    [SerializeField]
    private PullRope m_pullRope;
    [SerializeField]
    public Color m_ropeColor = Color.red;
    [SerializeField]
    private LineRenderer m_shadowsRenderer;

    [SerializeField] private AnimationCurve m_physicsCurve;
    /// <summary>
    /// Maps half the handle's remaining distance to a multiplier on m_movementSpeed.
    /// </summary>
    [SerializeField] private AnimationCurve m_movementCurve;

    /// <summary>
    /// Parent of the dock collider hit in Dock; UnDock and RemoveForDocking trim rope data around
    /// it, and it is not cleared on undock.
    /// </summary>
    private Transform m_lastPin = null;

    /// <summary>
    /// Handle's screen position at grab with z zeroed; that z is the depth used to convert the
    /// touch in OnMouseDown.
    /// </summary>
    private Vector3 m_startingPoint = Vector3.zero;
    /// <summary>
    /// Handle-minus-touch offset in world space, so the handle keeps its place relative to the
    /// finger instead of snapping to it.
    /// </summary>
    private Vector3 m_startingOffset = Vector3.zero;
    /// <summary>
    /// Target the handle moves toward in FixedUpdate: 0.5 units above the finger while dragging,
    /// the dock while docked.
    /// </summary>
    private Vector3 m_cursorPosition = Vector3.zero;
    private Vector3[] m_prevPos = new Vector3[18];

    /// <summary>
    /// Sampled by ReturnRope as positions for the trailing tail; the tail list has one entry per
    /// element and child 0 of the handle follows its end.
    /// </summary>
    [SerializeField]
    private Transform[] m_physics = null;
    [SerializeField]
    private CircleCollider2D m_circleCol = null;
    [SerializeField]
    private CircleCollider2D m_range2D = null;

    private LayerMask m_collisionMask;
    /// <summary>
    /// Set by UnDock and cleared when a release finishes; gates handle movement, length clamping
    /// and wrapping.
    /// </summary>
    private bool m_pulling = false;
    /// <summary>
    /// Docked-once flag kept apart from IsDocked; either blocks length clamping and a second dock
    /// in the same grab.
    /// </summary>
    private bool m_wasDocked = false;
    /// <summary>
    /// Gates all of FixedUpdate, including the length indicator; the linked rope can switch it on
    /// or off.
    /// </summary>
    private bool m_checking = false;
    /// <summary>
    /// True only between an accepted OnMouseDown and the following OnMouseUp.
    /// </summary>
    private bool m_clicked = false;
    /// <summary>
    /// Lets one ReturnRope run move the rope at a time; a later run waits at its top.
    /// </summary>
    private bool m_returning = false;

    private Coroutine m_unDock = null;
    /// <summary>
    /// Non-null while ReturnRope runs; OnMouseDown, OnMouseDrag and FinishMouseUp bail out on it.
    /// </summary>
    private Coroutine m_return = null;
    /// <summary>
    /// Where UnDock teleports the handle; after docking it sits 20% of the way from the docked pin
    /// toward the previous rope point.
    /// </summary>
    private Vector3 enterPoint;
    private GUIStyle m_style;

    /// <summary>
    /// True from Dock until UnDock clears it through UnDockCoroutine.
    /// </summary>
    public bool IsDocked { get; private set; }

    #region 2D
    private Rigidbody2D m_handleRigidbody;
    #endregion
    #endregion

    private void Awake()
    {
        // Keeps the range collider the same size as the dock overlap test in OnMouseUp.
        m_range2D.radius = m_radius;
        m_handleRigidbody = m_handle.GetComponent<Rigidbody2D>();
        m_collisionMask = LayerMask.GetMask("Pins");

        LineRenderer = m_handle.GetComponent<LineRenderer>();

        #region Color
        var startPointSprite = m_startPoint.GetComponent<SpriteRenderer>();
        // One chained assignment gives both line ends and the start sprite the rope color.
        LineRenderer.startColor = LineRenderer.endColor = startPointSprite.color = m_ropeColor;
        m_lengthIndicator.color = Color.white;
        var renderer = m_lengthIndicator.transform.GetComponentInParent<SpriteRenderer>();
        // The sprite above the indicator gets the indicator's white at alpha 0.15, a faint backing
        // for the fill.
        renderer.color = new Color(m_lengthIndicator.color.r, m_lengthIndicator.color.g, m_lengthIndicator.color.b, 0.15f);
        #endregion

        // The rope stays hidden until a grab and is hidden again when ReturnRope ends.
        LineRenderer.enabled = false;
        m_lengthIndicator.fillAmount = 1f;

        m_levelManager = FindObjectOfType<LevelManager>();
        m_levelManager.UpdatePullCount(0);

        if (GameManager.Instance != null)
        {
            // Skin index comes from the saved "StringSkin" preference, defaulting to 0; without a
            // GameManager the material is left as is.
            LineRenderer.material = GameManager.Instance.stringSkins.GetSkin(PlayerPrefs.GetInt("StringSkin", 0)).material;
        }

        // Starting the target at the handle keeps FixedUpdate from moving it before the first
        // grab.
        m_cursorPosition = m_handle.transform.position;
        enterPoint = m_handle.transform.position;

        m_shadowsRenderer.transform.position = new Vector3(-0.104686801f, -0.148180795f, 0);
        m_shadowsRenderer.transform.rotation = Quaternion.identity;
        m_shadowsRenderer.material.color = new Color32(50, 20, 10, 119);

        var speedInterface = GameObject.Find("SpeedModifier");
        if (speedInterface != null)
        {
            speedInterface.GetComponent<TMPro.TMP_InputField>().text = m_movementSpeed.ToString();
            speedInterface.GetComponent<TMPro.TMP_InputField>().onValueChanged.AddListener((string val) => {
                // Only text that parses as an integer changes the speed; anything else leaves the
                // current value.
                if (int.TryParse(val, out int value))
                    m_movementSpeed = value;
                });
        }

        Tabtale.Analytics.SendDeltaEvent.AnnounceRope();

        // Hides the limit warning on this rope and on the linked one.
        m_limitReached.gameObject.SetActive(false);
        if (m_pullRope)
            m_pullRope.m_limitReached.gameObject.SetActive(false);
    }

    void OnValidate()
    {
        // Runs in the editor; values reach the linked rope only when the color has non-zero alpha.
        if (m_pullRope && m_ropeColor.a != 0f)
        {
            m_pullRope.m_ropeLength = m_ropeLength;
            m_pullRope.m_ropeColor = m_ropeColor;
        }
    }

    #region Toolbox
    /// <summary>
    /// Reads the first touch rather than the mouse, so Input.GetTouch(0) needs an active touch.
    /// </summary>
    public void OnMouseDown()
    {
        // Input is ignored while a return is running or the tutorial object is active.
        if (m_return != null)
            return;

        if (m_levelManager.tutorial.activeSelf)
            return;

        Vector3 pos = Camera.main.WorldToScreenPoint(m_handle.transform.position);
        pos.z = 0;
        Vector3 clickPos = Input.GetTouch(0).position;
        clickPos.z = 0;
        float distance = Vector2.Distance(pos, clickPos);
        // Accepts touches within 160 screen pixels of the handle; e.g. handle at (500, 500) and
        // touch at (600, 620) are about 156 apart and accepted.
        if (distance > 160)
            return;

        // Destroy takes effect at the end of the frame, so UnDock may still see this body;
        // OnMouseDrag adds a new one once it is gone.
        Destroy(m_handleRigidbody);
        m_clicked = true;
        // UnDock places the handle at enterPoint and turns pulling and checking on, so every
        // accepted grab starts a pull.
        UnDock();

        LineRenderer.enabled = true;

        #region Working
        m_startingPoint = pos;
        m_startingOffset = m_handle.transform.position - Camera.main.ScreenToWorldPoint(new Vector3(clickPos.x, clickPos.y, m_startingPoint.z));
        m_cursorPosition = m_handle.transform.position;
        // The handle collider is a trigger while held and solid again after release.
        m_circleCol.isTrigger = true;
        #endregion

        OnMouseClick?.Invoke();

        GetComponentInChildren<Pin>()?.ActivatePin(this);
    }

    public void OnMouseDrag()
    {
        if (!m_clicked)
            return;

        if (m_return != null)
            return;

        // Replaces the body removed in OnMouseDown, with gravity off so only the target drives the
        // handle.
        if (!m_handleRigidbody)
            m_handleRigidbody = m_handle.AddComponent<Rigidbody2D>();

        m_handleRigidbody.gravityScale = 0f;
        OnMouseDraging?.Invoke();

        Vector3 mousePosition = Input.GetTouch(0).position;
        // The start point's z is the depth ScreenToWorldPoint uses for the touch.
        mousePosition.z = m_startPoint.position.z;
        Vector3 objectPos = Camera.main.ScreenToWorldPoint(mousePosition) + m_startingOffset;

        // While docked, the finger must land more than 0.4 units from the handle to pull it free;
        // smaller moves are ignored.
        if (IsDocked)
        {
            float distance = Vector2.Distance(objectPos, m_handle.transform.position);
            if (distance < 0.4f)
            {
                return;
            }
            UnDock();
        }

        m_cursorPosition = objectPos + Vector3.up * 0.5f;
    }

    public void OnMouseUp()
    {
        if (!m_clicked)
            return;

        m_clicked = false;
        Collider2D[] overlaps = Physics2D.OverlapCircleAll(m_handle.transform.position, m_radius);
        Destroy(m_handleRigidbody);
        foreach (Collider2D col in overlaps)
        {
            // Only colliders whose name contains "dock" in any case or is exactly "Handle" pass,
            // and of those only ones tagged "Dock" can dock.
            if (!(col.name.ToLower().Contains("dock") || col.name == "Handle"))
                continue;

            if (col.gameObject.CompareTag("Dock"))
            {
                // Docking needs an active pull and no dock yet in this grab; the first match wins.
                if (!IsDocked && !m_wasDocked && m_pulling)
                {
                    Dock(col.transform);
                    break;
                }
                else continue;
            }
        }

        // The rest waits for the handle to reach the dock, so it runs as a coroutine.
        StartCoroutine(FinishMouseUp());
    }

    /// <summary>
    /// Finishes a release: waits for a docking handle to arrive, rebuilds the pin list from the
    /// final points, then trims the rope for the dock or starts the return.
    /// </summary>
    private IEnumerator FinishMouseUp()
    {
        ResetPoints();
        if (m_return != null)
            yield break;

        if (IsDocked)
        {
            // FixedUpdate still has pulling and checking on here, so it keeps moving the handle
            // until it is within 0.01 of the dock.
            yield return new WaitWhile(() => Vector3.Distance(m_handle.transform.position, m_cursorPosition) > 0.01f);
        }
        m_handle.transform.position = m_cursorPosition;
        m_pulling = false;
        m_checking = false;
        if (m_pullRope)
            m_pullRope.m_checking = false;

        // The pin list is rebuilt from geometry: every listed pin is deactivated, each rope point
        // including both ends probes a 0.15 radius on the Pins layer and reactivates what it
        // finds, and the docked pin goes last.
        if (IsDocked)
        {
            foreach (var item in FullPinList)
            {
                item.GetComponent<Pin>()?.DeactivatePin(this);
            }
            FullPinList.Clear();
            for (int i = 0; i < ConnectedPoints.Length; i++)
            {
                Vector3 point = ConnectedPoints[i];
                var pinCollider = Physics2D.OverlapCircle(point, 0.15f, m_collisionMask);
                if (pinCollider != null)
                {
                    FullPinList.Add(pinCollider.transform);
                    pinCollider.transform.GetComponent<Pin>()?.ActivatePin(this);
                }
            }
            FullPinList.Add(m_lastPin);
        }

        m_circleCol.isTrigger = false;
        OnMouseRelease?.Invoke();

        // Docked ropes are trimmed to end at the dock; otherwise ReturnRope starts and its handle
        // blocks further input.
        if (IsDocked)
        {
            RemoveForDocking();
            // With previous point P and docked pin D, enterPoint is D + 0.2(P − D); e.g. P (0, 5)
            // and D (0, 0) give (0, 1).
            Vector3 line = ConnectedPoints[ConnectedPoints.Length - 2] - m_lastPin.transform.position;
            enterPoint = ConnectedPoints[ConnectedPoints.Length - 2] - line.normalized * (line.magnitude * 0.8f);
        }
        else
            m_return = StartCoroutine(ReturnRope());
    }

    /// <summary>
    /// Runs each physics step while checking: updates the length indicator, then while pulling
    /// moves the handle, clamps length, adds a bend when the last segment hits a pin and removes
    /// the last bend once the rope swings clear of it.
    /// </summary>
    private void FixedUpdate()
    {
        if (!m_checking)
            return;

        // Endpoints are nudged apart in z, the start by +0.1 and the end by −0.1.
        ConnectedPoints[0] = m_startPoint.position + Vector3.forward * 0.1f;
        ConnectedPoints[ConnectedPoints.Length - 1] = m_cursorPosition - Vector3.forward * 0.1f;

        float distance = CalculateDistToCursor();
        if (distance >= m_ropeLength - 0.1f)
        {
            m_lengthIndicator.fillAmount = 0f;
            m_limitReached.SetActive(true);
        }
        else
        {
            // Fill is the unused share of the limit; e.g. limit 30 and length 12 give 0.6. Within
            // 0.1 of the limit the fill drops to 0 and the warning shows.
            m_lengthIndicator.fillAmount = 1f - distance / m_ropeLength;
            m_limitReached.SetActive(false);
        }

        if (!m_pulling)
        {
            return;
        }

        // An overshoot pulls the target back along the last segment by the excess; e.g. limit 10,
        // length 11, last bend (0, 0) and target (3, 4) move the target to (2.4, 3.2). Docked
        // ropes skip this.
        if (distance >= m_ropeLength && !IsDocked && !m_wasDocked)
        {
            float diff = distance - m_ropeLength;
            Vector3 offset = m_cursorPosition - ConnectedPoints[ConnectedPoints.Length - 2];
            offset = offset.normalized * diff;
            m_cursorPosition = new Vector3(m_cursorPosition.x - offset.x, m_cursorPosition.y - offset.y, m_cursorPosition.z);
        }

        // Speed is m_movementSpeed times the curve at half the remaining distance, so the curve
        // shapes the approach.
        if (m_cursorPosition != Vector3.zero)
        {
            m_handle.transform.position = Vector3.MoveTowards(m_handle.transform.position, m_cursorPosition,
                Time.deltaTime * (m_movementSpeed * m_movementCurve.Evaluate(
                    Vector3.Distance(m_handle.transform.position, m_cursorPosition) / 2)));
        }
        else if (Vector3.Distance(m_handle.transform.position, m_cursorPosition) < 0.01f && IsDocked)
        {
            m_checking = false;
            m_pulling = false;
        }

        // The end point sits a little back from the handle along the rope, via CalculateOffset.
        ConnectedPoints[0] = m_startPoint.position + Vector3.forward * 0.1f;
        ConnectedPoints[ConnectedPoints.Length - 1] =
            CalculateOffset(m_handle.transform.position) - Vector3.forward * 0.1f;

        Vector3 firstPoint = ConnectedPoints[ConnectedPoints.Length - 2];
        Vector3 direction = m_handle.transform.position - firstPoint;

        direction = direction.normalized;

        // Shortening the ray by 0.17 keeps hits right at the handle from adding a bend.
        float segment = Vector2.Distance(firstPoint, m_handle.transform.position) - 0.17f;

        LineRenderer.positionCount = ConnectedPoints.Length;
        LineRenderer.SetPositions(ConnectedPoints);
        m_shadowsRenderer.positionCount = ConnectedPoints.Length;
        m_shadowsRenderer.SetPositions(ConnectedPoints);

        // At most one bend is added per step: the hit point, pushed 0.02 outward from the pin's
        // center, becomes the new second-to-last point and the pin is pushed onto FullPinList.
        var res = Physics2D.Raycast(firstPoint, direction, segment, m_collisionMask);
        Debug.DrawRay(firstPoint, direction * segment, Color.red);
        if (res.collider != null)
        {
            Vector3 point = new Vector3(res.point.x, res.point.y, 0);
            Vector3 off = point - res.transform.position;
            off = off.normalized;
            float offsetVal = 0.02f;
            point = new Vector3(point.x + off.x * offsetVal, point.y + off.y * offsetVal, 0f);
            FullPinList.Add(res.transform);
            AddPoint(point);
            Pin pin = res.collider.GetComponent<Pin>();
            if (pin != null && !pin.IsOn)
                pin.ActivatePin(this);
        }

        // Unwrapping: the circle cast runs from the handle back toward the middle of the previous
        // segment; if no Pin blocks it, the last bend and pin are popped. Mathf.DeltaAngle gives
        // −180 to 180, and the pop is skipped only when that angle is 179.5 or more.
        if (ConnectedPoints.Length > 2)
        {
            Vector3 pos = ConnectedPoints[ConnectedPoints.Length - 1] - ConnectedPoints[ConnectedPoints.Length - 2];
            Vector3 prev = ConnectedPoints[ConnectedPoints.Length - 3] - ConnectedPoints[ConnectedPoints.Length - 2];
            float angle = Mathf.DeltaAngle(Mathf.Atan2(pos.y, pos.x) * Mathf.Rad2Deg,
                Mathf.Atan2(prev.y, prev.x) * Mathf.Rad2Deg);

            direction = ConnectedPoints[ConnectedPoints.Length - 1] - Vector3.Lerp(ConnectedPoints[ConnectedPoints.Length - 3], ConnectedPoints[ConnectedPoints.Length - 2], 0.5f);
            segment = direction.magnitude + 0.1f;
            direction.Normalize();
            Debug.DrawRay(m_handle.transform.position, -direction * segment, Color.green);
            var res2 = Physics2D.CircleCast(m_handle.transform.position, 0.02f, -direction, segment, m_collisionMask);

            if (res2.collider == null || !res2.collider.GetComponent<Pin>())
            {
                if (angle < 179.5f && FullPinList.Count > 0)
                {
                    var pin = FullPinList[FullPinList.Count - 1].GetComponent<Pin>();
                    FullPinList.RemoveAt(FullPinList.Count - 1);
                    PopPoint();
                    if (!PinList.Contains(pin))
                        pin?.DeactivatePin(this);
                }
            }
        }

        // Texture offset is the negative total length, so the texture shifts as the rope grows or
        // shrinks.
        LineRenderer.material.mainTextureOffset = new Vector2(-CalculateRopeLength(ConnectedPoints), 0);
    }

    #endregion

    #region Physics
    List<Vector3> AddPhysics(Vector3[] points)
    {
        List<Vector3> addedPoints = new List<Vector3>(points);
        Vector3 second = addedPoints[addedPoints.Count - 2];
        Vector3 last = addedPoints[addedPoints.Count - 1];
        addedPoints.RemoveAt(addedPoints.Count - 1);
        for (int i = 0; i < m_prevPos.Length; i++)
        {
            float interval = (float)i / m_prevPos.Length;
            Vector3 pos = Vector3.Lerp(second, last, interval);
            if (m_prevPos[i] == Vector3.zero)
            {
                m_prevPos[i] = pos;
            }
            else
            {
                float speed = m_physicsCurve.Evaluate(interval) * (i + 1);
                m_prevPos[i] = Vector3.Lerp(m_prevPos[i], pos, Time.deltaTime * 2.15f * speed);
                addedPoints.Add(m_prevPos[i]);
            }
        }
        addedPoints[addedPoints.Count - 1] = last;
        return addedPoints;
    }
    #endregion

    #region Real Time
    void ResetPoints()
    {
    }

    // Run this coroutine after letting go of the string
    public IEnumerator ReturnRope()
    {
        // Waits for any earlier return to finish before taking over.
        while (m_returning)
        {
            yield return null;
        }

        m_returning = true;
        bool ignore = false;

        if (m_handleRigidbody)
            m_handleRigidbody.isKinematic = true;

        // The handle walks back from the last point toward index 1; tempPoints is the shrinking
        // copy that gets drawn, and points is the tail, one entry per m_physics element, all
        // starting at the handle end.
        int index = ConnectedPoints.Length - 1;
        int physicsIndex = m_physics.Length;
        List<Vector3> tempPoints = new List<Vector3>(ConnectedPoints);
        List<Vector3> points = new List<Vector3>()
        {
            tempPoints[tempPoints.Count - 1],
        };
        for (int i = 0; i < physicsIndex - 1; i++)
        {
            points.Add(tempPoints[tempPoints.Count - 1]);
        }

        // Total time is length / 5 seconds, capped at 2 above length 10; e.g. length 7.5 gives 1.5
        // s.
        float time = 2f;
        float totalLength = CalculateRopeLength(ConnectedPoints);
        if (totalLength > 10f)
        {
            time = 2f;
        }
        else
        {
            time = totalLength / 5f;
        }
        while (index > 0)
        {
            float deltaTime = 0f;
            float segment = Vector3.Distance(ConnectedPoints[index], ConnectedPoints[index - 1]);
            // Segments shorter than 0.075 are skipped, popping one pin for each; running past
            // index 1 sets ignore and skips the final tail settling.
            while (segment < 0.075f)
            {
                index--;
                if (index < 1)
                    break;
                segment = Vector3.Distance(ConnectedPoints[index], ConnectedPoints[index - 1]);
                tempPoints.RemoveAt(tempPoints.Count - 1);
                if (FullPinList.Count > 0)
                {
                    var pin = FullPinList[FullPinList.Count - 1].GetComponent<Pin>();
                    FullPinList.RemoveAt(FullPinList.Count - 1);
                    PopPoint();
                    if (!PinList.Contains(pin))
                        pin?.DeactivatePin(this);
                }

            }
            if (index < 1)
            {
                ignore = true;
                break;
            }
            // Each frame adds deltaTime / time × totalLength / segment, so a segment takes time ×
            // segment / totalLength seconds; with length 7.5, time 1.5 and a 2.5 segment that is
            // 0.5 s, and the whole rope takes about time.
            float segmentSpeed = totalLength / segment;
            while (deltaTime < 1f)
            {
                tempPoints[index] = Vector3.Lerp(ConnectedPoints[index], ConnectedPoints[index - 1], deltaTime);
                m_handle.transform.position = tempPoints[index];

                // The tail's head is pinned to the bend the handle is heading for, and the other
                // entries ease toward the m_physics transforms at 30 × deltaTime per frame.
                points[0] = ConnectedPoints[index - 1];
                for (int i = 0; i < physicsIndex - 1; i++)
                {
                    points[i + 1] = Vector3.Lerp(points[i + 1], m_physics[i].position, 30f * Time.deltaTime);
                }

                m_handle.transform.GetChild(0).transform.position = m_physics[points.Count - 1].position;

                // The drawn line is the remaining points minus the moving one, followed by the
                // smoothed tail.
                List<Vector3> addedPoints = new List<Vector3>(tempPoints);
                addedPoints.RemoveAt(addedPoints.Count - 1);
                addedPoints.AddRange(SmoothLine(points, 0.01f));
                Vector3[] linePoints = addedPoints.ToArray();
                LineRenderer.material.mainTextureOffset = new Vector2(-CalculateRopeLength(linePoints), 0);
                LineRenderer.positionCount = linePoints.Length;
                LineRenderer.SetPositions(linePoints);
                m_shadowsRenderer.positionCount = linePoints.Length;
                m_shadowsRenderer.SetPositions(linePoints);
                deltaTime += Time.deltaTime / time * segmentSpeed;
                yield return null;
            }

            // Each finished segment pops its pin, deactivating it unless it is still wrapped
            // elsewhere.
            if (FullPinList.Count > 0)
            {
                var pin = FullPinList[FullPinList.Count - 1].GetComponent<Pin>();
                FullPinList.RemoveAt(FullPinList.Count - 1);
                PopPoint();
                if (!PinList.Contains(pin))
                    pin?.DeactivatePin(this);
            }

            ResetPoints();
            index--;
            tempPoints.RemoveAt(tempPoints.Count - 1);
            yield return null;
        }

        // Settling: for 0.1 s the tail keeps easing toward m_physics, then every entry moves
        // toward the handle at 8 units per second until the last is within 0.1 of it.
        m_handle.transform.position = m_startPoint.position;
        bool done = ignore;
        time = 0;
        while (!done)
        {
            if (time < 0.1f)
            {
                for (int i = 0; i < physicsIndex - 1; i++)
                {
                    points[i + 1] = Vector3.Lerp(points[i + 1], m_physics[i].position, 30f * Time.deltaTime);
                }
                time += Time.deltaTime;
            }
            else
            {
                for (int i = 0; i < physicsIndex; i++)
                {
                    points[i] = Vector3.MoveTowards(points[i], m_handle.transform.position, 8 * Time.deltaTime);
                }
            }

            m_handle.transform.GetChild(0).transform.position = points[points.Count - 1];

            List<Vector3> addedPoints = new List<Vector3>(tempPoints);
            addedPoints.RemoveAt(addedPoints.Count - 1);
            addedPoints.AddRange(SmoothLine(points, 0.01f));
            Vector3[] linePoints = addedPoints.ToArray();
            LineRenderer.positionCount = linePoints.Length;
            LineRenderer.SetPositions(linePoints);
            m_shadowsRenderer.positionCount = linePoints.Length;
            m_shadowsRenderer.SetPositions(linePoints);

            if (Vector3.Distance(points[points.Count - 1], m_handle.transform.position) < 0.1f)
            {
                done = true;
            }

            yield return null;
        }

        // Reset: every pin still on is deactivated, the rope becomes two points at this object's
        // position and is hidden, targets return to the handle, and m_return and m_returning are
        // cleared before OnReturned fires.
        foreach (var pin in PinList)
        {
            if (pin != null && pin.IsOn)
                pin.DeactivatePin(this);
        }

        FullPinList.Clear();
        ConnectedPoints = new Vector3[2];
        for (int i = 0; i < ConnectedPoints.Length; i++)
        {
            ConnectedPoints[i] = transform.position;
        }
        LineRenderer.positionCount = ConnectedPoints.Length;
        LineRenderer.SetPositions(ConnectedPoints);
        m_shadowsRenderer.positionCount = ConnectedPoints.Length;
        m_shadowsRenderer.SetPositions(ConnectedPoints);

        m_lengthIndicator.fillAmount = 1f;
        LineRenderer.enabled = false;

        m_cursorPosition = m_handle.transform.position;
        enterPoint = m_handle.transform.position;
        m_handle.transform.GetChild(0).transform.localPosition = Vector3.zero;
        if (m_handleRigidbody)
            m_handleRigidbody.isKinematic = false;
        GetComponentInChildren<Pin>()?.DeactivatePin(this);
        m_return = null;
        m_returning = false;
        OnReturned?.Invoke();
    }

    #region Visual Effects
    /// <summary>
    /// Builds one curve per axis with key i at time i, smooths tangents with weight 0, and between
    /// consecutive inputs samples floor(distance / segmentSize) − 1 extra points; e.g. a 0.05 gap
    /// with size 0.01 gets 4 samples at i + 0.2 to i + 0.8. Gaps under twice the size get none, and
    /// every input point is kept.
    /// </summary>
    Vector3[] SmoothLine(List<Vector3> inputPoints, float segmentSize)
    {
        AnimationCurve curveX = new AnimationCurve();
        AnimationCurve curveY = new AnimationCurve();
        AnimationCurve curveZ = new AnimationCurve();

        Keyframe[] keysX = new Keyframe[inputPoints.Count];
        Keyframe[] keysY = new Keyframe[inputPoints.Count];
        Keyframe[] keysZ = new Keyframe[inputPoints.Count];

        for (int i = 0; i < inputPoints.Count; i++)
        {
            keysX[i] = new Keyframe(i, inputPoints[i].x);
            keysY[i] = new Keyframe(i, inputPoints[i].y);
            keysZ[i] = new Keyframe(i, inputPoints[i].z);
        }

        curveX.keys = keysX;
        curveY.keys = keysY;
        curveZ.keys = keysZ;

        for (int i = 0; i < inputPoints.Count; i++)
        {
            curveX.SmoothTangents(i, 0f);
            curveY.SmoothTangents(i, 0f);
            curveZ.SmoothTangents(i, 0f);
        }

        List<Vector3> points = new List<Vector3>();
        for (int i = 0; i < inputPoints.Count; i++)
        {
            points.Add(inputPoints[i]);

            if (i + 1 < inputPoints.Count)
            {
                float distance = Vector3.Distance(inputPoints[i], inputPoints[i + 1]);
                int segments = (int)(distance / segmentSize);

                for (int j = 1; j < segments; j++)
                {
                    float t = (float)j / segments + i;
                    Vector3 interpolatedValue = new Vector3(curveX.Evaluate(t), curveY.Evaluate(t), curveZ.Evaluate(t));
                    points.Add(interpolatedValue);
                }
            }
        }

        return points.ToArray();
    }
    #endregion
    #endregion

    #region Line Logic
    /// <summary>
    /// Sums the x/y distance between consecutive points, ignoring z; fewer than two points give 0.
    /// </summary>
    public float CalculateRopeLength(Vector3[] points)
    {
        float distance = 0;
        for (int i = 0; i < points.Length - 1; i++)
        {
            distance += Vector2.Distance(points[i], points[i + 1]);
        }
        return distance;
    }

    /// <summary>
    /// Length counted against m_ropeLength: this rope plus the linked rope, if any.
    /// </summary>
    public float CalculateDistToCursor()
    {
        float distance = CalculateRopeLength(ConnectedPoints);
        if (m_pullRope)
        {
            distance += m_pullRope.CalculateRopeLength(m_pullRope.ConnectedPoints);
        }
        return distance;
    }

    /// <summary>
    /// Ends a docking: refreshes the end point, then if any pins are listed scans back from the
    /// second-to-last point (or the last with checkAll), counting points within 0.16 of the docked
    /// pin, passing over ones between 0.16 and 0.25, and stopping at the first beyond 0.25; that
    /// many points are dropped from the end and the final point becomes the dock target. E.g. [S,
    /// A, B, E] with B near the pin and A far becomes [S, A, target]. Index 0 is never scanned.
    /// </summary>
    void RemoveForDocking(bool checkAll = false)
    {
        ConnectedPoints[ConnectedPoints.Length - 1] =
            CalculateOffset(m_handle.transform.position) - Vector3.forward * 0.1f;

        if (FullPinList.Count > 0)
        {
            int size = ConnectedPoints.Length;
            for (int i = ConnectedPoints.Length - (checkAll ? 1 : 2); i > 0; i--)
            {
                var dist = Vector2.Distance(ConnectedPoints[i], m_lastPin.transform.position);
                if (dist < 0.16f)
                {
                    size--;
                }
                else if (dist > 0.25f)
                {
                    break;
                }
            }
            Vector3[] tempVec = new Vector3[size];
            for (int i = 0; i < size - 1; i++)
            {
                tempVec[i] = ConnectedPoints[i];
            }

            tempVec[size - 1] = m_cursorPosition;
            ConnectedPoints = tempVec;
        }



        LineRenderer.positionCount = ConnectedPoints.Length;
        LineRenderer.SetPositions(ConnectedPoints);
        m_shadowsRenderer.positionCount = ConnectedPoints.Length;
        m_shadowsRenderer.SetPositions(ConnectedPoints);
    }
    #endregion

    #region Private Custom Methods

    /// <summary>
    /// Docks on the given collider: a dock at the start point with rope under 0.5 is ignored;
    /// otherwise the dock's parent becomes m_lastPin, both docked flags are set, the linked rope
    /// starts checking and the target moves to the dock at z 0.
    /// </summary>
    void Dock(Transform pin)
    {
        ResetPoints();
        float ropeLength = CalculateRopeLength(ConnectedPoints);

        if (pin.position == m_startPoint.transform.position && ropeLength < 0.5f)
            return;


        // Calls the parent Pin's trigger-exit handler directly with a null collider.
        pin.GetComponentInParent<Pin>()?.OnTriggerExit2D(null);
        m_lastPin = pin.parent;
        IsDocked = true;
        m_wasDocked = true;
        if (m_pullRope)
        {
            m_pullRope.m_checking = true;
        }
        m_cursorPosition = new Vector3(pin.transform.position.x, pin.transform.position.y, 0);

        Vibrations.HeavyVibration();
    }

    /// <summary>
    /// Both flags clear before the first yield, so they change as soon as StartCoroutine returns.
    /// </summary>
    IEnumerator UnDockCoroutine()
    {
        m_wasDocked = false;
        IsDocked = false;
        yield return null;
    }

    /// <summary>
    /// Starts a pull: teleports the handle to enterPoint, drops trailing m_lastPin entries from
    /// FullPinList, turns the docked pin off if it no longer appears in PinList, cycles its
    /// colliders off and on, restarts UnDockCoroutine and turns pulling and checking on here and on
    /// the linked rope.
    /// </summary>
    void UnDock()
    {
        if (!m_handleRigidbody)
            m_handleRigidbody = m_handle.AddComponent<Rigidbody2D>();
        m_handleRigidbody.gravityScale = 0f;
        m_handle.transform.position = enterPoint;
        if (m_lastPin)
        {
            for (int i = FullPinList.Count - 1; i >= 0; i--)
            {
                if (FullPinList[i] != m_lastPin)
                    break;
                FullPinList.RemoveAt(i);
            }
            Pin p = m_lastPin.GetComponent<Pin>();
            if (!PinList.Contains(p) && p != null && p.IsOn)
                p.DeactivatePin(this);
            Pin c = m_lastPin.GetComponent<Pin>();
            if (c)
            {
                c.ChangeColliders(false);
                c.ChangeColliders(true);
            }
        }

        if (m_unDock != null)
            StopCoroutine(m_unDock);
        m_unDock = StartCoroutine(UnDockCoroutine());
        m_pulling = true;
        m_levelManager.UpdatePullCount(1);
        // Revive checking
        m_checking = true;
        if (m_pullRope)
            m_pullRope.m_checking = true;
    }
    #endregion

    #region Public Custom Methods

    private bool CheckIfActivePin()
    {
        foreach (var pin in PinList)
        {
            if (pin.GetRopesSnapped())
                return true;
        }
        return false;
    }

    /// <summary>
    /// Inserts a bend before the end point: all but the last point are copied, pos goes
    /// second-to-last and the end is recomputed from the handle; e.g. [S, E] becomes [S, pos, E'].
    /// </summary>
    void AddPoint(Vector3 pos)
    {
        int size = ConnectedPoints.Length;
        size++;
        Vector3[] tempVec = ConnectedPoints;
        ConnectedPoints = new Vector3[size];
        for (int i = 0; i < tempVec.Length - 1; i++)
        {
            ConnectedPoints[i] = tempVec[i];
        }

        ResetPoints();
        ConnectedPoints[size - 2] = pos;
        ConnectedPoints[ConnectedPoints.Length - 1] = CalculateOffset(m_handle.transform.position) - Vector3.forward * 0.1f;
        LineRenderer.positionCount = m_shadowsRenderer.positionCount = ConnectedPoints.Length;
        LineRenderer.SetPositions(ConnectedPoints);
        m_shadowsRenderer.SetPositions(ConnectedPoints);
    }

    /// <summary>
    /// Removes the last bend: the copy loop fills the shorter array with the first points and the
    /// final slot is then overwritten with a fresh end; e.g. [S, A, E] becomes [S, E'].
    /// </summary>
    void PopPoint()
    {
        int size = ConnectedPoints.Length;
        size--;
        Vector3[] tempVec = ConnectedPoints;
        ConnectedPoints = new Vector3[size];
        for (int i = 0; i < tempVec.Length - 1; i++)
        {
            ConnectedPoints[i] = tempVec[i];
        }


        ResetPoints();
        ConnectedPoints[ConnectedPoints.Length - 1] = CalculateOffset(m_handle.transform.position) - Vector3.forward * 0.1f;
        LineRenderer.positionCount = m_shadowsRenderer.positionCount = ConnectedPoints.Length;
        LineRenderer.SetPositions(ConnectedPoints);
        m_shadowsRenderer.SetPositions(ConnectedPoints);
    }

    /// <summary>
    /// Steps 0.25 × the handle's x scale from pos toward the second-to-last point; e.g. pos (0, 0),
    /// previous (0, 5) and scale 1 give (0, 0.25). With fewer than two points pos is returned
    /// unchanged.
    /// </summary>
    Vector3 CalculateOffset(Vector3 pos)
    {
        if (ConnectedPoints.Length >= 2)
            return pos + (ConnectedPoints[ConnectedPoints.Length - 2] - pos).normalized * 0.25f * m_handle.transform.localScale.x;
        return pos;
    }

    public Color GetRopeColor()
    {
        return m_ropeColor;
    }
    #endregion
}
