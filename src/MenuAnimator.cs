using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class MenuAnimator : MonoBehaviour
{
    /// <summary>
    /// Time this panel takes to animate open or closed, in seconds. Specifically, the time it changes from opened to closed.
    /// </summary>
    public float MenuAnimTime = 0.5f;

    /// <summary>
    /// The menu will close when any of these are deselected.
    /// </summary>
    public Selectable[] CloseMenuWhenDeselected;

    public GameObject[] ActiveWhenMenuOpened;

    /// <summary>
    /// Coroutine object while it is animating. Invalid if null.
    /// </summary>
    private Coroutine openAnim, closeAnim;

    /// <summary>
    /// When it's completely opened, its anchored X value.
    /// </summary>
    private float openX;

    /// <summary>
    /// When it's closed completely, its anchored X value.
    /// </summary>
    private float closeX;

    public void OpenMenu()
    {
        gameObject.SetActive(true);
        openAnim = StartCoroutine(animateMenu(true));
    }

    public void CloseMenu()
    {
        gameObject.SetActive(true);
        closeAnim = StartCoroutine(animateMenu(false));
    }

    public void ToggleMenu()
    {
        // A pending close or an inactive menu opens it; otherwise it closes.
        if (closeAnim != null || !gameObject.activeInHierarchy)
        {
            OpenMenu();
        }
        else
        {
            CloseMenu();
        }
    }

    private void Awake()
    {
        // Load the (hidden) menu starting position as closedX.
        var rt = transform as RectTransform;
        openX = rt.anchoredPosition.x;
        // The closed position sits one full width to the left of where the menu is laid out in the
        // editor.
        closeX = openX - rt.sizeDelta.x;

        rt.anchoredPosition = new Vector2(closeX, rt.anchoredPosition.y);
    }

    private IEnumerator animateMenu(bool isOpening)
    {
        gameObject.SetActive(true);

        // Starting either direction stops the other coroutine, so only one slide runs at a time.
        if (openAnim != null)
        {
            StopCoroutine(openAnim);
        }

        if (closeAnim != null)
        {
            StopCoroutine(closeAnim);
        }
        // The stopped slides are forgotten; the caller keeps the handle of this one.
        openAnim = closeAnim = null;

        for (int i = 0; i < ActiveWhenMenuOpened.Length; i++)
		{
            ActiveWhenMenuOpened[i].SetActive(isOpening);
		}

        var rt = transform as RectTransform;

        float x = rt.anchoredPosition.x;

        float totalDelta = isOpening ? (openX - closeX) : (closeX - openX);
        // Speed is set so a full travel takes MenuAnimTime, and a slide that starts partway
        // finishes sooner.
        float dx = totalDelta / MenuAnimTime;

        x += dx * Time.deltaTime;
        rt.anchoredPosition = new Vector2(x, rt.anchoredPosition.y);

        // The loop runs until x goes more than one unit past either end, then snaps exactly onto
        // the end below. It waits a frame at least once, so the caller holds this slide's handle
        // before the handles are cleared, even when the menu is already at that end.
        do
        {
            yield return null;
            x += dx * Time.deltaTime;
            rt.anchoredPosition = new Vector2(x, rt.anchoredPosition.y);
        } while (x <= openX + 1 && x >= closeX - 1);

        rt.anchoredPosition = new Vector2(isOpening ? openX : closeX, rt.anchoredPosition.y);

        if (!isOpening)
        {
            // The menu is deactivated only after it has fully closed, so it stays visible while it
            // slides out.
            gameObject.SetActive(false);
        }

        // Both references are cleared, which marks the menu as idle for Update and ToggleMenu.
        closeAnim = openAnim = null;
    }

    private void Update()
    {
        // On TV platforms, an idle menu closes once the selection is on none of the listed
        // controls.
        if (PlatformDetectionHelpers.IsTvPlatform() && closeAnim == null && openAnim == null)
        {
            // Use this query if we need to auto-hide it AFTER it's been opened.
            bool selectedElsewhere = true;
            var selectedGob = EventSystem.current.currentSelectedGameObject;
            for (int i = 0; i < CloseMenuWhenDeselected.Length; i++)
            {
                // An empty selection counts as still selected, so the menu only closes when focus
                // moves onto something else.
                selectedElsewhere &= 
                    (selectedGob != null) &&
                    (selectedGob != CloseMenuWhenDeselected[i].gameObject);
            }

            if (selectedElsewhere)
            {
                CloseMenu();
            }
        }
    }
}
