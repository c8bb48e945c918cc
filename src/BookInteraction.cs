/*
 * Handles gaze and input for a book and for interactable objects each frame. Update runs the book
 * step first, so m_interactingWithBook (a ray from the center eye hits the book collider) is
 * current when the object step reads it. Objects follow a click cycle: gaze selects one, a click
 * starts holding it, and the next click either drops it or, when the gaze is on the book and both
 * book and object allow it, triggers its action, destroys it and tries a checkpoint transition.
 * Pages are flipped by gestures, shoulder buttons or the 1 and 2 keys, and a press held for 0.8 s
 * also tries a transition.
 */
using UnityEngine;

public class BookInteraction : MonoBehaviour
{
	/// <summary>
	/// Seconds a press gesture must last before a transition is tried.
	/// </summary>
	private float m_interactionDuration = 0.8f;

    [SerializeField]
    private LayerMask m_interactionLayer;

    [SerializeField]
    private float m_rayCastLength;

    private AbstractInteractableObject m_interactionObject;
    private bool m_interactingWithObject;
    private bool m_interactingWithBook;

    public Shader m_rimShader;
    public float m_rimPower;
    /// <summary>
    /// Kept from Awake so DeselectBook can put the book's first material back to its normal shader.
    /// </summary>
    private Shader m_backupShader;

    public Renderer m_bookRenderer;

    public TransparentSpriteCutoutFade m_progressIndicator;
    private float m_pressDuration;

    public GameObject m_bookParticle;
    public BookSunShafts[] m_sunShafts;
    public Book m_book;

    public Collider m_bookCollider;
    /// <summary>
    /// Previous-frame shoulder button states, used to react only on the frame a button goes down.
    /// </summary>
    private bool m_prevHatLeft;
    private bool m_prevHatRight;

	public OVRCameraRig m_OVRCameraRig;

	public OVRGamepadController.Button m_toggleButton = OVRGamepadController.Button.X;

    private void Awake()
    {
        m_backupShader = m_bookRenderer.materials[0].shader;
    }

    private void OnEnable()
    {
        ResetInteraction();
    }

	/// <summary>
	/// Returns everything to the idle state: book unhighlighted, particle hidden, shafts disabled
	/// and set to the god-ray mask, and any held or selected object released. Runs on enable and
	/// before every transition.
	/// </summary>
	private void ResetInteraction()
	{
		DeselectBook();

		m_interactingWithBook = false;
		m_bookParticle.SetActive(false);
		foreach (BookSunShafts ss in m_sunShafts)
		{
			ss.enabled = false;
			ss.SetEffect(BookEffects.GodrayFX);
		}

		m_interactingWithObject = false;

		if (null != m_interactionObject)
		{
			m_interactionObject.StopInteraction();
			m_interactionObject.DeselectObject();
			m_interactionObject = null;
		}
	}

    private void SelectBook()
    {
        m_bookRenderer.materials[0].shader = m_rimShader;
        // Rim color is 250/255 ≈ 0.98 red, 1.0 green and 172/255 ≈ 0.67 blue, fully opaque.
        m_bookRenderer.materials[0].SetColor("_RimColor", new Color(250 / 255.0f, 1.0f, 172 / 255.0f, 1.0f));
        m_bookRenderer.materials[0].SetFloat("_RimPow", m_rimPower);
    }

    private void DeselectBook()
    {
        m_bookRenderer.materials[0].shader = m_backupShader;
    }

    /// <summary>
    /// Casts from the center eye along its forward axis, limited by m_rayCastLength and
    /// m_interactionLayer. A drawer hit on the same frame as a click is toggled here as a side
    /// effect, whether or not it is also an interactable object.
    /// </summary>
    private AbstractInteractableObject GetInteractionObject()
    {
		Debug.DrawRay(m_OVRCameraRig.centerEyeAnchor.transform.position, m_OVRCameraRig.centerEyeAnchor.transform.forward * m_rayCastLength);
		RaycastHit hit;
		if (Physics.Raycast(new Ray(m_OVRCameraRig.centerEyeAnchor.transform.position, m_OVRCameraRig.centerEyeAnchor.transform.forward), out hit, m_rayCastLength, m_interactionLayer))
		{
			Schubladenbehavior sch = hit.transform.gameObject.GetComponent<Schubladenbehavior>();
			// Falls back to the hit's parent when the collider sits on a child of the drawer.
			if(null == sch && null != hit.transform.parent)
			{
				sch = hit.transform.parent.gameObject.GetComponent<Schubladenbehavior>();
			}

			if(null != sch&&Input.GetMouseButtonDown(0))
			{
				sch.OpenClose();
			}

			// A disabled object, such as the trunk before its trigger, is not taken up.
			AbstractInteractableObject obj = hit.transform.gameObject.GetComponent<AbstractInteractableObject>();
			return null != obj && obj.enabled ? obj : null;
		}
      
        return null;
    }

	/// <summary>
	/// Tests only the book collider, up to 10000 units, ignoring the layer mask and other geometry,
	/// and updates the highlight every frame from the result.
	/// </summary>
	private bool HitBook()
	{
		RaycastHit hit;
		bool isBook=m_bookCollider.Raycast(new Ray(m_OVRCameraRig.centerEyeAnchor.transform.position, m_OVRCameraRig.centerEyeAnchor.transform.forward), out hit, 10000.0f);
		if(isBook)
		{
            SelectBook();
		}
        else
        {
			DeselectBook();
        }

		return isBook;
	}


