/*
 * Makes a main-menu object that can be highlighted, pulled toward the player's view while held,
 * returned to its rest pose on release, or used once to spawn its item. Select and Deselect swap
 * each renderer's shader between a rim shader and the shader saved in Start. StartInteraction
 * records the grab time and rest position, HoldInteraction moves the object toward a point in
 * front of the center eye, and StopInteraction starts MoveBack. TriggerObjectAction hands
 * m_itemType to ItemSpawnManager, shrinks the object and blocks later move-backs. Every entry
 * point returns early while the component is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class MainMenuInteractableObject : AbstractInteractableObject
{

    [SerializeField]
    private Shader m_rimShader;

    public float m_rimPower;

    private Shader[] m_backupShader;

    [SerializeField]
    private Renderer[] m_renderer;

    [SerializeField]
    private OVRCameraRig m_OVRCameraRig;

    [SerializeField]
    private float m_distance = 1;

    [SerializeField]
    private float m_moveDuration = 4f;

    [SerializeField]
    private float m_followSpeed = 4f;

    private float m_moveStartTime = 4f;

    [SerializeField]
    private float m_scaleDownFactor = 1f;

    private bool m_canMoveBack = true;
    private Coroutine m_moveBack;

    public ItemSpawnManager.ItemType m_itemType;
    private Rigidbody m_rigidbody;
    private Vector3 m_initialPos;
    private Quaternion m_initialRot;
    private Vector3 m_initialScale;

    void Start()
    {
        // A null or empty renderer list falls back to this object's own Renderer; if there is
        // none, the list stays empty and highlighting changes nothing.
        if (m_renderer == null)
        {
            m_renderer = new Renderer[0];
        }

        if (m_renderer.Length == 0)
        {
            Renderer r = GetComponent<Renderer>();

            if (null != r)
            {
                m_renderer = new Renderer[] { r };
            }
        }

        // Shaders are saved by index so that DeselectObject can restore each renderer's own
        // shader; reading .material gives each renderer its own material instance.
        m_backupShader = new Shader[m_renderer.Length];
        for(int i = 0; i < m_renderer.Length;i++)
        {
            m_backupShader[i] = m_renderer[i].material.shader;
        }

        m_rigidbody = GetComponent<Rigidbody>();
        // Rest rotation and scale are captured only here, while rest position is recaptured in
        // StartInteraction.
        m_rigidbody.isKinematic = true;
        m_initialPos = transform.position;
        m_initialRot = transform.rotation;
        m_initialScale = transform.localScale;
    }

    void Update()
    {
    }

    void OnDisable()
    {
        // Stops MoveBack and ScaleDown when the object is disabled.
        StopAllCoroutines();
    }

    public override void SelectObject()
    {
        if (!this.enabled) { return; }

        for (int i = 0; i < m_renderer.Length; i++)
        {
            m_renderer[i].material.shader = m_rimShader;
            // The rim color is RGB 250, 255, 172 scaled to the 0..1 range.
            m_renderer[i].material.SetColor("_RimColor", new Color(250f / 255f, 255f / 255f, 172f / 255f));
            m_renderer[i].material.SetFloat("_RimPow", m_rimPower);
        }
    }

    public override void DeselectObject()
    {
        if (!this.enabled) { return; }

        for (int i = 0; i < m_renderer.Length; i++)
        {
            m_renderer[i].material.shader = m_backupShader[i];
        }
    }

    public override void StartInteraction()
    {
        if (!this.enabled) { return; }

        // Position is recaptured on every grab, so a release returns the object to where it was
        // grabbed. A grab during the move-back stops it and keeps the rest position.
        if (null != m_moveBack) StopCoroutine(m_moveBack);
        else m_initialPos = transform.position;
        m_moveBack = null;
        m_rigidbody.useGravity = false;
        m_moveStartTime = Time.time;
    }

    public override void HoldInteraction()
    {
        if (!this.enabled) { return; }

        // f is the fraction of m_moveDuration since the grab. With the default 4 s, 1 s into the
        // hold gives f = 0.25, so the object is a quarter of the way from its rest position to the
        // point m_distance in front of the eye, and its scale a quarter of the way to
        // m_scaleDownFactor times the rest scale.
        float f = (Time.time - m_moveStartTime) / m_moveDuration;
        if (f < 1)
        {
            transform.position = Vector3.Lerp(m_initialPos, m_OVRCameraRig.centerEyeAnchor.transform.position + m_OVRCameraRig.centerEyeAnchor.transform.forward * m_distance, f);
            transform.localScale = Vector3.Lerp(m_initialScale, m_initialScale * m_scaleDownFactor, f);
        }
        else
        {
            // After the timed approach, each frame closes Time.deltaTime * m_followSpeed of the
            // remaining gap, so the object trails head movement instead of snapping to it.
            transform.position = Vector3.Lerp(transform.position, m_OVRCameraRig.centerEyeAnchor.transform.position + m_OVRCameraRig.centerEyeAnchor.transform.forward * m_distance, Time.deltaTime * m_followSpeed);
            transform.localScale = m_initialScale * m_scaleDownFactor;
        }
    }

    public override void StopInteraction()
    {
        if (!this.enabled) { return; }

        m_rigidbody.isKinematic = true;
        if (m_canMoveBack)
        {
            m_moveBack = StartCoroutine(MoveBack());
        }
    }

    public override void TriggerObjectAction()
    {
        if (!this.enabled) { return; }

        ItemSpawnManager.Instance.SpawnObjectInWorld(m_itemType);
        StartCoroutine(ScaleDown());
        // Clearing m_canMoveBack keeps a later release from starting MoveBack, which would lerp
        // the scale back up and undo ScaleDown.
        m_canMoveBack = false;

    }

    IEnumerator ScaleDown()
    {

        float startTime = Time.time;
        float duration = 2.0f;
        Vector3 startScale = transform.localScale;

        // Lerps scale toward zero over 2 s; the last frame stops short of t = 1, so the scale ends
        // near zero without being set to exactly zero.
        while (Time.time - duration < startTime)
        {
            transform.localScale = Vector3.Lerp(startScale, Vector3.zero, (Time.time - startTime) / duration);
            yield return null;
        }

    }

    IEnumerator MoveBack()
    {
        float startTime = Time.time;
        float duration = 0.5f;
        Vector3 startPos = transform.position;
        Quaternion startRot = transform.rotation;
        Vector3 startScale = transform.localScale;
        // Over 0.5 s, lerps position, rotation and scale from where the release left them back to
        // the saved rest pose, then snaps exactly onto it.
        while (startTime + duration > Time.time)
        {
            float f = (Time.time - startTime) / duration;
            transform.position = Vector3.Lerp(startPos, m_initialPos, f);
            transform.rotation = Quaternion.Lerp(startRot, m_initialRot, f);
            transform.localScale = Vector3.Lerp(startScale, m_initialScale, f);
            yield return null;
        }

        transform.position = m_initialPos;
        transform.rotation = m_initialRot;
        transform.localScale = m_initialScale;
        // Gravity, turned off in StartInteraction, is restored, and m_moveBack is cleared so the
        // next grab recaptures the rest position.
        m_rigidbody.useGravity = true;
        m_moveBack = null;
    }
}
