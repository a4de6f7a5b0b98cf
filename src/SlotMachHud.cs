/*
 * Switches the screen between the slot machine and the lobby and maps the Escape key onto that
 * switch. Each frame, Update shows the machine-only or lobby-only objects according to whether the
 * lobby is active, then handles Escape. On the machine, Escape calls GoToLobby; in the lobby, it
 * opens the exit popup. While reels are spinning, GoToLobby only requests a fast stop, so leaving
 * takes a second call after the spin ends.
 */
using UnityEngine;

public class SlotMachHud : MonoBehaviour 
{
    public LobbyScreen Lobby;
    public SlotMach Machine;
    public GameObject[] EscToLobbyWhenInactive;
    public GameObject LobbyTransition;
    public GameObject ExitGamePopup;
    public SlotMachPaylineRenderer PaylineRenderer;
    public GameObject[] MachineOnlyObjs;
    public GameObject[] LobbyOnlyObjs;
    bool[] escBlockingObjs;
    
    public void QuitApplication()
    {
        Application.Quit();
    }


    public void GoToLobby()
    {
        // Nothing is hidden while a spin is running. The reels are told to stop fast, and only a
        // later call actually leaves.
        if (Machine.gameObject.activeSelf && !Machine.Reels.IsReady)
        {
           // If mid-spin, skip to spin results

            Machine.Reels.FastStopSpin = true;
        } 
        else
        {
            // Looked up while the machine still shows, since FindObjectOfType skips inactive objects.
            WheelEarnAnimation game = FindObjectOfType<WheelEarnAnimation>();
            Lobby.gameObject.SetActive(true);
            Machine.gameObject.SetActive(false);

            foreach(var m in GetComponentsInChildren<MenuAnimator>())
                m.CloseMenu();

            LobbyTransition.SetActive(true);

            PaylineRenderer.ClearLines();

            // The minigame's completion object is switched off on leaving; a missing minigame or
            // activator is only logged.
            if (game != null && game.ActivateOnComplete != null)
            {
                game.ActivateOnComplete.SetActive(false);
            }
            else
            {
                Debug.LogError("No minigame? activator=" + game + ", game=" + (game == null || game.ActivateOnComplete == null ? "nul" : 
                    game.ActivateOnComplete.name));
            }
        }
    }

    void Update()
    {
        updateEscHandler();
    }

    /// <summary>
    /// Escape counts only when every entry in EscToLobbyWhenInactive is inactive now and was
    /// inactive on the previous frame. An object that closed during this frame therefore still
    /// swallows that key press.
    /// </summary>
    void updateEscHandler()
    {
        bool inLobby = Lobby.gameObject.activeSelf;
        setButtons(MachineOnlyObjs, !inLobby);
        setButtons(LobbyOnlyObjs, inLobby);

        bool escPressed = Input.GetKeyDown(KeyCode.Escape);

        // Rebuilt, all false, whenever the list changes length, so its indices stay aligned with
        // EscToLobbyWhenInactive.
        if (escBlockingObjs == null || escBlockingObjs.Length != EscToLobbyWhenInactive.Length)
        {
            escBlockingObjs = new bool[EscToLobbyWhenInactive.Length];
        }

        var noBlocking = true;
        for(int i=0; i < EscToLobbyWhenInactive.Length; i++)
        {
            noBlocking &= !EscToLobbyWhenInactive[i].activeSelf && !escBlockingObjs[i];

            if (escPressed)
            {
                Debug.Log("noBlock=" + noBlocking + ", " + i + "=" + EscToLobbyWhenInactive[i].name + ", active=" + EscToLobbyWhenInactive[i].activeSelf +
                    ", wasActive=" + escBlockingObjs[i]);
            }
            // Remembered for the next frame, for every entry.
            escBlockingObjs[i] = EscToLobbyWhenInactive[i].activeSelf;
        }

        if (escPressed && noBlocking)
        {
            if (!inLobby)
            {
                GoToLobby();
            }
            else
            {
                ExitGamePopup.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Only objects whose state differs from the wanted one are touched.
    /// </summary>
    void setButtons(GameObject[] buttons, bool activeState)
    {
        for(int i=0; i < buttons.Length; i++)
        {
            if (buttons[i].activeSelf != activeState)
            {
                buttons[i].SetActive(activeState);
            }
        }
    }
}
