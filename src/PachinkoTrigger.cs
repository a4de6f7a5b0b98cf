/*
 * Swallows the first collider entering its trigger by destroying its object, then for
 * ActivationDuration seconds pushes later entrants upward with an impulse instead;
 * ActivateWhileTriggered is shown only during that window.
 */
using UnityEngine;

public class PachinkoTrigger : MonoBehaviour
{
	public float ActivationDuration;
	public float RepulsionForce;
	public GameObject ActivateWhileTriggered;
	
	private float activeTime;

	void OnTriggerEnter2D(Collider2D other)
	{
		if (activeTime <= 0)
		{
			Destroy(other.gameObject);
			activeTime = ActivationDuration;
		}
		else
		{
			other.GetComponent<Rigidbody2D>().AddForce(Vector2.up * RepulsionForce, ForceMode2D.Impulse);
		}
	}
	
	void Update()
	{
		if (activeTime > 0)
		{
			if ((activeTime -= Time.deltaTime) <= 0)
				activeTime = 0;
		}
		if (ActivateWhileTriggered != null)
		{
			ActivateWhileTriggered.SetActive(activeTime > 0);
		}
	}
}
