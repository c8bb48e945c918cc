// Stand-in for the headset SDK's scripts (OVRCameraRig, OVRGamepadController, OVRPlayerController,
// OVRScreenFade, OVRPostRender). There is no headset: the host turns the rig's anchors like a
// head, and gamepad buttons and axes are read through the engine's Input, set by the host.
using System;
using System.Collections;
using UnityEngine;

/// <summary>The rig's tracking space and centre eye, made below it when first needed.</summary>
public class OVRCameraRig : MonoBehaviour
{
    Transform m_trackingSpace, m_centerEye;
    public Transform trackingSpace { get { Ensure(); return m_trackingSpace; } }
    public Transform centerEyeAnchor { get { Ensure(); return m_centerEye; } }
    void Awake() { Ensure(); }
    void Ensure()
    {
        if (m_trackingSpace != null) return;
        m_trackingSpace = new GameObject("TrackingSpace").transform;
        m_trackingSpace.SetParent(transform, false);
        m_centerEye = new GameObject("CenterEyeAnchor").transform;
        m_centerEye.SetParent(m_trackingSpace, false);
    }
}

public class OVRGamepadController : MonoBehaviour
{
    public enum Button { A = 0, B, X, Y, Up, Down, Left, Right, Start, Back, LStick, RStick, LeftShoulder, RightShoulder, None }
    public enum Axis { LeftXAxis = 0, LeftYAxis, RightXAxis, RightYAxis, LeftTrigger, RightTrigger, None }

    /// <summary>The engine's input names of the buttons, in Button order.</summary>
    public static string[] ButtonNames = {
        "Gamepad A", "Gamepad B", "Gamepad X", "Gamepad Y", "Gamepad Up", "Gamepad Down", "Gamepad Left", "Gamepad Right",
        "Gamepad Start", "Gamepad Back", "Gamepad LStick", "Gamepad RStick", "Gamepad LeftShoulder", "Gamepad RightShoulder" };
    /// <summary>The engine's input names of the axes, in Axis order.</summary>
    public static string[] AxisNames = {
        "Gamepad LeftXAxis", "Gamepad LeftYAxis", "Gamepad RightXAxis", "Gamepad RightYAxis", "Gamepad LeftTrigger", "Gamepad RightTrigger" };

    public static bool GPC_GetButton(Button button) { return button != Button.None && Input.GetButton(ButtonNames[(int)button]); }
    public static float GPC_GetAxis(Axis axis) { return axis == Axis.None ? 0f : Input.GetAxis(AxisNames[(int)axis]); }
}

/// <summary>Walks its CharacterController by the "Horizontal" and "Vertical" axes unless halted.</summary>
public class OVRPlayerController : MonoBehaviour
{
    public float Acceleration = 0.1f;
    public float RotationRatchet = 45f;
    public float SimulationRate = 60f;
    public float RotationAmount = 1.5f;
    public float RotationScaleMultiplier = 1f;
    public bool SkipMouseRotation = true;
    bool m_haltUpdateMovement;

    public void SetHaltUpdateMovement(bool haltUpdateMovement) { m_haltUpdateMovement = haltUpdateMovement; }
    public bool HaltUpdateMovement { get { return m_haltUpdateMovement; } }

    void Update()
    {
        var controller = GetComponent<CharacterController>();
        if (m_haltUpdateMovement || controller == null || !controller.enabled) return;
        Vector3 move = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
        if (move != Vector3.zero) controller.Move(transform.rotation * move * Acceleration * SimulationRate * Time.deltaTime);
    }
}

/// <summary>Keeps the colour it fades from when it is enabled.</summary>
public class OVRScreenFade : MonoBehaviour
{
    public Color fadeColor = Color.black;
}

/// <summary>Sits on an eye camera and raises OnCustomPostRender after it renders.</summary>
public class OVRPostRender : MonoBehaviour
{
    public static event Action OnCustomPostRender;
    void OnPostRender() { var h = OnCustomPostRender; if (h != null) h(); }
}
