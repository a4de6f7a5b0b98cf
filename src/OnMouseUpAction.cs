using UnityEngine;

/// <summary>
/// Fires a scene-set action when the object is tapped (on mouse up) or when OnTrigger is called:
/// the objects listed in ActivateOnTrigger are switched on, e.g. a pachinko coin is dropped.
/// </summary>
public class OnMouseUpAction : MonoBehaviour
{
    public GameObject[] ActivateOnTrigger;

    void OnMouseUp()
    {
        OnTrigger();
    }

    public void OnTrigger()
    {
        foreach (var gob in ActivateOnTrigger)
        {
            gob.SetActive(true);
        }
    }
}
