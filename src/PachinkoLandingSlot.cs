/*
 * Reports how many colliders sit in this slot's trigger during the latest physics step, and
 * latches WasTriggered on the first contact, playing PlayOnTrigger once.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Collider2D))]
public class PachinkoLandingSlot : MonoBehaviour {
	
	public bool WasTriggered { get; internal set; }
	public AudioSource PlayOnTrigger;
	private List<Collider2D> currentColliders = new List<Collider2D>();
	
	public int TriggerCount {
		get { return currentColliders.Count; }
	}
	
	void Start ()
	{
		bool hasTrigger = false;
		foreach(Collider2D finishTriggerCollider in GetComponents<Collider2D>()) 
            hasTrigger = hasTrigger || finishTriggerCollider.isTrigger;
		
		// Start fails loudly when no attached Collider2D is a trigger.
		if (!hasTrigger) throw new UnityException("PachinkoLandingSlot must have a trigger collider " +
			"to function properly. Attached collider(s) are not triggers.");
	}

    void OnDisable()
    {
        currentColliders.Clear();
        WasTriggered = false;
    }
	
	void FixedUpdate()
	{
		// Runs before the step's trigger callbacks, so the list holds only this step's overlaps.
		currentColliders.Clear();
	}
	
	void OnTriggerStay2D(Collider2D other)
	{
		if (!WasTriggered && PlayOnTrigger != null)
		{
			PlayOnTrigger.Play();
		}
		WasTriggered = true;
		currentColliders.Add(other);
	}
}
