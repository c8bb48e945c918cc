/*
 * Tracks the player's progress through a graph of Checkpoint objects, where each checkpoint lists
 * its successors and only the current checkpoint's successors are kept active. CheckCheckpoint
 * advances the current checkpoint: it freezes player control, records the pose and a screenshot
 * through SaveDataForCheckpoint, and resumes control when the screenshot callback fires.
 * GetCheckpointBookData lists the checkpoints that hold save data, and LoadCheckpointFromHistory
 * replays that list's enable and disable lists in order. BackToBook places a player checkpoint at
 * the current position and picks text and audio by reason; the good ending runs a finale that
 * loads another scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Utils.ColorExtensionFunctions;

public class CheckpointManager : MonoBehaviour {

    public Texture2D m_textAliveBack;
    public Texture2D m_textDeadDrowned;
    public Texture2D m_textDeadWolf;

    public Texture2D m_backTextTexture;

    /// <summary>
    /// Set by the first StartGame call and read through Started; later calls change nothing.
    /// </summary>
    bool m_started;

    public Transform m_playerTransform;
    public Checkpoint[] m_checkpoints;

    public ScreenShooter m_screenshotCamera;

    public RedRidingHoodOVRPlayerController m_rrhOvrPlayerController;
    public CharacterController m_characterController;
    public OVRGamepadController m_ovrGamepadController;

    public Text m_checkpointText;

    public TextAndAudioClip[] m_drownedAudioText;
    public TextAndAudioClip[] m_balanceFailedAudioText;
    public TextAndAudioClip[] m_killedByWolfAudioText;
    public TextAndAudioClip[] m_capeGlidingFailAudioText;

    public TextAndAudioClip m_goodEndingAudioText;
    public TextAndAudioClip m_badEndingAudioText;

    /// <summary>
    /// The checkpoint reached most recently. It stays null until Start passes the first entry to
    /// CheckCheckpoint.
    /// </summary>
    [SerializeField]
    Checkpoint m_curCheckpoint;
    /// <summary>
    /// Time.time at the moment the current checkpoint was reached, read by
    /// ShouldShowCheckpointIndicator.
    /// </summary>
    float m_checkpointActivatedTime;

    /// <summary>
    /// Scratch set for ValidateCheckpoints, which clears it and then sets it to null when
    /// validation is done.
    /// </summary>
    List<Checkpoint> m_visitedCheckpoints = new List<Checkpoint>();

    /// <summary>
    /// Created by BackToBook at the player's position; null before that and after
    /// ResetBackToBookCheckpoint.
    /// </summary>
    public Checkpoint m_backToBookCheckpoint;

    AudioSource m_audioSource;
    public GameOverData m_gameOverData;


    /// <summary>
    /// Single shared instance, assigned in Awake.
    /// </summary>
    static CheckpointManager m_instance = null;
    public static CheckpointManager Instance {
        get {
            return m_instance;
        }
    }

    void Awake() {
        // When a second manager wakes, the error is logged and the later one replaces the earlier
        // one as Instance.
        if (null != m_instance)
        {
            Debug.LogError("CheckpointManager.Instance already set. Will overwrite. Make sure to only create one instance!");
        }
        m_instance = this;
    }

    public bool Started {
        get {
            return m_started;
        }
    }

	
    /// <summary>
    /// Depth-first walk that adds every checkpoint reachable from cp, each once, so a cycle ends
    /// the walk instead of recursing forever.
    /// </summary>
    void GatherReferencedCheckpoints( Checkpoint cp )
    {
        foreach(Checkpoint c in cp.m_nextValidCheckpoints)
        {
            if (m_visitedCheckpoints.Contains(c))
                continue;
            m_visitedCheckpoints.Add(c);
            GatherReferencedCheckpoints(c);
        }
    }

    /// <summary>
    /// Returns the first successor of the current checkpoint, or null when there is no current
    /// checkpoint or its successor list is null or empty.
    /// </summary>
    public Checkpoint GetNextCheckpoint()
    {
        if (null == m_curCheckpoint)
            return null;

        if (null == m_curCheckpoint.m_nextValidCheckpoints || 0 == m_curCheckpoint.m_nextValidCheckpoints.Length)
            return null;

        return m_curCheckpoint.m_nextValidCheckpoints[0];
    }

    /// <summary>
    /// Start of the walk in progress; it is only set while ValidateCheckpoints runs.
    /// </summary>
    Checkpoint m_origCheckpoint = null;
    /// <summary>
    /// For each listed checkpoint, gathers everything reachable from it and reports a cycle when
    /// the start itself is among them. For example, if A lists B and B lists A, the walk from A
    /// adds B and then A, so A is reported. The method only logs and leaves the graph as it is.
    /// </summary>
    void ValidateCheckpoints()
    {
        foreach (Checkpoint cp in m_checkpoints)
        {
            m_visitedCheckpoints.Clear();
            m_origCheckpoint = cp;

            GatherReferencedCheckpoints(m_origCheckpoint);

            if (m_visitedCheckpoints.Contains(m_origCheckpoint))
            {
                Debug.LogErrorFormat("Detected circular checkpoint references for Checkpoint at position: {0}", cp.transform.position);
            }
        }

        m_origCheckpoint = null;
        m_visitedCheckpoints.Clear();
        m_visitedCheckpoints = null;
    }

    /// <summary>
    /// Position and rotation are stored at once. The screenshot and m_hasSaveData are set only
    /// inside the capture callback, which then runs finishedCallback. If the screenshot camera's
    /// object is inactive, no screenshot is taken, m_hasSaveData is left as it is and
    /// finishedCallback runs immediately.
    /// </summary>
    void SaveDataForCheckpoint( Checkpoint cp, System.Action finishedCallback = null )
    {
        cp.m_savedPosition = m_playerTransform.position;
        cp.m_savedRotation = m_playerTransform.rotation;

        if(m_screenshotCamera.gameObject.activeInHierarchy)
        {
            m_screenshotCamera.CaptureScreenShot((Texture2D tex) => {
                cp.m_screenShot = tex;
                cp.m_hasSaveData = true;
                if (null != finishedCallback) {
                    finishedCallback();
                }
            });
        }
        else {
            finishedCallback();
        }
    }


    /// <summary>
    /// Lowers the volume linearly from 1 to 0 over one second, one step per frame, then stops the
    /// source. For example, 0.25 s in, the volume is 0.75. Nothing happens if the source is not
    /// playing.
    /// </summary>
    IEnumerator FadeOutAudioSource()
    {
        if(m_audioSource.isPlaying)
        {
            float start = Time.time;
            float end = start + 1.0f;

            while( Time.time < end )
            {
                float t = (Time.time - start) / 1.0f;

                m_audioSource.volume = 1.0f - t;
                yield return null;
            }
            m_audioSource.Stop();
        }
    }

    void PlayAudioClip( AudioClip clip )
    {
        // The volume goes back to full because FadeOutAudioSource leaves it near zero.
        m_audioSource.volume = 1.0f;
        m_audioSource.clip = clip;
        m_audioSource.Play();
    }

    /// <summary>
    /// Runs as a coroutine and waits two frames before it sets up audio, validates the graph and
    /// enters the first checkpoint. It needs m_checkpoints to have at least one entry.
    /// </summary>
    IEnumerator Start()
    {
        yield return null; // Give the Awake() a chance to finish...
        yield return null; // ... and one frame more ...

        m_audioSource = GetComponent<AudioSource>();
        m_audioSource.Play();

        ValidateCheckpoints();


        // deactivate all checkpoints...
        for (int i = 0; i < m_checkpoints.Length; ++i)
        {
            // Every checkpoint starts inactive; CheckCheckpoint then activates only the successors
            // of the first one.
            m_checkpoints[i].gameObject.SetActive(false);
        }

        // and the 1st checkpoint serves as start
        m_checkpoints[0].m_hasSaveData = true;
        // m_curCheckpoint is still null here, so no successor check runs. CheckCheckpoint saves
        // the player's position into this checkpoint, and the next two lines overwrite it with the
        // checkpoint's own transform.
        CheckCheckpoint(m_checkpoints[0]);
        m_checkpoints[0].m_savedPosition = m_checkpoints[0].transform.position;
        m_checkpoints[0].m_savedRotation = m_checkpoints[0].transform.rotation;
    }

    /// <summary>
    /// Marks the checkpoints at indices 1 to 3 as saved at their own transforms, so they appear in
    /// the book list from the start. This needs at least four entries.
    /// </summary>
    public void StartGame()
    {
        if (!m_started)
        {
            m_started = true;

            for (int i = 1; i < 4; ++i)
            {
                m_checkpoints[i].m_hasSaveData = true;
                m_checkpoints[i].m_savedPosition = m_checkpoints[i].transform.position;
                m_checkpoints[i].m_savedRotation = m_checkpoints[i].transform.rotation;
            }
        }
    }

    /// <summary>
    /// Restores the scene state for a checkpoint picked from the book list. It fades out the
    /// current audio, deactivates every checkpoint, then walks the saved list in order and applies
    /// each entry's enable and disable lists, so later entries override earlier ones. At the picked
    /// entry it also enables that entry's enable-and-disable objects, activates its successors and
    /// stops. If the picked checkpoint is not in the list, every list is applied and no successor
    /// is activated.
    /// </summary>
    public void LoadCheckpointFromHistory( Checkpoint ckpointToLoad )
    {
        StartCoroutine(FadeOutAudioSource());

        int idxOfBackToBook = 0;
        int idxOfCurCheckpoint = 0;

        List<Checkpoint> validCheckpoints = GetCheckpointBookData();
        for (int i = 0; i < m_checkpoints.Length; ++i)
        {
            if( m_checkpoints[i] == m_backToBookCheckpoint)
            {
                idxOfBackToBook = i;
            }

            if (m_checkpoints[i] == m_curCheckpoint)
            {
                idxOfCurCheckpoint = i;
            }

            m_checkpoints[i].gameObject.SetActive(false);
        }

        // The back-to-book checkpoint never becomes current. Its successors, copied in BackToBook,
        // are still activated below.
        if ( ckpointToLoad != m_backToBookCheckpoint)
        {
            m_curCheckpoint = ckpointToLoad;
        }

        foreach (Checkpoint cp in validCheckpoints)
        {
            foreach (GameObject go in cp.m_gameObjectsToBeEnabled ?? new GameObject[] { })
            {
                if(null != go)
                {
                    go.SetActive(true);
                }
                else
                {
                    Debug.LogError("something is null in LoadCheckpointFromHistory");
                }
            }
            foreach (GameObject go in cp.m_gameObjectsToBeDisabled ?? new GameObject[] { })
            {
                if (null != go)
                {
                    go.SetActive(false);
                }
                else {
                    Debug.LogError("something is null in LoadCheckpointFromHistory");
                }
            }
            if (cp == ckpointToLoad)
            {
                foreach (GameObject go in cp.m_gameObjectsToBeEnabledAndDisabled ?? new GameObject[] { })
                {
                    if (null != go)
                    {
                        go.SetActive(true);
                    }
                    else {
                        Debug.LogError("something is null in LoadCheckpointFromHistory");
                    }
                }

                foreach (Checkpoint cp2 in cp.m_nextValidCheckpoints ?? new Checkpoint[]{})
                {
                    if (null != cp2)
                    {
                        cp2.gameObject.SetActive(true);
                    }
                    else {
                        Debug.LogError("something is null in LoadCheckpointFromHistory");
                    }
                }
                break;
            }
        }
    }

    /// <summary>
    /// True once more seconds than the current checkpoint's m_showIndicatorAfterSeconds have passed
    /// since it was reached. For example, a checkpoint reached at 10 s with a 5 s threshold gives
    /// true after 15 s. False when there is no current checkpoint.
    /// </summary>
    public bool ShouldShowCheckpointIndicator
    {
        get {
            if(null == m_curCheckpoint)
            {
                return false;
            }
            float dt = Time.time - m_checkpointActivatedTime;
            return dt > m_curCheckpoint.m_showIndicatorAfterSeconds;
        }
    }

    /// <summary>
    /// Freezes movement and input by disabling the three controllers, and shows the checkpoint text
    /// at full opacity until ResumeThisShit fades it.
    /// </summary>
    void StopThisShit()
    {
        m_rrhOvrPlayerController.enabled = false;
        m_characterController.enabled = false;
        m_ovrGamepadController.enabled = false;

        m_checkpointText.gameObject.SetActive(true);
        m_checkpointText.color = m_checkpointText.color.ColorWithAlpha(1);
    }

    void ResumeThisShit()
    {
        // Forces a full garbage collection while the player is still frozen, before control
        // returns on the next frame.
        System.GC.Collect();
        StartCoroutine(ResumeNextFrameAndFadeOut());
    }

    /// <summary>
    /// Waits one frame, re-enables the controllers, then fades the text alpha linearly from 1 to 0
    /// over 0.4 s and hides the text. For example, 0.2 s in, the alpha is 0.5.
    /// </summary>
    IEnumerator ResumeNextFrameAndFadeOut()
    {
        yield return null;

        m_rrhOvrPlayerController.enabled = true;
        m_characterController.enabled = true;
        m_ovrGamepadController.enabled = true;

        float start = Time.time;
        float end = start + 0.4f;

        while (Time.time < end)
        {
            float t = (Time.time - start) / 0.4f;
            m_checkpointText.color = m_checkpointText.color.ColorWithAlpha(1f - t);
            yield return null;
        }
        m_checkpointText.gameObject.SetActive(false);
    }


    /// <summary>
    /// Makes nextCheckpoint current. Control stays frozen until its screenshot callback calls
    /// ResumeThisShit. It returns true in every case, even when nextCheckpoint is not a successor,
    /// which is only logged.
    /// </summary>
    public bool CheckCheckpoint( Checkpoint nextCheckpoint )
    {
        StopThisShit();
        SaveDataForCheckpoint(nextCheckpoint, ResumeThisShit);

        // Undoes the previous checkpoint first: its enable-and-disable objects are turned off and
        // all its successors, nextCheckpoint included, are deactivated before the new ones are
        // switched on.
        if (null != m_curCheckpoint)
        {
            foreach (GameObject go in m_curCheckpoint.m_gameObjectsToBeEnabledAndDisabled ?? new GameObject[] { })
            {
                if (null != go)
                {
                    go.SetActive(false);
                }
                else
                {
                    Debug.LogError("something is null in CheckCheckpoint");
                }
            }

            bool isSuccessor = false;
            foreach (Checkpoint cp in m_curCheckpoint.m_nextValidCheckpoints ?? new Checkpoint[] { })
            {
                if (null != cp)
                {
                    if (cp == nextCheckpoint)
                        isSuccessor = true;
                    cp.gameObject.SetActive(false);
                }
                else
                {
                    Debug.LogError("something is null in CheckCheckpoint");
                }
            }
            if(!isSuccessor)
            {
                Debug.LogErrorFormat("nextCheckpoint[{0:0.00}] is NOT a successor of the current checkpoint[{1:0.00}]!", nextCheckpoint.transform.position, m_curCheckpoint.transform.position);
            }
        }

        m_curCheckpoint = nextCheckpoint;
        m_checkpointActivatedTime = Time.time;

        // Objects in m_gameObjectsToBeEnabledAndDisabled stay active only while their checkpoint
        // is current; leaving the checkpoint turns them off again.
        foreach (GameObject go in m_curCheckpoint.m_gameObjectsToBeEnabledAndDisabled ?? new GameObject[] { })
        {
            if (null != go)
            {
                go.SetActive(true);
            }
            else
            {
                Debug.LogError("something is null in CheckCheckpoint");
            }
        }

        foreach (GameObject go in m_curCheckpoint.m_gameObjectsToBeEnabled ?? new GameObject[] { })
        {
            if (null != go)
            {
                go.SetActive(true);
            }
            else
            {
                Debug.LogError("something is null in CheckCheckpoint");
            }
        }

        foreach (GameObject go in m_curCheckpoint.m_gameObjectsToBeDisabled ?? new GameObject[] { })
        {
            if (null != go)
            {
                go.SetActive(false);
            }
            else {
                Debug.LogError("something is null in CheckCheckpoint");
            }
        }

        // With the delay flag set, the successors stay inactive until ActivateNextValidCheckpoints
        // is called from elsewhere.
        if (!m_curCheckpoint.m_delayNextValidCheckpointsActivation)
        {
            ActivateNextValidCheckpoints();
        }        

        // The reached checkpoint is deactivated last, after its successors, so it cannot fire
        // again.
        m_curCheckpoint.gameObject.SetActive(false);
        return true;
    }

    /// <summary>
    /// Activates each non-null successor of the current checkpoint and logs each null one;
    /// m_curCheckpoint must be set.
    /// </summary>
    public void ActivateNextValidCheckpoints()
    {

        foreach (Checkpoint cp in m_curCheckpoint.m_nextValidCheckpoints ?? new Checkpoint[] { })
        {
            if (null != cp)
            {
                cp.gameObject.SetActive(true);
            }
            else {
                Debug.LogError("something is null in ActivateNextValidCheckpoints");
            }
        }
    }

    /// <summary>
    /// Returns the saved checkpoints in m_checkpoints order, with the back-to-book checkpoint
    /// inserted right after the current one when it has save data. For example, with A, B and C
    /// saved and B current, the result is A, B, back-to-book, C.
    /// </summary>
    public List<Checkpoint> GetCheckpointBookData()
    {
        List<Checkpoint> validCheckpoints = new List<Checkpoint>();
        int i = 0;
        foreach(Checkpoint cp in m_checkpoints)
        {
            if (cp.m_hasSaveData)
            {
                validCheckpoints.Add(cp);
            }
            if (cp == m_curCheckpoint && null != m_backToBookCheckpoint && m_backToBookCheckpoint.m_hasSaveData)
            {
                validCheckpoints.Add(m_backToBookCheckpoint);
                Debug.Log("ADDED CHECKPOINT ON INDEx " + i);
            }
            ++i;
        }
        return validCheckpoints;
    }

	/// <summary>
	/// Moves or creates the player checkpoint at the player's position and sets its text and audio
	/// from the reason. It saves the checkpoint's data and passes finishedCallback on to
	/// SaveDataForCheckpoint.
	/// </summary>
	public void BackToBook(BackToBookReason reason, System.Action finishedCallback)
    {
        if(null == m_backToBookCheckpoint)
        {
            // The checkpoint is created on first use as a child of this manager; later calls reuse
            // it.
            GameObject go = new GameObject();
            go.name = "Player Checkpoint";
            go.AddComponent<Checkpoint>();
            go.transform.parent = transform;
            m_backToBookCheckpoint = go.GetComponent<Checkpoint>();
            m_backToBookCheckpoint.gameObject.transform.position = m_playerTransform.transform.position;
        }
        m_backToBookCheckpoint.gameObject.transform.position = m_playerTransform.transform.position;
        if (m_curCheckpoint != null)
        {
            // Shares the current checkpoint's successor array, so loading this checkpoint
            // reactivates the same next checkpoints.
            m_backToBookCheckpoint.m_nextValidCheckpoints = m_curCheckpoint.m_nextValidCheckpoints;
        }
        m_backToBookCheckpoint.m_isBackToBookCheckpoint = true;
        m_backToBookCheckpoint.m_backToBookReason = reason;
        m_backToBookCheckpoint.m_text = m_backTextTexture;

        int audioIndex = 0;


        switch (reason)
        {
            case BackToBookReason.DeadCapeGliding:
                // Random.Range with int arguments excludes the upper bound, so the index runs from
                // 0 to Length minus 1.
                audioIndex = Random.Range(0, m_capeGlidingFailAudioText.Length);
                m_backToBookCheckpoint.m_text = m_capeGlidingFailAudioText[audioIndex].m_textTexture;
                PlayAudioClip(m_capeGlidingFailAudioText[audioIndex].m_audioClip);
                break;
            case BackToBookReason.DeadBalanceFailed:
                audioIndex = Random.Range(0, m_balanceFailedAudioText.Length);
                m_backToBookCheckpoint.m_text = m_balanceFailedAudioText[audioIndex].m_textTexture;
                PlayAudioClip(m_balanceFailedAudioText[audioIndex].m_audioClip);
                break;
            case BackToBookReason.DeadDrowned:
                audioIndex = Random.Range(0, m_drownedAudioText.Length);
                m_backToBookCheckpoint.m_text = m_drownedAudioText[audioIndex].m_textTexture;
                PlayAudioClip(m_drownedAudioText[audioIndex].m_audioClip);
                break;
            case BackToBookReason.DeadWolf:
                audioIndex = Random.Range(0, m_killedByWolfAudioText.Length);
                m_backToBookCheckpoint.m_text = m_killedByWolfAudioText[audioIndex].m_textTexture;
                PlayAudioClip(m_killedByWolfAudioText[audioIndex].m_audioClip);
                break;
            case BackToBookReason.GameOverGoodEnding:
                m_backToBookCheckpoint.m_text = m_goodEndingAudioText.m_textTexture;
                // For the good ending, only the text is set here; DoTheFinale plays the matching
                // clip as its first step.
                StartCoroutine(DoTheFinale());
                break;
            case BackToBookReason.GameOverBadEnding:
                m_backToBookCheckpoint.m_text = m_badEndingAudioText.m_textTexture;
                PlayAudioClip(m_badEndingAudioText.m_audioClip);
                break;
        }

        // finishedCallback runs after the screenshot is captured, or at once when the screenshot
        // camera is inactive.
        SaveDataForCheckpoint(m_backToBookCheckpoint, finishedCallback);
    }

    /// <summary>
    /// Removes the player checkpoint, so the next BackToBook creates a fresh one.
    /// </summary>
    public void ResetBackToBookCheckpoint()
    {
        if (null != m_backToBookCheckpoint)
            Destroy(m_backToBookCheckpoint.gameObject);
        m_backToBookCheckpoint = null;
    }
	
    /// <summary>
    /// Draws a sphere of radius 5 at each checkpoint, shaded from yellow for the first to magenta
    /// for the last. For example, with five checkpoints, index 2 gets t = 0.5.
    /// </summary>
    void OnDrawGizmos()
    {
        for( int i = 0; i < m_checkpoints.Length; ++i)
        {
            Gizmos.color = Color.Lerp(Color.yellow, Color.magenta, i / (m_checkpoints.Length-1f));
            Gizmos.DrawSphere(m_checkpoints[i].transform.position, 5);
        }
    }


    /// <summary>
    /// Plays the good-ending clip, then three clips on the spatial source one after another, each
    /// waiting until the previous one stops. Next it waits for the player's view to turn, plays a
    /// last clip and loads scene index 1.
    /// </summary>
    IEnumerator DoTheFinale()
    {
        PlayAudioClip(m_goodEndingAudioText.m_audioClip);

        while(m_audioSource.isPlaying)
        {
            yield return null;
        }

        m_gameOverData.m_spatialAudioSource.loop = false;
        m_gameOverData.m_spatialAudioSource.volume = 1.0f;

        m_gameOverData.m_spatialAudioSource.clip = m_gameOverData.m_audioClip01;
        m_gameOverData.m_spatialAudioSource.Play();
        while (m_gameOverData.m_spatialAudioSource.isPlaying)
        {
            yield return null;
        }        

        m_gameOverData.m_spatialAudioSource.clip = m_gameOverData.m_audioClip02;
        m_gameOverData.m_spatialAudioSource.Play();
        while (m_gameOverData.m_spatialAudioSource.isPlaying)
        {
            yield return null;
        }

        m_gameOverData.m_spatialAudioSource.clip = m_gameOverData.m_audioClip03;
        m_gameOverData.m_spatialAudioSource.Play();
        while (m_gameOverData.m_spatialAudioSource.isPlaying)
        {
            yield return null;
        }

        // Loops until the direction from m_playerLookDirectio to m_playerLookTarget is more than
        // about 26 degrees away from the target's forward, which is where the dot product drops to
        // 0.9 or below.
        Vector3 toTarget;
        do
        {
            yield return null;
            toTarget = (m_gameOverData.m_playerLookTarget.position - m_gameOverData.m_playerLookDirectio.position).normalized;
        }
        while (Vector3.Dot(toTarget, m_gameOverData.m_playerLookTarget.forward) > 0.9f);

        m_gameOverData.m_spatialAudioSource.clip = m_gameOverData.m_audioClip04;
        m_gameOverData.m_spatialAudioSource.Play();
        while (m_gameOverData.m_spatialAudioSource.isPlaying)
        {
            yield return null;
        }

        Application.LoadLevel(1);
    }
}
