/*
 * Runs the main-menu clock that can be picked up and examined. Selection swaps its renderers to a
 * rim shader and back. Picking it up frees the rigidbody without gravity and spins the hands
 * forward. Holding pulls it in front of the eye anchor, and releasing returns it to its rest pose
 * and spins the hands back. TriggerObjectAction spawns an item and shrinks the clock, and after it
 * the clock no longer moves back on release. Both spin coroutines share m_modifyTimeCRrunning to
 * run one at a time and share the captured hand rotations. m_currentlyModifyingTime keeps Update's
 * idle ticking off from the forward spin until the backward one ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[RequireComponent(typeof(Rigidbody))]
public class MainMenuInteractableObjectClock : AbstractInteractableObject {
    [SerializeField]
    private Shader m_rimShader;
    public float m_rimPower;
    
    private Shader[] m_backupShader;
    [SerializeField]
    private Renderer[] m_renderer;

    [SerializeField]
    private OVRCameraRig m_OVRCameraRig;
    private Rigidbody m_rigidbody;
    
    private Vector3 m_initialPos;
    private Quaternion m_initialRot;
    private Vector3 m_initialScale;
    [SerializeField]
    private float m_distance = 1.0f;
    [SerializeField]
    private float m_moveDuration = 4.0f;
    [SerializeField]
    private float m_followSpeed = 4.0f;
    private float m_moveStartTime = 4.0f;
    [SerializeField]
    private float m_scaleDownFactor = 1.0f;
    private bool m_canMoveBack = true;
    private Coroutine m_moveBack;

    public ItemSpawnManager.ItemType m_itemType;

    public Transform m_minutenzeiger;
    public Transform m_stundenzeiger;

    public Animator m_animator;
    
    private void Start() {
        
        // Falls back to this object's own Renderer when none are assigned. If there is none, the
        // array stays empty and selection changes nothing.
        if (m_renderer == null) {
            m_renderer = new Renderer[0];
        }

        if (m_renderer.Length == 0) {
            Renderer r = GetComponent<Renderer>();
            if (null != r) {
                m_renderer = new Renderer[] {r};
            }
        }
        
        // Keeps each renderer's original shader by index for DeselectObject. Reading
        // Renderer.material gives each renderer its own material instance, so the rim settings do
        // not touch shared materials.
        m_backupShader = new Shader[m_renderer.Length];
        for (int i = 0; i < m_renderer.Length; i++) {
            m_backupShader[i] = m_renderer[i].material.shader;
        }

        m_rigidbody = GetComponent<Rigidbody>();
        m_rigidbody.isKinematic = true;

        m_initialPos = this.transform.position;
        m_initialRot = this.transform.rotation;
        m_initialScale = this.transform.localScale;
    }

    private void Update() {
        if (!GaymeVariables.HasModifiedTime && !m_currentlyModifyingTime) {
            // Idle ticking derived from Time.time with a 12:1 ratio. At 600 s the hour hand sits
            // at 5 degrees and the minute hand at 60.
            m_stundenzeiger.localRotation = Quaternion.Euler(0.0f, 0.0f, Time.time / 120.0f);
            m_minutenzeiger.localRotation = Quaternion.Euler(0.0f, 0.0f, Time.time / 10.0f);
        }
    }

    private void OnDisable() {
        StopAllCoroutines();
        // A spin stopped part-way gives the hands back to idle ticking.
        m_modifyTimeCRrunning = false;
        m_currentlyModifyingTime = false;
        m_animator.SetBool("Anim", false);
    }

    public override void SelectObject()
    {
        if (!this.enabled) {
            return;
        }
        
        for (int i = 0; i < m_renderer.Length; i++) {
            m_renderer[i].material.shader = m_rimShader;
            m_renderer[i].material.SetColor("_RimColor", new Color(250.0f/255.0f, 1.0f, 172.0f/255.0f, 1.0f));
            m_renderer[i].material.SetFloat("_RimPow", m_rimPower);
        }
    }

    public override void DeselectObject()
    {
        if (!this.enabled) {
            return;
        }
        
        for (int i = 0; i < m_renderer.Length; i++) {
            m_renderer[i].material.shader = m_backupShader[i];
        }
    }

    public override void StartInteraction() {
        if (!this.enabled) {
            return;
        }

        // Re-captured on each pickup, so the pull-in starts from wherever the clock rests now. A
        // pickup during the move-back stops it and keeps the rest position.
        if (null != m_moveBack) StopCoroutine(m_moveBack);
        else m_initialPos = this.transform.position;
        m_moveBack = null;
        
        // Non-kinematic without gravity, so it does not fall while held; HoldInteraction sets its
        // position directly.
        m_rigidbody.isKinematic = false;
        m_rigidbody.useGravity = false;
        
        m_moveStartTime = Time.time;
        
        
        StartCoroutine(ModifyTimeForwards());
    }

    bool m_currentlyModifyingTime = false;
    bool m_modifyTimeCRrunning = false;
    Quaternion m_initialCRrotMinute;
    Quaternion m_initialCRrotStunde;
    public IEnumerator ModifyTimeForwards()
    {
        // Waits for a running spin, so a release during the forward spin queues the backward spin
        // behind it.
        while(m_modifyTimeCRrunning)
        {
            yield return null;
        }
        
        m_animator.SetBool("Anim", true);
        
        m_modifyTimeCRrunning = true;
        m_currentlyModifyingTime = true;

        // Captured only by the forward spin. The backward spin reuses these, so the hands return
        // toward where the forward spin began.
        m_initialCRrotMinute = m_minutenzeiger.localRotation;
        m_initialCRrotStunde = m_stundenzeiger.localRotation;
        
        float start = Time.time;
        float end = start + 2.0f;

        while (Time.time < end)
        {
            // t runs from 0 to 1 over 2 s. The minute hand turns 6 full turns (2160 degrees) and
            // the hour hand half a turn (180). At t = 0.5 they are at 1080 and 90 degrees.
            float t = (Time.time - start) / 2.0f;
            m_minutenzeiger.localRotation = m_initialCRrotMinute * Quaternion.Euler(0.0f, 0.0f, 6.0f * 360 * t);
            m_stundenzeiger.localRotation = m_initialCRrotStunde * Quaternion.Euler(0.0f, 0.0f, 0.5f * 360 * t);
            yield return null;
        }
        
        m_animator.SetBool("Anim", false);
        
        // m_currentlyModifyingTime stays true, so the hands hold their spun pose while the clock
        // is held.
        m_modifyTimeCRrunning = false;
    }
    
    public IEnumerator ModifyTimeBackwards()
    {
        while(m_modifyTimeCRrunning)
        {
            yield return null;
        }

        m_modifyTimeCRrunning = true;
        
        m_animator.SetBool("Anim", true);
        
        float start = Time.time;
        float end = start + 2.0f;

        while (Time.time < end)
        {
            // Same angles with t running from 1 back to 0. The last frame's t is just above 0, so
            // the hands end near, not exactly at, the captured rotation.
            float t = 1.0f - (Time.time - start) / 2.0f;
            m_minutenzeiger.localRotation = m_initialCRrotMinute * Quaternion.Euler(0.0f, 0.0f, 6.0f * 360 * t);
            m_stundenzeiger.localRotation = m_initialCRrotStunde * Quaternion.Euler(0.0f, 0.0f, 0.5f * 360 * t);
            yield return null;
        }
        
        m_animator.SetBool("Anim", false);
        
        // Once cleared, Update resumes writing the Time.time-based angles, replacing the spun-back
        // pose.
        m_currentlyModifyingTime = false;
        m_modifyTimeCRrunning = false;
    }

    public override void HoldInteraction() {
        if (!this.enabled) {
            return;
        }
        
        // Fraction of the pull-in. With m_moveDuration 4, one second after pickup the clock is a
        // quarter of the way from its rest position to a point m_distance ahead of the eye. That
        // target moves with the head.
        float factor = (Time.time - m_moveStartTime) / m_moveDuration;
        if (factor < 1.0f)
        {
            transform.position = Vector3.Lerp(m_initialPos, m_OVRCameraRig.centerEyeAnchor.transform.position + m_OVRCameraRig.centerEyeAnchor.transform.forward * m_distance, factor);
            transform.localScale = Vector3.Lerp(m_initialScale, m_initialScale * m_scaleDownFactor, factor);
        }
        else
        {
            // After the pull-in, each frame closes deltaTime * m_followSpeed of the gap, about
            // 6.7% at 60 fps with speed 4.
            transform.position = Vector3.Lerp(transform.position,
                m_OVRCameraRig.centerEyeAnchor.transform.position +
                m_OVRCameraRig.centerEyeAnchor.transform.forward * m_distance, Time.deltaTime * m_followSpeed);
            transform.localScale = m_initialScale * m_scaleDownFactor;
        }

        // Points the clock's forward axis back toward the viewer, using the eye's up as up.
        transform.LookAt(transform.position + m_OVRCameraRig.centerEyeAnchor.rotation * Vector3.back,
            m_OVRCameraRig.centerEyeAnchor.rotation * Vector3.up);
    }

    public override void StopInteraction() {
        if (!this.enabled) {
            return;
        }
        
        // Kinematic again. Gravity stays off here and MoveBack turns it on only when the return
        // finishes.
        m_rigidbody.isKinematic = true;
        if (m_canMoveBack) {
            m_moveBack = StartCoroutine(MoveBack());
        }

        // Queued even when the move-back is skipped after TriggerObjectAction.
        StartCoroutine(ModifyTimeBackwards());
    }

    public override void TriggerObjectAction() {
        if (!this.enabled) {
            return;
        }
        
        ItemSpawnManager.Instance.SpawnObjectInWorld(m_itemType);
        // Shrinks the clock toward zero over 2 s; the object itself stays in the scene.
        StartCoroutine(ScaleDown());
        m_canMoveBack = false;
    }

    private IEnumerator ScaleDown() {
        float startTime = Time.time;
        float duration = 2.0f;

        Vector3 startScale = this.transform.localScale;
        // The last frame runs with a factor just below 1, so the final scale is near, not exactly,
        // zero.
        while (Time.time - duration < startTime) {
            this.transform.localScale = Vector3.Lerp(startScale, Vector3.zero, (Time.time - startTime) / duration);
            yield return null;
        }
    }
    
    
    /// <summary>
    /// Lerps from the release pose back to the rest pose over 0.5 s, then snaps exactly to it. It
    /// clears m_moveBack so the next pickup re-captures the rest position.
    /// </summary>
    private IEnumerator MoveBack() {
        float startTime = Time.time;
        float duration = 0.5f;

        Vector3 startPos = this.transform.position;
        Quaternion startRot = this.transform.rotation;
        Vector3 startScale = this.transform.localScale;
        while (startTime + duration > Time.time) {
            float factor = (Time.time - startTime) / duration;
            this.transform.position = Vector3.Lerp(startPos, m_initialPos, factor);
            this.transform.rotation = Quaternion.Lerp(startRot, m_initialRot, factor);
            this.transform.localScale = Vector3.Lerp(startScale, m_initialScale, factor);

            yield return null;
        }

        this.transform.position = m_initialPos;
        this.transform.rotation = m_initialRot;
        this.transform.localScale = m_initialScale;

        m_rigidbody.useGravity = true;
        m_moveBack = null;
    }
}
