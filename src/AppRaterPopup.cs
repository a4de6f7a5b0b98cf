using UnityEngine;

/// <summary>
/// Star-rating popup that steers low ratings to feedback and ratings of 4 or more to the store
/// rating button.
/// </summary>
public class AppRaterPopup : MonoBehaviour
{	
	public GameObject[] Stars;
	public UnityEngine.UI.Text TextFeedback;
	public GameObject SendFeedbackButton;
	public GameObject RateAppButton;
	
	private int currentStarRating;
	private string LowStarsMessage = "Looks like we've got some work to do. Care to send us feedback? ";
	private string HighStarsMessage = "Great! Would you mind rating us?";
	
	/////function that changes the stars given the amount pressed
	public void UpdateStars(int index)
	{
		foreach(GameObject star in Stars)
		{
			if(star)
			{
				star.GetComponent<UnityEngine.UI.Image>().color = Color.gray;
			}
		}
		// Index is the number of stars to light, 0 to Stars.Length; a larger value throws.
		for(int i = 0; i < index; i++)
		{
			GameObject star = Stars[i];
			if(star)
			{
				star.GetComponent<UnityEngine.UI.Image>().color = Color.yellow;
			}
		}
		
		//// Only change the buttons and messages if the new value is different, that way we prevent the player to mess with buttons
		if(index != currentStarRating)
		{
			// A changed rating hides both buttons and shows its own; an unchanged one keeps them.
			SendFeedbackButton.SetActive(false);
			RateAppButton.SetActive(false);

			////if below 4 do the following
			if(index < 4)
			{
				TextFeedback.text = LowStarsMessage;
				
				if(SendFeedbackButton)
				{
					SendFeedbackButton.SetActive(true);///activate the send feedback button
				}
			}
			else
			{
				TextFeedback.text = HighStarsMessage;
				
				if(RateAppButton)
				{
					RateAppButton.SetActive(true);///activate the rate the app button
				}
			}
		}	
		
		currentStarRating = index;
	}
}
