/*
 * Deactivates its own GameObject when a collider tagged Player enters its trigger.
 */
using UnityEngine;

public class DeactivateWhenHitByPlayer : MonoBehaviour
{

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            gameObject.SetActive(false);
        }
    }
}