    void UpdateObjectInteraction()
    {
		// Click branch: the first click picks up the selected object, the next one drops it or
		// uses it.
		if (m_interactionObject != null && Input.GetMouseButtonDown(0))
        {
            if (!m_interactingWithObject)
            {
                m_interactingWithObject = true;
                m_interactionObject.StartInteraction();
            }
            else if (!m_interactingWithBook || !m_book.CanInteractWithBook || !m_interactionObject.m_canInteractWithBook || m_book.IsFatalityPageCheckpoint)
            {
                m_interactionObject.StopInteraction();
                m_interactionObject.DeselectObject();
                m_interactionObject = null;
                m_interactingWithObject = false;
            }
			else  // actual interaction!
			{
                m_interactionObject.TriggerObjectAction();
                m_interactionObject.StopInteraction();
                m_interactionObject.DeselectObject();

                // Destruction waits 2 s, but the reference is cleared at once so no further calls
                // reach the object.
                Destroy(m_interactionObject.gameObject, 2.0f);
                m_interactionObject = null;
                m_interactingWithObject = false;

				TryToMakeTransitionToCheckpoint();
            }
        }
		else if (m_interactionObject!=null && m_interactingWithObject)
        {
            m_interactionObject.HoldInteraction();
            if (!m_interactingWithBook && m_book.CanInteractWithBook)
            {
                if (m_bookParticle.activeSelf)
                {
                    m_bookParticle.SetActive(false);
                    foreach (BookSunShafts ss in m_sunShafts)
                    {
                        ss.enabled = false;
                        ss.SetEffect(BookEffects.GodrayFX);
                    }

                }
            }
			else if (m_book.CanInteractWithBook && m_interactionObject.m_canInteractWithBook && !m_book.IsFatalityPageCheckpoint && !m_bookParticle.activeSelf)
            {
                m_bookParticle.SetActive(true);
                foreach (BookSunShafts ss in m_sunShafts)
                {
                    ss.enabled = true;
                    ss.SetEffect(BookEffects.ParticleFX);
                }
            }
        }
        else if (!m_interactingWithObject)
		{
            var newInteractionObject = GetInteractionObject();

            if (m_interactionObject != newInteractionObject)
            {
                if (m_interactionObject != null)
                {
                    m_interactionObject.DeselectObject();
                }

                m_interactionObject = newInteractionObject;
                if (m_interactionObject != null)
                {
                    m_interactionObject.SelectObject();
                }
            }
        }
    }

    void UpdateBookInteraction()
    {
		// Evaluated even while an object is held, so the object step always sees the current gaze.
		m_interactingWithBook = HitBook();
        bool rightHatLeft = OVRGamepadController.GPC_GetButton(OVRGamepadController.Button.LeftShoulder);
        bool rightHatRight = OVRGamepadController.GPC_GetButton(OVRGamepadController.Button.RightShoulder);

        // Page input is ignored entirely while an object is held.
        if (!m_interactingWithObject)
		{
			// A flick or finished drag flips by the sign of gesture 0's total x distance; a
			// distance of exactly 0 flips nothing.
			if (Gestures.GestureManager.Instance.FlickCount > 0 || Gestures.GestureManager.Instance.DragEndedCount>0)
			{
				float totalDistX = Gestures.GestureManager.Instance.GetTotalDistanceX(0);
				if (totalDistX > 0)
				{
					m_book.FlipForward();
				}
				else if (totalDistX < 0)
				{
					m_book.FlipBack();
				}
			}
			else if (Gestures.GestureManager.Instance.GesturesCount > 0 && m_book.CanInteractWithBook && !m_book.IsFatalityPageCheckpoint)
			{
				if (Gestures.GestureManager.Instance.GetGestureType(0) == Gestures.GestureType.Press)
				{
					// Progress is m_pressDuration / 0.8, so after 0.4 s of pressing the indicator
					// shows 0.5. Once the limit is reached, the transition is tried on every frame
					// the press continues, because the timer is reset only in the final else.
					if (m_pressDuration < m_interactionDuration)
					{
						m_progressIndicator.SetActive(true);
						m_pressDuration += Time.deltaTime;
						m_progressIndicator.UpdateShader(m_pressDuration / m_interactionDuration);
					}
					else
					{
						m_progressIndicator.SetActive(false);
						TryToMakeTransitionToCheckpoint();
					}
				}
			}
			else if (Input.GetKeyDown(KeyCode.Alpha2) || (rightHatLeft && !m_prevHatLeft))
			{
				m_book.FlipForward();
			}
			else if (Input.GetKeyDown(KeyCode.Alpha1) || (rightHatRight && !m_prevHatRight))
			{
				m_book.FlipBack();
			}
            else
            {
                // Any frame without one of these inputs clears the hold, so the press must be
                // continuous.
                m_progressIndicator.SetActive(false);
                m_pressDuration = 0.0f;
            }
        }

        // Stored even while an object is held, so a button kept down through a drop does not count
        // as a new press.
        m_prevHatLeft = rightHatLeft;
        m_prevHatRight = rightHatRight;
    }

    private void Update()
    {
        UpdateBookInteraction();
        UpdateObjectInteraction();
    }

    public void TryToMakeTransitionToCheckpoint()
    {
        // A transition needs an interactable book, no transition already running and a page that
        // is not a fatality page. State is reset first so nothing stays held or highlighted across
        // the move.
        if (m_book.CanInteractWithBook && !TransitionManager.Instance.IsInTransition && !m_book.IsFatalityPageCheckpoint)
        {
            ResetInteraction();
            TransitionManager.Instance.LoadCheckpoint(m_book.ActivePageIndex);
        }
    }

}
