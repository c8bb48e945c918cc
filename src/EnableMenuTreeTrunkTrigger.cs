/*
 * Keeps the main-menu trunk interaction script disabled from Start. It enables the script once a
 * Player-tagged collider enters, and nothing here turns it off again.
 */
using UnityEngine;

public class EnableMenuTreeTrunkTrigger : MonoBehaviour
{
    public MainMenuInteractableObject m_MainMenuTrunkInteractionScript;

    void Start()
    {
        m_MainMenuTrunkInteractionScript.enabled = false;
    }

    void Update()
    {
        
    }

    private void OnTriggerEnter(Collider other)
    {
        if(other.tag == "Player"
            && m_MainMenuTrunkInteractionScript != null)
        {
            m_MainMenuTrunkInteractionScript.enabled = true;
        }
    }
}
