/*
 * Sets GaymeVariables.BackToMainMenuButtonActivated when a collider tagged Player enters, then
 * disables this component.
 */
using UnityEngine;

public class EnableBackButtonTrigger : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }

    private void OnTriggerEnter(Collider other)
    {
        if(other.tag == "Player")
        {
            GaymeVariables.BackToMainMenuButtonActivated = true;
            enabled = false;
        }
    }
}
