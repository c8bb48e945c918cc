/*
 * Highlights a door while the center eye ray hits it, and swings it open or closed over one
 * second. A caller polls HitDoor, which swaps every material to a rim shader while the door is
 * targeted and restores the shaders saved in Start when the gaze leaves. Start must run before the
 * other methods, since they use its cached collider and materials. The open and close coroutines
 * share a running count that blocks new requests until the current swing ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent( typeof(Collider) )]
public class DoorBehaviour : MonoBehaviour {
    // needed to control how many animation are simultaneously running
    private int m_animationRunning;
    // to init rotation upon load
    private Quaternion m_initialRot;

    /// <summary>
    /// Fully open local rotation as Euler angles in degrees. The closed rotation is whatever the
    /// door had at Start.
    /// </summary>
    [SerializeField]
    private Vector3 m_DoorLocalTargetRot;
    private Collider m_DoorCollider;

    [SerializeField]
    private OVRCameraRig m_OVRCameraRig;

    // true if we are targeting this door
    private bool m_highlighted;

    // for the rim shader (selecting the door)
    [SerializeField]
    private Shader m_rimShader;

    public float m_rimPower;

    /// <summary>
    /// Holds one shader per material, by index, so DeselectDoor can give each material back its own
    /// shader.
    /// </summary>
    private Shader[] m_backupShader;
    private Renderer m_DoorRenderer;
    private Material[] m_mat;

    // True if door is currently open
    public bool m_isOpen;

    // If this is set to true the door cannot be open again (magic door)
    public bool m_blockInteraction;

    public bool HasAnimationRunning {
        get {
            return m_animationRunning > 0;
        }
    }

    public bool IsDoorOpen {
        get {
            return m_isOpen;
        }
    }

    // Use this for initialization
    private void Start() {
        m_DoorCollider = GetComponent<Collider>();

        m_DoorRenderer = GetComponent<Renderer>();

        // Renderer.materials returns instanced copies. Keeping this array lets SelectDoor and
        // DeselectDoor edit and reassign the same instances.
        m_mat = m_DoorRenderer.materials;
        m_backupShader = new Shader[m_DoorRenderer.materials.Length];

        for (int i = 0; i < m_DoorRenderer.materials.Length; i++) {
            m_backupShader[i] = m_DoorRenderer.materials[i].shader;
        }

        m_initialRot = transform.localRotation;
    }

    /// <summary>
    /// Zeroes the counter after stopping coroutines, because a stopped coroutine never reaches its
    /// decrement. Without this, the door would stay locked.
    /// </summary>
    public void ResetDoor() {
        m_blockInteraction = false;
        StopAllCoroutines();
        m_animationRunning = 0;
        transform.localRotation = m_initialRot;
        m_isOpen = false;
        DeselectDoor();
    }
    
    /// <summary>
    /// Setting m_blockInteraction makes later HitDoor calls return false, so the door can't be
    /// highlighted again.
    /// </summary>
    public void InstantOpen() {  
        StopAllCoroutines();
        m_animationRunning = 0;
        m_blockInteraction = true;
        m_isOpen = true;
        DeselectDoor();
        transform.localRotation = Quaternion.Euler(m_DoorLocalTargetRot);
    }

    private void SelectDoor() {
        for (int i = 0; i < m_mat.Length; i++) {
            m_mat[i].shader = m_rimShader;
            m_mat[i].SetColor("_RimColor", new Color(250.0f / 255.0f, 1.0f, 172.0f / 255.0f));
            m_mat[i].SetFloat("_RimPow", m_rimPower);
        }
        m_DoorRenderer.materials = m_mat;
    }

    private void DeselectDoor() {
        for (int i = 0; i < m_mat.Length; i++) {
            m_mat[i].shader = m_backupShader[i];
        }
        m_DoorRenderer.materials = m_mat;
        m_highlighted = false;
    }

    /// <summary>
    /// Casts a ray against this collider only, up to interactionDistance. The highlight switches
    /// only when the hit state changes, so materials aren't reassigned every frame.
    /// </summary>
    public bool HitDoor(float interactionDistance) {
        if (m_blockInteraction) {
            return false;
        }
        RaycastHit hit;
        bool raycastResult = m_DoorCollider.Raycast(new Ray(
                                                        m_OVRCameraRig.centerEyeAnchor.transform.position,
                                                        m_OVRCameraRig.centerEyeAnchor.transform.forward
                                                    ), out hit, interactionDistance);
        if (raycastResult && !m_highlighted) {
            SelectDoor();
            m_highlighted = true;
        } else if (!raycastResult && m_highlighted) {
            DeselectDoor();
            m_highlighted = false;
        }
        return raycastResult;
    }

    /// <summary>
    /// Does nothing while a swing runs, so repeated calls can't start a second coroutine.
    /// </summary>
    public void ToggleDoor() {
        if (HasAnimationRunning) {
            return;
        }
        if (!IsDoorOpen) {
            StartCoroutine(OpenDoorCR());
        } else {
            StartCoroutine(CloseDoorCR());
        }
    }

    public void OpenDoor() {
        if (HasAnimationRunning) {
            return;
        }
        if (!IsDoorOpen) {
            StartCoroutine(OpenDoorCR());
        }
    }

    public void CloseDoor() {
        if (HasAnimationRunning) {
            return;
        }
        if (IsDoorOpen) {
            StartCoroutine(CloseDoorCR());
        }
    }

    private IEnumerator OpenDoorCR() {
        m_animationRunning++;
        float startTime = Time.time;
        float duration = 1.0f;
        // t runs from 0 toward 1; for example, 0.25s in gives t = 0.25. The last frame stops short
        // of 1, so the rotation is snapped to the target after the loop.
        while (startTime + duration > Time.time) {
            float t = (Time.time - startTime) / duration;
            transform.localRotation = Quaternion.Lerp(m_initialRot, Quaternion.Euler(m_DoorLocalTargetRot), t);
            yield return null;
        }
        transform.localRotation = Quaternion.Euler(m_DoorLocalTargetRot);
        m_isOpen = true;
        m_animationRunning--;
    }

    private IEnumerator CloseDoorCR() {
        m_animationRunning++;

        float startTime = Time.time;
        float duration = 1.0f;
        while (startTime + duration > Time.time) {
            float t = (Time.time - startTime) / duration;
            transform.localRotation = Quaternion.Lerp(Quaternion.Euler(m_DoorLocalTargetRot), m_initialRot, t);
            yield return null;
        }
        transform.localRotation = m_initialRot;
        m_isOpen = false;
        m_animationRunning--;
    }
}
