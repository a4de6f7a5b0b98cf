/*
 * Runs a pachinko round: on enable it scales slot payouts by the current bet and clones a fresh
 * set of coin controls, and Update then watches for the round to end. Once three Rigidbody2D
 * bodies are active under the controls, their button colliders are switched off. Once the slot
 * triggers together hold three colliders, the summed payout is shown and credited, and the
 * minigame deactivates itself. disabledButtons and disabledUpdates keep each of those steps from
 * running twice in a round.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PachinkoMinigame : MonoBehaviour
{
	public BigWinDisplay WinningsDisplay;
	public TextMesh[] DisplayText;
	public int[] PayoutBaseValues;
	public PachinkoLandingSlot[] SlotTriggers;
	public Color ActiveSlotColor;
	public GameObject CoinControlSource;
	public AudioSource SfxShowWinnings;

	private Color initialSlotColor;
	private GameObject coinControls;
	private BigInteger[] payouts;
	private bool disabledButtons = false;
	private bool disabledUpdates = false;
	private readonly List<Rigidbody2D> rbTemp = new List<Rigidbody2D>();
	private readonly List<OnMouseUpAction> btnTemp = new List<OnMouseUpAction>();
	
	public void DropRandomBalls() {
		
		if (disabledButtons) return;
		
		List<OnMouseUpAction> fireOnMouseUps = new List<OnMouseUpAction>();
		GetComponentsInChildren(false, fireOnMouseUps);
		
		// Fires three distinct buttons, removing each pick so it cannot be chosen again.
		for (int i = 0; i < 3; i++) {
			int idx = Random.Range(0, fireOnMouseUps.Count);
			fireOnMouseUps[idx].OnTrigger();
			fireOnMouseUps.RemoveAt(idx);
		}
	}

	void Awake()
	{
		// The three arrays are matched by index: slot i shows DisplayText i and pays
		// PayoutBaseValues i.
		if (DisplayText.Length != PayoutBaseValues.Length || DisplayText.Length != SlotTriggers.Length)
		{
			throw new UnityException("Pachinko - DisplayText, PayoutBaseValues, and SlotTriggers must all be the same array length. display=" + 
				DisplayText.Length + ", payout=" + PayoutBaseValues.Length + ", trigs=" + SlotTriggers.Length);
		}
		payouts = new BigInteger[PayoutBaseValues.Length];
		// The first text's colour is kept to reset every slot's highlight on each enable.
		initialSlotColor = DisplayText[0].color;
	}
	
	void OnEnable()
	{
		BigInteger multiplier = LobbyScreen.Inst==null || LobbyScreen.Inst.Machine==null ? 1 : LobbyScreen.Inst.Machine.BetAmount;
		for (int i = 0; i < payouts.Length; i++)
		{
			payouts[i] = multiplier * PayoutBaseValues[i];
			DisplayText[i].text = CashDisplay.FormatCash(payouts[i]);
			DisplayText[i].color = initialSlotColor;
		}
		// The template is hidden on the first enable so only clones appear.
		if (coinControls == null)
			CoinControlSource.SetActive(false);
		coinControls = Instantiate(CoinControlSource);
		coinControls.transform.SetParent(CoinControlSource.transform.parent, false);
		coinControls.gameObject.SetActive(true);
		disabledButtons = false;
	}
	
	void OnDisable()
	{
		disabledUpdates = false;
		Destroy(coinControls);
	}

	void Update()
	{
		if (disabledUpdates) return;
		
		updateButtons();
		updateTriggers();
	}

	void updateButtons()
	{
		rbTemp.Clear();
		coinControls.GetComponentsInChildren(false, rbTemp);
		if (rbTemp.Count >= 3 && !disabledButtons)
		{
			Debug.Log("DISABLING");
			disabledButtons = true;
			coinControls.GetComponentsInChildren(true, btnTemp);
			for (int i = 0; i < btnTemp.Count; i++)
			{
				btnTemp[i].GetComponent<Collider>().enabled = false;
			}
		}
	}
	
	void updateTriggers()
	{
		int totalTriggerCount = 0;
		for (int i = 0; i < SlotTriggers.Length; i++)
		{
			int slotTriggerCount = SlotTriggers[i].TriggerCount;
			totalTriggerCount += slotTriggerCount;
			if (slotTriggerCount > 0)
			{
				DisplayText[i].color = ActiveSlotColor;
			}
		}

		// Example: payouts 20, 100, 20 with two colliders in slot 0 and one in slot 1 pay 2×20 +
		// 1×100 = 140.
		if (totalTriggerCount >= 3)
		{
			BigInteger totalWon = BigInteger.Zero;
			for (int i = 0; i < SlotTriggers.Length; i++)
			{
				totalWon += payouts[i] * SlotTriggers[i].TriggerCount;
			}
			StartCoroutine(deliverWinRoutine(totalWon));
			// Stops Update so the routine is started once; OnDisable and the routine's end clear
			// it again for the next round.
			disabledUpdates = true;
		}
	}
	
	private IEnumerator deliverWinRoutine(BigInteger totalWon)
	{
		yield return new WaitForSeconds(.8f);
		if (SfxShowWinnings != null)
			SfxShowWinnings.Play();
		if (WinningsDisplay != null)
		{
			WinningsDisplay.DisplayAmount = totalWon;
			WinningsDisplay.Animate();
			yield return null;
			while (WinningsDisplay.IsAnimating) yield return null;
		}
		if (SfxShowWinnings != null)
			SfxShowWinnings.Stop();
		
		if (SaveDataMgr.Inst!=null && SaveDataMgr.Inst.PlayerState!=null)
		{
			// The bonus is credited only after the display finishes animating.
			SaveDataMgr.Inst.PlayerState.AddBonus(totalWon, false);
		}
		gameObject.SetActive(false);
		disabledUpdates = false;
		Destroy(coinControls);
	}
}
