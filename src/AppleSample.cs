/*
 * Spins this object slowly about Y and every two seconds drops an apple from height 12 at a random
 * point in a 16 by 16 area, with random rotation; roughly 30% of drops are the gnawed prefab.
 */
using UnityEngine;

public class AppleSample : MonoBehaviour {
	public Transform prefab_apple;
	public Transform prefab_applegnaw;
	
	private float poptime;
	
	// Use this for initialization
	void Start () {
		poptime = 0f;
	}
	
	// Update is called once per frame
	void Update () {
		transform.Rotate(0, 15f*Time.deltaTime, 0);
		poptime = poptime + Time.deltaTime;
		if(poptime>2)
		{
			// Subtracting 2 instead of zeroing keeps leftover time, so drops average one per two
			// seconds even with uneven frames.
			poptime = poptime - 2f;
			Vector3 v3 = new Vector3(Random.Range(-8f, 8f), 12f, Random.Range(-8f, 8f));
			Quaternion ranrot = Quaternion.Euler(Random.Range(0f,180f), Random.Range(0f,180f), Random.Range(0f,180f));
			int applerandom = Random.Range(0, 100);
			// Range(0, 100) yields 0 to 99, so 70 of 100 values pick the whole apple.
			if(applerandom<70)
			{
				Transform t = Instantiate(prefab_apple, v3 ,ranrot) as Transform;
			}
			else
			{
				Transform t = Instantiate(prefab_applegnaw, v3 ,ranrot) as Transform;
			}
		}
	}
}
