using UnityEngine;

public class AppleSample_Remover : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// Destroys anything entering this trigger, not only apples.
	/// </summary>
	void OnTriggerEnter(Collider other)
    {
		Destroy(other.gameObject);
	}
}
