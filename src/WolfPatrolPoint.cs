/*
 * Empty marker component whose transform gives a patrol destination position.
 */
using UnityEngine;

public class WolfPatrolPoint : MonoBehaviour
{
}
