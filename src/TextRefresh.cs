using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TextRefresh : MonoBehaviour
{
    public float RefreshDelay;
    public bool Repeating;
    
    private string cachedText;

    void OnEnable()
    {
        StartCoroutine(refreshLoop());
    }

    private IEnumerator refreshLoop()
    {
        var txt = GetComponent<Text>();

        while (enabled)
        {
            // The wait and the cleared frame are what force the Text to rebuild; the original
            // string is put back.
            yield return new WaitForSeconds(RefreshDelay);

            cachedText = txt.text;
            txt.text = string.Empty;

            yield return null;

            // Null when OnDisable already put it back.
            if (cachedText != null)
                txt.text = cachedText;
            cachedText = null;

            yield return null;

            if (!Repeating)
                break;
        }
        // Disabling lets OnEnable start a new loop when the component is enabled again.
        enabled = false;
    }

    void OnDisable()
    {
        // Hidden in the blank frame, the loop stops there: the original string is put back.
        if (cachedText != null)
            GetComponent<Text>().text = cachedText;
        cachedText = null;
    }
}
