/*
 * At Start, sets the render queue of the shared material, then sets each shared material indexed
 * by queues, so queues[0], if present, replaces queue on the first material; a null queues skips
 * both steps.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
[AddComponentMenu("Effects/SetRenderQueue")]
public class SetRenderQueue : MonoBehaviour
{

    public int[] queues;
    public int queue = 1;

    protected void Start()
    {
        if (!GetComponent<Renderer>() || !GetComponent<Renderer>().sharedMaterial || queues == null)
            return;
        GetComponent<Renderer>().sharedMaterial.renderQueue = queue;
        for (int i = 0; i < queues.Length && i < GetComponent<Renderer>().sharedMaterials.Length; i++)
        {
            GetComponent<Renderer>().sharedMaterials[i].renderQueue = queues[i];
        }
    }
}
