/*
 * Forwards the share action to the memories handler's share-without-screenshot call.
 */
using UnityEngine;

public class ShareAppButton : MonoBehaviour {
	public SlotMachMemories MemoriesShareHandler;
	public FacebookHelper FacebookShareHandler;

	public void DoShare() {
		MemoriesShareHandler.ShareNoScreenshot();
	}
}
