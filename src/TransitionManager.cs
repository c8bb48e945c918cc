/*
 * Runs the two scene switches between the book main menu and gameplay, as a singleton whose
 * IsInTransition flag other objects poll. GoToMenu starts GoToMenuCR and asks CheckpointManager to
 * go back to the book. The coroutine waits for the screenshot callback, then shows the menu, runs
 * the caller's callback, raises OnBackToMainMenu and opens the book on its checkpoint page.
 * LoadCheckpoint ramps the book's sun-shaft effect, loads the active page's checkpoint or the
 * first one, and swaps to the gameplay controller. Neither switch starts while m_isDoingTransition
 * is set, and each clears it one frame after restarting its faders.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TransitionManager : MonoBehaviour
{

    public delegate void BackToMainMenuEvent();
    public event BackToMainMenuEvent OnBackToMainMenu;

    public float m_factor;

    public GameObject m_mainMenu;
    public Book m_book;

    public bool IsInTransition { get { return m_isDoingTransition; } }
    private bool m_isDoingTransition = false;

    private static TransitionManager m_instance = null;
    private bool m_screenShotFinished = false;
    /// <summary>
    /// Gates only the Escape shortcut in Update and is toggled through EnableBackButton.
    /// </summary>
    private bool m_backEnabled = true;

    // Main menu
    public GameObject m_mainMenuCharacterController;
    public OVRCameraRig m_mainMenuOVRCameraController;
    public BookSunShafts[] m_sunShafts;
    public OVRScreenFade[] m_mainMenuScreenFader;
    public AnimationCurve m_sunShaftBlurRadiusCurve;
    public AnimationCurve m_sunSahftIntensityCurve;

    // Gameplay
    public GameObject m_redRidingHoodCharacterController;
    public OVRScreenFade[] m_redRidingHoodScreenFader;

    public static TransitionManager Instance
    {
        get { return m_instance; }
    }

    void Awake()
    {
        if (null != m_instance)
        {
            Debug.LogError("TransitionManager.Instance already set. Will " +
                "overwrite. Make sure to only create one instance!");
        }
        m_instance = this;
    }

    private void RaiseBackToMainMenuEvent()
    {
        if (OnBackToMainMenu != null)
        {
            OnBackToMainMenu();
        }
    }

    public void EnableBackButton(bool b)
    {
        m_backEnabled = b;
    }


    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Escape returns to the book only when the back button is enabled, no transition is
        // running and the global BackToMainMenuButtonActivated flag is set.
        if (Input.GetKeyDown(KeyCode.Escape) && m_backEnabled && !m_isDoingTransition && GaymeVariables.BackToMainMenuButtonActivated)
        {
            GoToMenu(BackToBookReason.AliveBack, null);
        }
    }

    public void GoToMenu(BackToBookReason reason, System.Action finishedTransitionCallback = null)
    {
        if (!m_isDoingTransition)
        {
            // Reset before BackToBook is called, so only that call's completion callback can
            // release GoToMenuCR.
            m_screenShotFinished = false;
            StartCoroutine(GoToMenuCR(finishedTransitionCallback));
            CheckpointManager.Instance.BackToBook(reason, NotifyScreenShotFinished);

            Debug.Log("TransitionManager GoToMenu: reason " + reason.ToString());
        }
    }

    private void NotifyScreenShotFinished()
    {
        m_screenShotFinished = true;
    }

    IEnumerator GoToMenuCR(System.Action finishedTransitionCallback = null)
    {
        m_isDoingTransition = true;

        // Waits until CheckpointManager signals through NotifyScreenShotFinished; until then
        // m_isDoingTransition stays set and further transitions are refused.
        while (!m_screenShotFinished)
        {
            yield return null;
        }

        m_mainMenu.SetActive(true);
        if (finishedTransitionCallback != null)
        {
            finishedTransitionCallback();
        }

        RaiseBackToMainMenuEvent();

        m_book.OpenBookOnCheckpointPage();
        m_mainMenuCharacterController.SetActive(true);
        m_redRidingHoodCharacterController.SetActive(false);
        // Resets the menu camera's tracking-space rotation so the menu view starts unrotated.
        m_mainMenuOVRCameraController.trackingSpace.rotation = Quaternion.identity;

        foreach (OVRScreenFade fader in m_mainMenuScreenFader)
        {
            // The fade color is set before each fader object is disabled and re-enabled, so
            // whatever the fader does on activation uses black.
            fader.fadeColor = Color.black;
            fader.gameObject.SetActive(false);
            fader.gameObject.SetActive(true);
        }

        // One frame passes with the menu active before IsInTransition reads false again.
        yield return null;
        m_isDoingTransition = false;
    }


    void SetActiveBookRayEffect(bool b)
    {
        // Whether enabling or disabling, a shaft on ParticleFX moves to AllFX and any other moves
        // to GodrayFX, and both properties are reset to their curve values at 0.
        foreach (var sunShaft in m_sunShafts)
        {
            sunShaft.enabled = b;

            if (sunShaft.CurrentBookEffect == BookEffects.ParticleFX)
            {
                sunShaft.SetEffect(BookEffects.AllFX);
            }
            else
            {
                sunShaft.SetEffect(BookEffects.GodrayFX);
            }

            sunShaft.sunShaftBlurRadius = m_sunShaftBlurRadiusCurve.Evaluate(0);
            sunShaft.sunShaftIntensity = m_sunSahftIntensityCurve.Evaluate(0);
        }
    }

    void UpdateBookRayEffect(float f)
    {
        foreach (var sunShaft in m_sunShafts)
        {
            sunShaft.sunShaftBlurRadius = m_sunShaftBlurRadiusCurve.Evaluate(f);
            sunShaft.sunShaftIntensity = m_sunSahftIntensityCurve.Evaluate(f);
        }
    }

    /// <summary>
    /// The destination is the book's active page when the load is asked for, bookPage, taken
    /// before the ramp while the book can still be flipped.
    /// </summary>
    IEnumerator CheckpointTransition(int bookPage)
    {
        m_isDoingTransition = true;
        // c is read from the book's active page before the ramp; a null result falls back to the
        // first checkpoint in CheckpointManager.
        Checkpoint c = m_book.GetCheckpointForActivePage();
        SetActiveBookRayEffect(true);

        m_factor = 0;
        UpdateBookRayEffect(m_factor);

        float startTime = Time.time;
        float duration = 1;
        // m_factor ramps linearly from 0 to 1 over 1 s and drives both curves each frame, so 0.25
        // s in, both are evaluated at 0.25.
        while(startTime + duration > Time.time)
        {
            m_factor = Mathf.Lerp(0, 1, (Time.time - startTime) / duration);
            UpdateBookRayEffect(m_factor);
            yield return null;
        }

        m_factor = 1;
        UpdateBookRayEffect(m_factor);


        // Holds the full effect for 0.2 s before turning it off and resetting the curves.
        yield return new WaitForSeconds(0.2f);
        SetActiveBookRayEffect(false);
        m_factor = 0;
        UpdateBookRayEffect(m_factor);

        // The game is started only on the first load, before any checkpoint is loaded.
        if (!CheckpointManager.Instance.Started)
        {
            CheckpointManager.Instance.StartGame();
        }

        if (c != null)
        {
            // The gameplay controller is placed at the checkpoint's saved pose before the
            // checkpoint is loaded and before the controller is activated.
            m_redRidingHoodCharacterController.transform.position = c.m_savedPosition;
            m_redRidingHoodCharacterController.transform.rotation = c.m_savedRotation;
            CheckpointManager.Instance.LoadCheckpointFromHistory(c);
        }
        else
        {
            m_redRidingHoodCharacterController.transform.position = CheckpointManager.Instance.m_checkpoints[0].m_savedPosition;
            m_redRidingHoodCharacterController.transform.rotation = CheckpointManager.Instance.m_checkpoints[0].m_savedRotation;
            CheckpointManager.Instance.LoadCheckpointFromHistory(CheckpointManager.Instance.m_checkpoints[0]);
        }

        yield return null;
        // The controllers and the menu are swapped one frame after the checkpoint load.
        m_mainMenuCharacterController.SetActive(false);
        m_redRidingHoodCharacterController.SetActive(true);
        m_mainMenu.SetActive(false);

        foreach (OVRScreenFade fader in m_redRidingHoodScreenFader)
        {
            // Gameplay faders use white, whereas the menu faders use black.
            fader.fadeColor = Color.white;
            fader.gameObject.SetActive(false);
            fader.gameObject.SetActive(true);
        }

        yield return null;
        m_isDoingTransition = false;
    }

    public void LoadCheckpoint(int bookPage)
    {
        // A request made during any transition, including GoToMenu, is dropped rather than queued.
        if (!m_isDoingTransition)
        {
            StartCoroutine(CheckpointTransition(bookPage));
        }
    }
}
