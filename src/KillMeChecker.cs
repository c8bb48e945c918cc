/*
 * When a collider with a fatal tag enters the trigger, starts one death sequence and blocks others
 * through m_isDying until the menu transition's callback clears it. A Wolf death first halts
 * player movement while the kill clip plays. The sequence then raises PlayerDied and asks
 * TransitionManager for the menu with a reason derived from the tag.
 */
using UnityEngine;
using System.Collections;
using System;

public class KillMeChecker : MonoBehaviour
{
    private bool m_isDying;

    public AudioSource m_audioSource;
    public AudioClip m_wolfKillClip;

    public RedRidingHoodOVRPlayerController m_rrhOvrPlayerController;

    public event Action<string> PlayerDied;

	void OnEnable()
    {
        m_isDying = false;
    }

    void Start()
    {
        if (null == m_rrhOvrPlayerController)
        {
            m_rrhOvrPlayerController = GetComponent<RedRidingHoodOVRPlayerController>();
        }
    }

    IEnumerator DieAndGoBackToBook(string tag)
    {
        yield return null;

        if ("Wolf" == tag)
        {
            m_rrhOvrPlayerController.SetHaltUpdateMovement(true);
            m_audioSource.clip = m_wolfKillClip;
            m_audioSource.volume = 1.0f;
            m_audioSource.loop = false;
            m_audioSource.Play();

            while (m_audioSource.isPlaying)
            {
                yield return null;
            }
            m_rrhOvrPlayerController.SetHaltUpdateMovement(false);
        }

        if (null != PlayerDied)
        {
            PlayerDied(tag);
        }

        TransitionManager.Instance.GoToMenu(GaymeVariables.FatalTagToBookReason(tag), () => {
            m_isDying = false;
        });
    }

    void OnTriggerEnter(Collider other)
    {
        Debug.Log("OnCollisionEnter, collided with " + other.tag);
        if (GaymeVariables.IsTagFatal(other.tag))
        {
            Debug.LogFormat("{0} is fatal due to tag '{1}'", other.gameObject.name, other.tag);
            if (!m_isDying)
            {
                StartCoroutine(DieAndGoBackToBook(other.tag));
                // Set right after starting; the coroutine's first step is a yield, so none of its
                // work runs before this flag is set.
                m_isDying = true;
            }
        }
    }
}
