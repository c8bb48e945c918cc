/*
 * Routes gaze and mouse input to interactable objects. While nothing is held, each frame casts a
 * ray from the eye anchor along its forward axis, limited to m_rayCastLength and
 * m_interactionLayer. When the hit object changes, it deselects the old one and selects the new
 * one. A left click on the selected object starts an interaction, HoldInteraction then runs every
 * frame, and the next click stops it, deselects the object and clears it.
 */
using UnityEngine;

public class ObjectInteraction : MonoBehaviour {
    [SerializeField]
    private LayerMask m_interactionLayer;

    [SerializeField]
    private float m_rayCastLength;
    
    [SerializeField]
    private OVRCameraRig m_OVRCameraRig;

    private AbstractInteractableObject m_interactionObject;

    public OVRGamepadController.Button m_toggleButton = OVRGamepadController.Button.X;

    private bool m_interacting = false;

    public AbstractInteractableObject InteractionObject {
        get { return m_interactionObject; }
    }

    public bool HasActiveInteraction {
        get { return m_interacting; }
    }
    
    private void Start() {
    }

    private AbstractInteractableObject GetInteractionObject() {
        Debug.DrawRay(m_OVRCameraRig.centerEyeAnchor.transform.position, m_OVRCameraRig.centerEyeAnchor.transform.forward * m_rayCastLength);
        
        RaycastHit rayCastHit;
        if (Physics.Raycast(new Ray(m_OVRCameraRig.centerEyeAnchor.transform.position, m_OVRCameraRig.centerEyeAnchor.transform.forward), out rayCastHit, m_rayCastLength, m_interactionLayer.value)) {
            // Yields null when the hit object has no AbstractInteractableObject.
            // RaycastHit.transform is the attached Rigidbody's transform when there is one, so the
            // component is looked up there.
            return rayCastHit.transform.gameObject.GetComponent<AbstractInteractableObject>();
        }
        return null;
    }

    private void Update() {
        // The click is checked first, so on a click frame there is neither a hold update nor a
        // raycast.
        if (m_interactionObject != null && Input.GetMouseButtonDown(0)) {
            if (!m_interacting) {
                m_interacting = true;
                m_interactionObject.StartInteraction();
            }
            else {
                // After stop and deselect the reference is cleared, so the next frame raycasts
                // afresh.
                m_interactionObject.StopInteraction();
                m_interactionObject.DeselectObject();
                m_interactionObject = null;
                m_interacting = false;
            }
        }
        else if (m_interactionObject != null && m_interacting) {
            m_interactionObject.HoldInteraction();
        }
        else if (!m_interacting) {
            AbstractInteractableObject interactionObject = GetInteractionObject();
            // Select and Deselect fire only when the gazed object changes, not every frame.
            if (m_interactionObject != interactionObject) {
                if (m_interactionObject != null) {
                    m_interactionObject.DeselectObject();
                }

                m_interactionObject = interactionObject;
                if (m_interactionObject != null) {
                    m_interactionObject.SelectObject();
                }
            }
        }
    }
}
