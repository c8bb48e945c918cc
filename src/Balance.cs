/*
 * Takes over the player's movement while the character is inside this trigger, walking it along a
 * line and pushing it sideways. Entering halts the OVR player controller's own movement and sets
 * the GaymeVariables balancing flags. Each LateUpdate then moves the CharacterController forward
 * along m_directionTransform. It pushes the character sideways by a shift that eases toward its
 * offset from the line plus a random push, corrected by head roll. Leaving the trigger, or the
 * back-to-main-menu event, ends balancing and hands movement back. While balancing, the indicator
 * UI tilts with the offset.
 */
using UnityEngine;

public class Balance : MonoBehaviour
{
    public Transform m_directionTransform;

    [SerializeField] private RedRidingHoodOVRPlayerController m_ovrPalyerController;
    [SerializeField] private CharacterController m_characterController;
    [SerializeField] private OVRCameraRig m_ovrCameraRig;
    [SerializeField] private CapsuleCollider m_capsuleCollider;

    [SerializeField] private GameObject m_balanceIndicator;
    [SerializeField] private RectTransform m_balanceIndicatorRotation;

    private float m_balanceShiftHead = 0.0f;
    private float m_balanceShiftHeadFactor = 15.0f;

    private float m_direction = 1.0f;

    public bool m_balancing = false;

    public float m_forwardSpeed = 0.5f;

    private float m_balanceLineOffset = 0.0f;
    private float m_balanceLineOffsetFactor = 1.8f;

    private float m_balanceShiftRandom = 0.0f;
    private float m_balanceShiftRandomFactor = 1.6f;

    private float m_balanceShift = 0.0f;

    private float m_lastTimeBalanceShifted = 0.0f;
    private float m_balanceShiftDelay = 0.0f;

    private void Start() {
        m_balanceIndicator.SetActive(false);
        // Paired with the unsubscribe in OnDestroy so a destroyed component is not called back.
        TransitionManager.Instance.OnBackToMainMenu += HandleOnBackToMainMenu;
    }

    private void OnDestroy() {
        TransitionManager.Instance.OnBackToMainMenu -= HandleOnBackToMainMenu;
    }

    private void HandleOnBackToMainMenu() {
        Debug.Log("BALANCE END");
        m_balancing = false;
        m_ovrPalyerController.SetHaltUpdateMovement(false);
        m_balanceIndicator.SetActive(false);
    }

