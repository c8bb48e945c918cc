/*
 * Handles a readable main-menu object with the same select, hold, release and trigger flow as the
 * clock, without the hand spinning. Selection applies the rim shader. Grabbing raises the rim
 * power to m_rimPowerReading while the object is pulled in front of the eye anchor, and release
 * slides it back to the pose captured in Start. The rigidbody stays kinematic throughout. Start
 * has no renderer fallback, so m_renderer must be assigned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[RequireComponent(typeof(Rigidbody))]
public class MainMenuInteractableReadable : AbstractInteractableObject {
    [SerializeField]
    private Shader m_rimShader;
    public float m_rimPower;
    public float m_rimPowerReading;
    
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
    
    private void Start() {
        // m_renderer has to be assigned in the inspector; unlike the clock, there is no fallback
        // to this object's own Renderer.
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
    }

    private void OnDisable() {
        // Stops a running move-back or scale-down when the component is disabled.
        StopAllCoroutines();
    }

    public override void SelectObject()
    {
        if (!this.enabled) {
            return;
        }
        
        for (int i = 0; i < m_renderer.Length; i++) {
            m_renderer[i].material.shader = m_rimShader;
            m_renderer[i].material.SetColor("_RimColor", new Color(250.0f/255.0f, 1.0f, 172.0f/255.0f, 1.0f));
            // StartInteraction later overwrites this with the reading rim power on the same
            // materials.
            m_renderer[i].material.SetFloat("_RimPow", m_rimPower);
        }
    }

    public override void DeselectObject()
    {
        if (!this.enabled) {
            return;
        }
        
        for (int i = 0; i < m_renderer.Length; i++) {
            // Only the shader is restored. The rim values stay on the material and are set again
            // on the next SelectObject.
            m_renderer[i].material.shader = m_backupShader[i];
        }
    }

    public override void StartInteraction() {
        if (!this.enabled) {
            return;
        }
        
        // Unlike the clock, the rigidbody stays kinematic and m_initialPos keeps its Start value.
        // A grab during the move-back stops it.
        if (null != m_moveBack) StopCoroutine(m_moveBack);
        m_moveStartTime = Time.time;

        for (int i = 0; i < m_renderer.Length; i++) {
            // The reading power stays on the material after release until SelectObject sets
            // m_rimPower again.
            m_renderer[i].material.SetFloat("_RimPow", m_rimPowerReading);
        }
    }

    public override void HoldInteraction() {
        if (!this.enabled) {
            return;
        }
        
        // Same pull-in as the clock. For example, with m_moveDuration 4, two seconds in the object
        // is halfway to the point m_distance ahead of the eye.
        float factor = (Time.time - m_moveStartTime) / m_moveDuration;
        if (factor < 1.0f)
        {
            transform.position = Vector3.Lerp(m_initialPos, m_OVRCameraRig.centerEyeAnchor.transform.position + m_OVRCameraRig.centerEyeAnchor.transform.forward * m_distance, factor);
            transform.localScale = Vector3.Lerp(m_initialScale, m_initialScale * m_scaleDownFactor, factor);
        }
        else
        {
            transform.position = Vector3.Lerp(transform.position,
                m_OVRCameraRig.centerEyeAnchor.transform.position +
                m_OVRCameraRig.centerEyeAnchor.transform.forward * m_distance, Time.deltaTime * m_followSpeed);
            transform.localScale = m_initialScale * m_scaleDownFactor;
        }

        transform.LookAt(transform.position + m_OVRCameraRig.centerEyeAnchor.rotation * Vector3.back,
            m_OVRCameraRig.centerEyeAnchor.rotation * Vector3.up);
    }

    public override void StopInteraction() {
        if (!this.enabled) {
            return;
        }
        
        if (m_canMoveBack) {
            // Skipped once TriggerObjectAction has set m_canMoveBack to false.
            m_moveBack = StartCoroutine(MoveBack());
        }
    }

    public override void TriggerObjectAction() {
        if (!this.enabled) {
            return;
        }
        
        ItemSpawnManager.Instance.SpawnObjectInWorld(m_itemType);
        StartCoroutine(ScaleDown());
        m_canMoveBack = false;
    }

    private IEnumerator ScaleDown() {
        float startTime = Time.time;
        float duration = 2.0f;

        Vector3 startScale = this.transform.localScale;
        // The last frame's factor is just below 1, so the scale ends near, not exactly at, zero.
        while (Time.time - duration < startTime) {
            this.transform.localScale = Vector3.Lerp(startScale, Vector3.zero, (Time.time - startTime) / duration);
            yield return null;
        }
    }
    
    
    private IEnumerator MoveBack() {
        float startTime = Time.time;
        float duration = 0.5f;

        Vector3 startPos = this.transform.position;
        Quaternion startRot = this.transform.rotation;
        Vector3 startScale = this.transform.localScale;
        // For example, 0.25 s into the 0.5 s return the object is halfway back; after the loop it
        // snaps to the exact rest pose.
        while (startTime + duration > Time.time) {
            float factor = (Time.time - startTime) / duration;
            this.transform.position = Vector3.Lerp(startPos, m_initialPos, factor);
            this.transform.rotation = Quaternion.Lerp(startRot, m_initialRot, factor);
            this.transform.localScale = Vector3.Lerp(startScale, m_initialScale, factor);

            yield return null;
        }

        this.transform.position = m_initialPos;
        this.transform.localScale = m_initialScale;
        this.transform.rotation = m_initialRot;
    }
}
