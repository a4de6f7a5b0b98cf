/*
 * Runs a memories viewer that pages through saved player states, showing each one's timestamp and
 * stored screenshot. It shares the shown image, or a default message, through SharingHelpers.
 * Paging updates the date at once, then asks TakeScreenshotHelper for the picture and applies it
 * only if the index hasn't moved in the meantime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SlotMachMemories : MonoBehaviour
{
  public RawImage ImageDisplay;
  public Text DateDisplay;
  public string ShareText;
  public string ShareUrl;
  public string DefaultImageShareText;

  Texture2D placeholderTex;
  int ix;

  public void OnNextImage(int moveDirection)
  {
    if (Mems.Count < 1) return;
    // Adding Count keeps the index non-negative: with 3 memories, index 0 and direction -1 give
    // (0-1+3)%3 = 2.
    ix = (ix + moveDirection + Mems.Count) % Mems.Count;

    DateDisplay.text = new DateTime(Mems[ix].UpdateTimeTicks, DateTimeKind.Utc).ToLocalTime().ToString();
    int startIx = ix;

    GameObject sel = EventSystem.current.currentSelectedGameObject;
    TakeScreenshotHelper.Instance.GetStateSnapshot(Mems[ix], t2d =>
    {
      // The callback may run after further paging, so comparing with startIx drops pictures that
      // are no longer current.
      if (ix == startIx)
      {
        ImageDisplay.texture = t2d != null ? t2d : placeholderTex;
      }
      if (sel != null && sel.gameObject.activeInHierarchy)
      {
        EventSystem.current.SetSelectedGameObject(sel);
      }
    });
  }

  public void ShareNoScreenshot()
  {
    SharingHelpers.Share(DefaultImageShareText, ShareUrl);
  }

  public void ShareCurrentImage()
  {
    if (ImageDisplay.texture == placeholderTex)
    {
      SharingHelpers.Share(DefaultImageShareText, ShareUrl, placeholderTex);
    }
    else
    {
      SharingHelpers.Share(ShareText, ShareUrl, (Texture2D)ImageDisplay.texture);
    }
  }

  List<SlotPlayerData> Mems { get { return SaveDataMgr.Inst.Memories; } }

  void Awake()
  {
    // The texture set in the editor serves as the placeholder and tells ShareCurrentImage that no
    // screenshot is shown.
    placeholderTex = ImageDisplay.texture as Texture2D;

    DateTime dt = SaveDataMgr.Inst == null || SaveDataMgr.Inst.PlayerState == null
      ? DateTime.UtcNow
      : new DateTime(SaveDataMgr.Inst.PlayerState.CreationTimeTicks);
    DateDisplay.text = dt.ToLocalTime().ToString();
  }
}
