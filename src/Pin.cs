/*
 * A board pin that ropes snap onto. When GameManager exists, Awake builds the chosen pin skin
 * prefab under the pin and tints the floor particle from the board skin; otherwise the plain
 * sprite is shown. ActivatePin and DeactivatePin keep the set of snapped PullRope objects, and the
 * pin stays on, lit and glowing while that set is non-empty. A "Player" trigger shows a range
 * marker and raises OnRange, and colliders come on only after a short delay.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Events;

public class Pin : MonoBehaviour
{
    [Serializable]
    public class BoolEvent : UnityEvent<bool>
    {
    }

    [Serializable]
    public class PinEvent : UnityEvent<Pin>
    {
    }

    public PinEvent OnActivatePin;
    public BoolEvent OnRange;

    [SerializeField]
    private Collider2D[] _colliders;
    [SerializeField]
    private GameObject m_range;
    [SerializeField]
    private SpriteRenderer m_spriterender;
    [SerializeField]
    private ParticleSystem hintParticle;
    /// <summary>
    /// Ropes currently snapped here; a rope appears at most once.
    /// </summary>
    [SerializeField]
    private List<PullRope> ropesSnapped = new List<PullRope>();
    [SerializeField]
    private GameObject pinGlow;
    [SerializeField]
    private ParticleSystem floorParticle;
    public bool IsOn { get; private set; }
    private Coroutine m_enableCollidersCoroutine;
    private Color m_defaultColor;
    private Color m_defaultEmission;
    private Renderer m_renderer;
    /// <summary>
    /// Set by ActivateHint; while true, the hint particle's layer follows the on state.
    /// </summary>
    private bool m_hintActive;

    public bool GetRopesSnapped()
    {
        if(ropesSnapped.Count > 0)
        {
            return true;
        }
        return false;
    }

    private void Awake()
    {
        if(GameManager.Instance != null)
        {
            var data = GameManager.Instance.pinSkins.GetSkin(PlayerPrefs.GetInt("PinSkin", 0));
            var pinPrefab = Instantiate(data.prefab, transform, false);
            pinPrefab.transform.localEulerAngles = new Vector3(0, -90, 90);
            // Renderer.material gives this renderer its own instance, so the default colour and
            // emission read here are restored in DeactivatePin without touching other pins.
            m_renderer = pinPrefab.GetComponentInChildren<Renderer>();
            m_defaultColor = m_renderer.material.color;
            m_defaultEmission = m_renderer.material.GetColor("_EmissionColor");
            // Pins with a range marker get a flatter prefab at a different offset.
            if (m_range != null)
            {
                m_range.GetComponent<SpriteRenderer>().color = Color.white;
                pinPrefab.transform.localScale = new Vector3(2.5f,1,2.5f);
                pinPrefab.transform.localPosition = new Vector3(0, -0.65f, 0.15f);
            }
            else
            {
                pinPrefab.transform.localScale = new Vector3(2.5f, 2.5f, 2.5f);
                pinPrefab.transform.localPosition = new Vector3(0, -0.65f, 0.55f);
            }
            var bdata = GameManager.Instance.boardSkins.GetSkin(PlayerPrefs.GetInt("BoardSkin", 0));
            m_spriterender.enabled = false;
            var m = floorParticle.main;
            m.startColor = bdata.floorGlow;
            // An optional activate prefab takes pinGlow's place and rotation and ends hidden until
            // ActivatePin shows it.
            if (data.activatePrefab != null)
            {
                pinPrefab = Instantiate(data.activatePrefab, transform, false);
                pinPrefab.transform.position = pinGlow.transform.position;
                pinPrefab.transform.rotation = pinGlow.transform.rotation;
                pinGlow.SetActive(false);
                pinPrefab.SetActive(true);
                pinGlow = pinPrefab;
                pinGlow.SetActive(false);
            }
        }
        else
        {
            // Without a GameManager, m_renderer stays null, which is why the activate and
            // deactivate paths check it.
            m_spriterender.enabled = true;
        }
    }

    /// <summary>
    /// Only the "Player" tag shows and hides the range; Dock hides it with a null collider.
    /// </summary>
    void OnTriggerEnter2D(Collider2D collision)
    {
        if (!collision.CompareTag("Player"))
            return;

        if (m_range)
        {
            m_range.SetActive(true);
            OnRange?.Invoke(true);
        }
    }

    public void OnTriggerExit2D(Collider2D collision)
    {
        if (collision != null && !collision.CompareTag("Player"))
            return;

        if (m_range)
        {
            m_range.SetActive(false);
            OnRange?.Invoke(false);
        }
    }

    public void ChangeColliders(bool state)
    {

        // A pending delayed enable is stopped first, so a disable within 0.1 seconds is not undone
        // when the old coroutine finishes.
        if (m_enableCollidersCoroutine != null)
        {
            StopCoroutine(m_enableCollidersCoroutine);
        }

        if (state)
        {
            m_enableCollidersCoroutine = StartCoroutine(EnableCollidersCoroutine());
        }
        else
        {
            for (int i = 0; i < _colliders.Length; i++)
            {
                _colliders[i].enabled = false;
            }
        }
    }
    public void ActivateHint() {
        var m = hintParticle.main;
        // The hint particle takes the skin's default colour read in Awake.
        m.startColor = m_defaultColor;
        hintParticle.gameObject.SetActive(true);
        m_hintActive = true;
    }

    private IEnumerator EnableCollidersCoroutine()
    {

        yield return new WaitForSeconds(0.1f);

        for (int i = 0; i < _colliders.Length; i++)
        {
            _colliders[i].enabled = true;
        }
    }

    public void ActivatePin(PullRope rope)
    {

        if(!ropesSnapped.Contains(rope))
            ropesSnapped.Add(rope);

        if (m_renderer)
        {
            m_renderer.material.color = Color.white;
            m_renderer.material.SetColor("_EmissionColor", new Color32(145,145,145,255));
        }

        // The light haptic plays only on the off-to-on change, not for each further rope.
        if(!IsOn)
        {
            if (PlayerPrefs.GetInt("Haptics", 1) == 1)
                Vibrations.LightVibration();
        }

        IsOn = true;
        if (m_hintActive)
        {
            // While the pin is on, the hint particle sits on "HideLayer"; DeactivatePin returns it
            // to "Default" once no rope remains.
            hintParticle.gameObject.layer = LayerMask.NameToLayer("HideLayer");
        }
        // Fires on every call, even when the pin was already on.
        OnActivatePin?.Invoke(this);
        pinGlow.SetActive(true);
    }

    public void DeactivatePin(PullRope rope)
    {
        // Removing a rope that was never added changes nothing; the pin only turns off when the
        // last rope leaves.
        if (!IsOn)
            return;
        ropesSnapped.Remove(rope);
        if(ropesSnapped.Count == 0)
        {
            if (m_renderer)
            {
                m_renderer.material.color = m_defaultColor;
                m_renderer.material.SetColor("_EmissionColor", m_defaultEmission);
            }
            IsOn = false;
            pinGlow.SetActive(false);
        }
        if (m_hintActive && !IsOn)
        {
            hintParticle.gameObject.layer = LayerMask.NameToLayer("Default");
        }

    }
}
