/*
 * Acts as a scene-wide singleton that turns an item type, passed in by a main-menu object's
 * TriggerObjectAction, into its effect in the game world. SpawnObjectInWorld either sets a flag in
 * GaymeVariables directly or starts a coroutine. The spawning coroutines wait one frame, then wait
 * until TransitionManager reports no transition in progress before changing the world. The skybox
 * coroutine instead waits until the main menu object is inactive. The tree trunk slides from its
 * start marker to its end marker and only then enables its balance trigger.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ItemSpawnManager : MonoBehaviour
{
    [SerializeField]
    private OVRCameraRig m_OVRCameraRig;

    [SerializeField]
    private GameObject m_boxPrefab;

    [SerializeField]
    private GameObject m_applePrefab;

    [SerializeField]
    private GameObject m_treeTrunkSceneObject;

    [SerializeField]
    private Balance m_treeTrunkBalanceTrigger;

    [SerializeField]
    private Transform m_treeTrunkStartPos;

    [SerializeField]
    private Transform m_treeTrunkEndPos;

    private float m_trunkSpawnTime;

    [SerializeField]
    private GameObject m_candleSceneObject;

    [SerializeField]
    private GameObject m_capeSceneObject;

    [SerializeField]
    private LightingChanger m_optinalLightintChanger;


    /// <summary>
    /// Spawned prefabs appear 5 units along the rig's forward axis and 5 units above it, so they
    /// drop in under gravity.
    /// </summary>
    private readonly float BOX_SPAWN_DISTANCE = 5.0f;
    private readonly float BOX_SPAWN_HEIGHT = 5.0f;
    private readonly float TRUNK_FALL_DURATION = 1.2f;

    public enum ItemType
    {
        Nothing,
        Candle,
        TreeTrunk,
        Key,
        Box,
        BreadcrumbishObject,
        Cape,
        Clock,
    }

    private static ItemSpawnManager m_instance = null;

    public static ItemSpawnManager Instance { get { return m_instance; } }

    /// <summary>
    /// The last instance to wake becomes Instance; an earlier one only causes an error log before
    /// it is replaced.
    /// </summary>
    void Awake()
    {
        if (null != m_instance)
        {
            Debug.LogError("ItemSpawnManager.Instance already set. Will " +
                "overwrite. Make sure to only create one instance!");
        }
        m_instance = this;
    }

    // Use this for initialization
    void Start()
    {
        // The balance trigger starts disabled and is enabled only at the end of SpawnTreeTrunk.
        m_treeTrunkBalanceTrigger.enabled = false;
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Item types without a case, such as Nothing, have no effect.
    /// </summary>
    public void SpawnObjectInWorld(ItemType type)
    {
        switch (type)
        {
            case ItemType.Box:
                StartCoroutine(SpawnInFrontOfPlayer(m_boxPrefab));
                break;
            case ItemType.BreadcrumbishObject:
                StartCoroutine(SpawnInFrontOfPlayer(m_applePrefab));
                break;
            case ItemType.Candle:
                StartCoroutine(SpawnCandle());
                break;
            case ItemType.Key:
                GaymeVariables.HasKey = true;
                break;
            case ItemType.TreeTrunk:
                StartCoroutine(SpawnTreeTrunk());
                break;
            case ItemType.Cape:
                GaymeVariables.HasCape = true;
                m_capeSceneObject.SetActive(true);
                break;
            case ItemType.Clock:
                GaymeVariables.HasModifiedTime = true;
                StartCoroutine(LerpSkybox());
                break;
        }
    }

    IEnumerator LerpSkybox()
    {
        // Polls each frame until the main menu object is inactive, which CheckpointTransition in
        // TransitionManager does when it switches to gameplay, then starts the lighting crossfade.
        while (TransitionManager.Instance.m_mainMenu.activeSelf)
        {
            yield return null;
        }
        m_optinalLightintChanger.ManuallyTriggerCrossfadeLighting();
    }


    IEnumerator SpawnInFrontOfPlayer(GameObject prefab)
    {

        // Skipping one frame means the IsInTransition check runs no earlier than the next frame,
        // so a transition started later in this same frame is still waited for.
        yield return null;

        while (TransitionManager.Instance.IsInTransition)
        {
            yield return null;
        }

        // Example: a rig at (0,0,0) facing +z spawns the prefab at (0,5,5).
        GameObject go = Instantiate(prefab,
            (m_OVRCameraRig.transform.position
            + Vector3.up * BOX_SPAWN_HEIGHT)
            + m_OVRCameraRig.transform.forward * BOX_SPAWN_DISTANCE, Quaternion.identity) as GameObject;

        // Scale is forced to 0.1 on every axis, whatever the prefab's own scale.
        go.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);

        // A Rigidbody is added if missing, then made non-kinematic with gravity so the item falls.
        if (go.GetComponent<Rigidbody>() == null)
        {
            go.AddComponent<Rigidbody>();
        }

        Rigidbody rb = go.GetComponent<Rigidbody>();
        rb.isKinematic = false;
        rb.useGravity = true;
    }

    IEnumerator SpawnTreeTrunk()
    {
        m_treeTrunkBalanceTrigger.enabled = false;

        yield return null;

        while (TransitionManager.Instance.IsInTransition)
        {
            yield return null;
        }

        m_treeTrunkSceneObject.SetActive(true);
        m_treeTrunkSceneObject.transform.position = m_treeTrunkStartPos.transform.position;

        // The loop runs while less than TRUNK_FALL_DURATION has passed; 0.6 s in, t = 0.5 and the
        // trunk is halfway between the markers.
        float trunkSpawnTime = Time.time;
        while (Time.time - TRUNK_FALL_DURATION < trunkSpawnTime)
        {
            m_treeTrunkSceneObject.transform.position = Vector3.Lerp(
                m_treeTrunkStartPos.transform.position,
                m_treeTrunkEndPos.transform.position,
                (Time.time - trunkSpawnTime) / TRUNK_FALL_DURATION
            );
            yield return null;
        }

        // Snaps to the end marker because the last loop frame stops short of t = 1, and only then
        // enables balancing.
        m_treeTrunkSceneObject.transform.position = m_treeTrunkEndPos.transform.position;
        m_treeTrunkBalanceTrigger.enabled = true;
    }

    IEnumerator SpawnCandle()
    {

        yield return null;

        while (TransitionManager.Instance.IsInTransition)
        {
            yield return null;
        }

        m_candleSceneObject.SetActive(true);
        // HasLight is set only after the candle object is active.
        GaymeVariables.HasLight = true;
    }
}
