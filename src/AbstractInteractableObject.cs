/*
 * Abstract base for interactable objects that need a Collider; subclasses supply selection,
 * start/hold/stop interaction and an object action.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public abstract class AbstractInteractableObject : MonoBehaviour
{
    public abstract void SelectObject();
    public abstract void DeselectObject();

    public abstract void StartInteraction();
    public abstract void HoldInteraction();
    public abstract void StopInteraction();

    public bool m_canInteractWithBook = true;

    public abstract void TriggerObjectAction();
}
