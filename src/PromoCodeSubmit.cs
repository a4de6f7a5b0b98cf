/*
 * Sends a typed promo code to a web endpoint, checks the JSON reply, credits chips and shows the
 * outcome in a modal created under this object. SubmitCode makes a random request id and stores
 * it, along with the code, in fields that the WaitForRequest coroutine later compares with the
 * reply. A code already recorded as used skips the request and shows its message at once. A reply
 * is accepted only if it carries no error, echoes the request id and has a matching MD5 checksum;
 * only then are chips added and the code marked used. OnDisable removes the modal and restores the
 * button and input field.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;

/// <summary>At the top of MenuCrazySlider is a "..." button, click it for this screen</summary>
public class PromoCodeSubmit : MonoBehaviour {
    public GameObject SubmitButton;
    public GameObject ResultsModal;
    GameObject modalInstance;

    private uint requestId;
    private string submittedCode;

    /// <summary>Get rid of submit button and results modal, in case the crazy slider is disabled.</summary>
    void OnDisable() {
        if (modalInstance != null) {
            Destroy(modalInstance);
            modalInstance = null;
        }
        if (SubmitButton != null) {
            SubmitButton.SetActive(true);
        }
        // The input field, disabled after an answer, comes back with the button.
        GetComponentInChildren<InputField>(true).enabled = true;
    }

    public void SubmitCode(Text textField) {
        var code = textField.text;
        
		string baseURL = "http://promo.example/get/";
		string appName = "slotschampion";
        if (!SaveDataMgr.Inst.PlayerState.HasUsedPromo(code)) {
		    // Integer Random.Range excludes its upper bound, so ids run from 1000 to 9999998; the
		    // reply must echo this id.
		    this.requestId = (uint)UnityEngine.Random.Range(1000, 9999999);
		    baseURL += code;
		    baseURL += ("?id=" + this.requestId);
		    baseURL += ("&a=" + appName);
		    baseURL += ("&p=" + Application.platform.ToString());
		    StringBuilder sb = new StringBuilder(baseURL);
		    // Every space or control character becomes '+', so a code such as "A B" is sent as
		    // "A+B"; other characters pass through unescaped.
		    for (int i = 0; i < sb.Length; i++) {
			    if (sb[i] <= ' ') 
				    sb[i] = '+';
		    }
		    this.submittedCode = code;
            WWW www = new WWW(sb.ToString());
            StartCoroutine(WaitForRequest(www));
        } else {
            var s = "\nPromo code " + code + "\n has already been used.\n ";
            Debug.LogError(s);
            modalInstance = Instantiate(this.ResultsModal);
		    modalInstance.transform.parent = this.transform;
		    modalInstance.transform.localScale = new Vector3(1, 1, 1);
		    var textChildren = modalInstance.GetComponentsInChildren<Text>();
		    foreach (Text textComponent in textChildren) {
			    textComponent.text = s;
		    }    
        }

        // The button is hidden after either branch and only OnDisable shows it again.
        if (SubmitButton != null) {
            SubmitButton.SetActive(false);
        }
    }

    IEnumerator WaitForRequest(WWW www) {
        yield return www;

        string str = string.Empty;
        if (www.error == null) {
            Debug.Log("WWW Ok!: " + www.text);
            var dict = Json.Deserialize(www.text) as Dictionary<string, object>;

            if (dict == null) {
                Debug.LogError("Couldn't parse JSON file.");
                str += "\nError reading server response!\n ";
            } else {
                uint id = 0;
                uint amount = 0;
                var checksum = string.Empty;
                var data = string.Empty;
                var error = string.Empty;
                var message = string.Empty;

                if (dict.ContainsKey("Id")) {
                    // uint.Parse throws on a negative or non-numeric value, which ends the
                    // coroutine before any modal is shown.
                    id = uint.Parse(dict["Id"].ToString());
                }
                if (dict.ContainsKey("Amount")) {
                    amount = uint.Parse(dict["Amount"].ToString());
                }
                if (dict.ContainsKey("Checksum")) {
                    checksum = dict["Checksum"].ToString();
                }
                if (dict.ContainsKey("Data")) {
                    data = dict["Data"].ToString();
                }
                if (dict.ContainsKey("Error")) {
                    error = dict["Error"].ToString();
                }
                if (dict.ContainsKey("Message")) {
                    message = dict["Message"].ToString();
                }

                // The checksum covers the request id, the amount and the data string plus a fixed
                // suffix. A reply for another request, or one with an altered amount, therefore
                // fails the comparison.
                var clientCheckStr = this.requestId.ToString() +
				    amount.ToString() +
				    data + "PROMO_SALT_PLACEHOLDER"; // the salt is appended on the server during md5 calcs
                var clientChecksum = Utils.MD5(clientCheckStr);

                // Checks run in order: a server error message takes priority over an id mismatch,
                // which takes priority over a checksum mismatch. Any of them leaves the balance
                // and the used codes unchanged.
                if (error.Length > 0) {
                    Debug.LogError(error);
                    str += "\n" + error + "\n";
                } else if (id != this.requestId) {
                    Debug.LogError("Invalid server response. No changes made.");
                    str += "\nInvalid server response. No changes made.\n ";
                } else if (clientChecksum != checksum) {
                    Debug.LogError("Promo response was corrupt. No changes made.");
                    str += "\nPromo response was corrupt. No changes made.\n ";
                } else {
                    if (message.Length > 0) {
                        str += message;
                    }
                    if (amount > 0) {
                        Debug.Log("Added " + amount + " chips to balance.");
                        str += ("\nAdded " + amount+ " chips to your balance.\n ");
                        SaveDataMgr.Inst.PlayerState.AddBonus(amount, false);
                    }
                    // Only update used promo codes when the processing is successful
                    SaveDataMgr.Inst.PlayerState.SetUsedPromo(submittedCode);
                }
            }
        } else {
            str = str + "\nServer response error: \n" + www.error + "\n ";
            Debug.LogError("WWW Error: " + www.error);
        }
        www.Dispose();
			  
        // The input field stays disabled after every reply, success or not, until OnDisable
        // re-enables it.
        GetComponentInChildren<InputField>(true).enabled = false;
        modalInstance = Instantiate(this.ResultsModal);
		modalInstance.transform.parent = this.transform;
		modalInstance.transform.localScale = new Vector3(1, 1, 1);
        modalInstance.transform.localPosition = Vector3.zero;
		var textChildren = modalInstance.GetComponentsInChildren<Text>();
		foreach (var textComponent in textChildren) {
			textComponent.text = str;
		}    
    }
}
