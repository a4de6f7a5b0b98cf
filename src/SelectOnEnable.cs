using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;

/// <summary>
/// Attach to a gameobject to automatically set the event system's starting selection to this object when it becomes enabled.
/// </summary>
public class SelectOnEnable : MonoBehaviour
{
    /// <summary>
    /// Optional specification for which object should be selected when this one gets enabled.
    /// 
    /// If this field isn't set and this object isn't a Selectable type, the first selectable child object will be selected.
    /// </summary>
    public Selectable ObjectToSelect;

    /// <summary>
    /// If true, after enabling this gameobject once, it will be disabled.
    /// 
    /// This is so it doesn't _keep_ forcing a selection if they program changes the selection later.
    /// </summary>
    public bool DisableAfterSelection;

    /// <summary>
    /// We're in the middle of using the next-frame selecor coroutine.
    /// </summary>
    private bool isAlreadySelecting = false;

    private GameObject selectedGob
    {
        // Returns null when there is no current event system, so the log lines below never
        // dereference a missing one.
        get { return EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject; }
    }

    private void Start()
    {
        // An explicitly assigned target wins; the search below runs only when the field is empty.
        if (ObjectToSelect != null)
        {
            return;
        }

        var selectable = GetComponent<Selectable>();
        // Children are searched only when this object has no Selectable of its own, and inactive
        // children count too.
        var children = selectable == null ? GetComponentsInChildren<Selectable>(includeInactive: true) : null;
        if (selectable == null && children.Length < 1)
        {
            Debug.LogWarning("No ObjectToSelect set or found for SelectOnEnable on gob=" + gameObject.name);
            return;
        }

        // This object's own Selectable takes priority over any child; otherwise the first child
        // found is used.
        ObjectToSelect = selectable == null ? children[0] : selectable;
    }

    private void OnEnable()
    {
        // HACK: This is more of a workaround for a problem with the event system.
        // EventSystem.current.SetSelectedGameObject doesn't appear to do anything visually
        // and doesn't reliably call OnSelect events when it's used, so we have to change it
        // in the next frame so the event system has a surefire opportunity to be updated.
        if (isAlreadySelecting)
        {
            Debug.LogWarning("Called SelectOnEnable before previous selection was complete.");
            return;
        }

        // The flag above is never set, so this guard does not currently stop overlapping
        // coroutines.
        StartCoroutine(selectNextFrame());

        // Force once:
        if (DisableAfterSelection)
        {
            // Disabling the component does not stop the coroutine already started on this
            // MonoBehaviour, so the pending selection still happens.
            enabled = false;
        }
    }

    private IEnumerator selectNextFrame()
    {
        // On the first enable ObjectToSelect may still be empty, as Start fills it after OnEnable.
        Debug.Log("SelectOnEnable: Next frame, selected changes from " + (selectedGob == null ? "nul" : selectedGob.GetFullName()) + " to " + (ObjectToSelect == null ? "nul" : ObjectToSelect.gameObject.GetFullName()));

        // The selection waits one frame so the event system has a chance to update before it
        // changes.
        yield return null;

        Debug.Log("SelectOnEnable: Now changing selected from " + (selectedGob == null ? "nul" : selectedGob.GetFullName()) + " to " + (ObjectToSelect == null ? "nul" : ObjectToSelect.gameObject.GetFullName()));
        if (EventSystem.current != null && ObjectToSelect != null)
        {
            ObjectToSelect.Select();
        }
    }
}
