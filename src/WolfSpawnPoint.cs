/*
 * Empty marker component whose transform gives a wolf spawn position.
 */
using UnityEngine;

public class WolfSpawnPoint : MonoBehaviour
{
}
