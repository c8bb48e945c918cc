/*
 * Saves the character's pose at Start and restores it whenever any collider enters this trigger,
 * then enables the CharacterController.
 */
using UnityEngine;

public class RespawnTrigger : MonoBehaviour
{
    [SerializeField]
    private GameObject m_character;
    [SerializeField]
    private CharacterController m_characterController;

    private Vector3 m_spawnPos;
    private Quaternion m_spawnRot;

    private void Start() {
        m_spawnPos = m_character.transform.position;
        m_spawnRot = m_character.transform.rotation;
    }

    private void Update()
    {
        
    }

    private void OnTriggerEnter(Collider other) {
        Debug.Log("Respawn");
        // Any collider triggers the respawn; there is no tag check.
        m_character.transform.position = m_spawnPos;
        m_character.transform.rotation = m_spawnRot;

        m_characterController.enabled = true;
    }
}