    private void LateUpdate() {
        if (m_balancing) {
            // Re-rolls the random push each time the delay runs out. Both fields start at zero, so
            // the first balancing frame after Time.time passes zero re-rolls at once.
            if (m_lastTimeBalanceShifted + m_balanceShiftDelay < Time.time) {
                m_balanceShiftDelay = Random.Range(0.6f, 1.0f);
                m_lastTimeBalanceShifted = Time.time;
                // Magnitude lies in [1.6, 3.2] with a random sign. Mathf.Sign returns 1 for zero,
                // so an exact 0 roll counts as positive.
                m_balanceShiftRandom = Random.Range(m_balanceShiftRandomFactor, m_balanceShiftRandomFactor * 2.0f) * Mathf.Sign(Random.Range(-1.0f, 1.0f));
            }

            // +1 when the character faces along the direction transform, -1 when it faces against
            // it. Both forward and sideways motion are multiplied by this, so sideways stays
            // relative to the player's facing.
            m_direction = Mathf.Sign(Vector3.Dot(m_directionTransform.transform.forward, m_characterController.transform.forward));

            // The plane passed in has the direction transform's right axis as normal and sits at
            // the capsule's position. The result is used as the character's sideways offset from
            // the beam line.
            m_balanceLineOffset = Math3D.SignedDistancePlanePoint(m_directionTransform.transform.right, m_capsuleCollider.transform.position, m_characterController.transform.position);

            // Normalizes by both radii. With radii 0.3 and 0.2, a 0.25 offset becomes 0.5.
            m_balanceLineOffset = m_balanceLineOffset / (m_capsuleCollider.radius + m_characterController.radius);

            // Lerping by Time.deltaTime eases the shift toward its target rather than jumping.
            // Example: offset 0.5 and random 2.0 give a target of 0.5*1.8+2.0 = 2.9; at 60 fps
            // each frame closes about 1/60 of the gap.
            m_balanceShift = Mathf.Lerp(m_balanceShift, m_balanceLineOffset * m_balanceLineOffsetFactor + m_balanceShiftRandom, Time.deltaTime);

            m_balanceShiftHead = m_ovrCameraRig.centerEyeAnchor.localRotation.eulerAngles.z;
            // Euler z is reported in [0, 360), so a small roll the other way shows up near 360.
            // This maps it into (-180, 180].
            if (m_balanceShiftHead > 180.0f) {
                m_balanceShiftHead -= 360.0f;
            }
            // Negated and divided by 15, so a 15-degree head roll contributes -1 and can cancel a
            // full push in the other direction.
            m_balanceShiftHead = -m_balanceShiftHead / m_balanceShiftHeadFactor;


            // Ramps from 0 to 1 over the first 3 seconds after entering; for example, 1.5 s in
            // gives 0.5. The stored shift is scaled, so during the ramp the damping applies again
            // every frame.
            float balanceFactor = Mathf.Clamp01((Time.time - m_balanceStartTime) / m_initialLoseBalanceDelay);
            m_balanceShift = m_balanceShift * balanceFactor;

            // The head term is added before clamping, so the sideways speed never exceeds 1 unit
            // per second. The forward speed is m_forwardSpeed.
            m_characterController.Move((m_directionTransform.transform.forward * m_direction * m_forwardSpeed + m_directionTransform.transform.right * Mathf.Clamp(m_balanceShift + m_balanceShiftHead, -1.0f, 1.0f) * m_direction) * Time.deltaTime);

            // The tilt uses the raw line offset, not the eased shift. A clamped offset of 1 tilts
            // the indicator -62 degrees.
            m_balanceIndicatorRotation.transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, Mathf.Clamp(m_balanceLineOffset * m_direction, -1.0f, 1.0f) * -62.0f));
        }
    }
    
    private float m_balanceStartTime = 0.0f;
    private float m_initialLoseBalanceDelay = 3;
    private void OnTriggerEnter(Collider other) {
        // The engine sends trigger messages to a disabled script too; the beam is off until the
        // trunk has fallen.
        if (!enabled) {
            return;
        }
        Debug.Log("BALANCE START");
        // Records the entry time globally alongside the local m_balanceStartTime that drives the
        // 3-second ramp.
        GaymeVariables.LastTimeBalancing = Time.time;
        GaymeVariables.IsBalancing = true;
        m_balanceStartTime = Time.time;

        m_balancing = true;
        // With the controller's own movement halted, the Move call in LateUpdate is the only thing
        // moving the character.
        m_ovrPalyerController.SetHaltUpdateMovement(true);


        m_direction = Mathf.Sign(Vector3.Dot(m_directionTransform.transform.forward, m_characterController.transform.forward));

        // Same roll as in LateUpdate, so the first push is set at entry.
        m_balanceShiftRandom = Random.Range(m_balanceShiftRandomFactor, m_balanceShiftRandomFactor * 2.0f) * Mathf.Sign(Random.Range(-1.0f, 1.0f));
        m_balanceIndicator.SetActive(true);
    }

    /// <summary>
    /// Ends balancing for any collider leaving, with no tag or enabled check.
    /// </summary>
    private void OnTriggerExit(Collider other) {
        Debug.Log("BALANCE END");
        m_balancing = false;
        GaymeVariables.IsBalancing = false;
        m_ovrPalyerController.SetHaltUpdateMovement(false);
        m_balanceIndicator.SetActive(false);
    }
}
