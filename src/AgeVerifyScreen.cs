using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class toggles game objects active or inactive based on launched state.
/// Used for age verification gates any time the user re-launches the game.
/// </summary>
public class AgeVerifyScreen : MonoBehaviour
{
    /// <summary>
    /// Event fired when the age input field is determined to have valid input
    /// </summary>
    public event EventHandler OnAgeVerificationCompleted;    
    private const int MIN_AGE = 18;
    private const int WAIT_HOURS = 4;

    public Text AgeDisplayText;

    public Button ConfirmButton;

    public GameObject IncorrectInputDialog;

    public GameObject EntryBlockedDialog;

    private string AgeEntered = String.Empty;

    /// <summary>
    /// Keep track of first attempt at entering age and allow a retry.
    /// </summary>
    private bool isRetry = false;

    /// <summary>
    /// Set to blocked if age entry is wrong and first and second attempt have been used.
    /// </summary>
    private bool isBlocked = false;

    /// <summary>
    /// Helper method to toggle the appearance of an object based on 
    /// user age verification
    /// </summary>
    public void ShowIfAgeVerified(GameObject gob)
    {
     	// Missing save data counts as unverified, so the gate is shown instead of the object
     	// passed in.
     	bool isAgeVerified = false;

        SlotPlayerData pState = SaveDataMgr.Inst == null ?
            null : SaveDataMgr.Inst.PlayerState;

        if (pState != null)
        {
            isAgeVerified = pState.IsAgeVerified;
        }
        if (isAgeVerified)
        {
            gob.SetActive(true);
        }
        else
        {
            gameObject.SetActive(true);
        }
    }

    #region On screen number pad methods

    public void EnterDigit()
    {
        Text t = null;
        // Get reference to button on click
        GameObject gob = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;

        // Selected objects without a child Text, such as a cleared selection, are ignored.
        if (gob == null || (t = gob.GetComponentInChildren<Text>()) == null)
        {
            return;
        }

        // Check text of button to see which number was input
        int digit;
        // Every keypad button's label must parse as an integer, or this throws.
        if (!Int32.TryParse(t.text.Trim(), out digit)) {          
            throw new UnityException("Couldn't parse digit for button with text=" + t.text + ", gob=" + gob.name);
        }

        // Appending the int writes its decimal text. Only the last two digits are kept, so
        // pressing 1, 2, 3 leaves "23".
        AgeEntered += digit;

        //Only 2 chars are persisted for age
        if (AgeEntered.Length > 2)
        {
            AgeEntered = AgeEntered.Substring(AgeEntered.Length - 2);
        }
    }

    public void ClearEntry()
    {
        AgeEntered = String.Empty;
    }

    /// <summary>
    /// Removes only most recent character entered
    /// </summary>
    public void Backspace()
    {
        if (AgeEntered.Length == 1)
        {
            AgeEntered = String.Empty;
        }
        else if(AgeEntered.Length > 1)
        {
            AgeEntered = AgeEntered.Substring(0, AgeEntered.Length - 1);
        }        
    }

    #endregion

    #region MonoBehaviour methods
    /// <summary>
    /// Listener is added once per instance here; adding it in OnEnable would stack a duplicate
    /// handler on every re-enable.
    /// </summary>
    void Awake()
    {      
        // Initialize listeners
        ConfirmButton.onClick.AddListener(() => { onConfirmAgeEntry(); });     
    }

    void OnEnable()
    {
        AgeEntered = String.Empty;
        // True means the next wrong confirm only warns; the one after that locks entry.
        isRetry = true;
        isBlocked = false;
        IncorrectInputDialog.SetActive(false);
        EntryBlockedDialog.SetActive(false);
        
        SlotPlayerData pState = SaveDataMgr.Inst == null ? null : SaveDataMgr.Inst.PlayerState;

        if (pState != null)
        {
            Debug.Log("Checking age verification... " + pState.IsAgeVerified);

            if (pState.IsAgeVerified)
            {
                // An adult already remembered skips the keypad; the screen hides and the event
                // fires on every enable.
                onAgeVerified();
            }
            else if (pState.AgeVerifyUnlockTicks >= DateTime.UtcNow.Ticks)
            {
                // Locked while the stored UTC tick deadline has not yet passed.
                isBlocked = true;
            }
        }
        else
        {
            Debug.LogError("No save data.");
        }
    }

    void Update()
    {
        AgeDisplayText.text = AgeEntered;
        // Confirm is only possible once at least one digit is entered.
        ConfirmButton.interactable = AgeEntered.Length > 0;

        if (isBlocked)
        {
            EntryBlockedDialog.SetActive(true);
            // Cleared so the blocked dialog is activated only once per block.
            isBlocked = false;
        }
    }

    #endregion

    #region Private methods

    private bool isAgeValid()
    {
        // A single digit never passes, and "05" parses to 5, so ages below 10 always fail.
        if(AgeEntered.Length < 2)
        {
            return false;
        }

        int age;
        if (!Int32.TryParse(AgeEntered, out age)) {
            return false;
        }

        return age >= MIN_AGE;
    }

    private void onConfirmAgeEntry()
    {
        bool isValid = isAgeValid();
        if (isValid)
        {
            Debug.Log("Age verification success. Unlocking game.");
            onAgeVerified();            
        }
        else if (isRetry)
        {
            Debug.Log("Age verification failed. Allowing retry");
            isRetry = false;
            AgeEntered = String.Empty;
            IncorrectInputDialog.SetActive(true);
        }
        else
        {
            // If user has failed twice, don't allow any more attempts
            isBlocked = true;
            Debug.Log("Age verification failed. Locked for " + WAIT_HOURS + " hours.");

            SlotPlayerData pState = SaveDataMgr.Inst == null ? null : SaveDataMgr.Inst.PlayerState;

            if (pState != null)
            {
                // Four hours is 4 × 36,000,000,000 = 144,000,000,000 ticks of 100 ns, added to the
                // current UTC ticks.
                pState.AgeVerifyUnlockTicks = DateTime.UtcNow.Ticks + new TimeSpan(WAIT_HOURS, 0, 0).Ticks;
            }
        }
    }

    /// <summary>
    /// Signals for the UI to close and continue game experience
    /// </summary>
    private void onAgeVerified()
    {
        // Without save data nothing happens: the screen stays up and no event is raised.
        SlotPlayerData pState = SaveDataMgr.Inst == null ? null : SaveDataMgr.Inst.PlayerState;

        // Persist user state
        if (pState != null)
        {
            // Persist verification
            pState.IsAgeVerified = true;
            
            //Hide the age input screen
            gameObject.SetActive(false);
            
            // Notify attached events that age is confirmed
            if (OnAgeVerificationCompleted != null)
            {
                OnAgeVerificationCompleted(this, new EventArgs());
            }
        }
    }

    #endregion

}
