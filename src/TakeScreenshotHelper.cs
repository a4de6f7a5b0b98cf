using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;


/// <summary>
/// Loads stored pictures of past states from disk and renders the current one; one instance per
/// scene, reached through Instance.
/// </summary>
public class TakeScreenshotHelper : MonoBehaviour
{
  public static TakeScreenshotHelper Instance { get; private set; }
  const string ScreenshotDirName = "ss";

  public SlotMach Machine;
  public Camera MainCam;
  public GameObject DisplayRig;
  public RectTransform Menu;
  public GameObject[] DisabledDuringScreenshot;
  public Canvas[] CamSwapCanvases;
  RenderTexture RT;
  /// <summary>
  /// Keyed by state update ticks and shared by all instances; DeleteScreenshot removes an entry.
  /// </summary>
  public static readonly Dictionary<long, Texture2D> CachedScreenshots = new Dictionary<long, Texture2D>();

  public void GetStateSnapshot(SlotPlayerData state, Action<Texture2D> onComplete)
  {
    Texture2D tex;
    if (CachedScreenshots.TryGetValue(state.UpdateTimeTicks, out tex))
    {
      // already cached this texture somewhere
      if (onComplete != null) onComplete(tex);
    }
    else
    {
      string filename = GetFilenameFor(state.UpdateTimeTicks);
      if (File.Exists(filename))
      {
        // some one on disk, never seen before
        try
        {
          // The 1x1 size is temporary; LoadImage resizes the texture to the picture it reads.
          tex = new Texture2D(1, 1);
          if (!tex.LoadImage(File.ReadAllBytes(filename))) throw new UnityException("Couldn't read picture " + filename);
          CachedScreenshots[state.UpdateTimeTicks] = tex;
        }
        catch (Exception e)
        {
          Debug.LogException(e);
          tex = null;
        }
        finally
        {
          // onComplete always runs, with null when the read or decode failed.
          if (onComplete != null) onComplete(tex);
        }
      }
      else
      {
        // if it's not an historic screenshot, it's disabled. we no longer want multiple screenshots to burn in
        Debug.LogWarning("Historic screenshot taking is no longer supported. state.time=" + state.UpdateTimeTicks + ", path=" + filename);
        // Callers get null and show their placeholder.
        if (onComplete != null) onComplete(null);
      }
    }
  }

  internal Texture2D SaveCurrentScreen(long currentStateTimestamp)
  {
    RenderTexture prevRT = MainCam.targetTexture;

    // Sized to the screen at capture time; it is released and destroyed after each capture, so
    // every call makes a new one.
    if (RT == null) RT = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);
    Texture2D tex = new Texture2D(RT.width, RT.height, TextureFormat.ARGB32, false, false);

    // temporarily set various things for rendering the memory screenshot
    bool[] disabled = new bool[DisabledDuringScreenshot.Length];
    // Only objects that were active are recorded, so restoring them never turns on one that was
    // off.
    for (int i = 0; i < disabled.Length; i++) if (disabled[i] = DisabledDuringScreenshot[i].activeSelf) DisabledDuringScreenshot[i].SetActive(false);
    Camera[] cams = new Camera[CamSwapCanvases.Length];
    // The canvases are moved to the main camera so their UI lands in the captured picture.
    for (int i = 0; i < cams.Length; i++) { cams[i] = CamSwapCanvases[i].worldCamera; CamSwapCanvases[i].worldCamera = MainCam; }

    // this temporarily moves the menu off-screen
    Vector2 menuPos = Vector2.zero;
    if (Menu != null)
    {
      menuPos = Menu.anchoredPosition;
      // A large upward offset moves the menu out of view without deactivating it.
      Menu.anchoredPosition = new Vector2(0, 10000);
    }

    // rather than messing with the GuiCam we'll crank up the depth of the main cam
    float prevCamDepth = MainCam.depth;
    MainCam.depth = 100f;

    // here's the render right here. it's so simple...
    MainCam.targetTexture = RT;
    MainCam.Render();
    // ReadPixels reads from the active render texture, so RT must be made active before reading.
    RenderTexture.active = RT;
    tex.ReadPixels(new Rect(0, 0, RT.width, RT.height), 0, 0);
    tex.Apply();
    RenderTexture.active = null;

    // revert graphics settings that we temporarily changed
    MainCam.targetTexture = prevRT;
    RT.Release(); Destroy(RT); RT = null;
    MainCam.depth = prevCamDepth;

    for (int i = 0; i < disabled.Length; i++) DisabledDuringScreenshot[i].SetActive(disabled[i]);
    for (int i = 0; i < cams.Length; i++) CamSwapCanvases[i].worldCamera = cams[i];

    // move the menu back
    if (Menu != null)
    {
      Menu.anchoredPosition = menuPos;
    }

    return tex;
  }

  internal void DeleteScreenshot(long stateTimestamp)
  {
    CachedScreenshots.Remove(stateTimestamp);
    var filename = GetFilenameFor(stateTimestamp);
    if (File.Exists(filename))
    {
      try
      {
        File.Delete(filename);
        Debug.Log("Removed memory screenshot " + filename);
      }
      catch
      {
        Debug.Log("Failed to remove memory screenshot " + filename);
      }
    }
  }
  private void Awake()
  {
    // A second instance would replace the shared Instance, so it fails loudly.
    if (Instance != null && Instance != this) throw new UnityException("Created more than one TakeStateScreenshot?");
    Instance = this;
  }
  /// <summary>
  /// Makes the screenshot folder if needed; the file name comes from the ticks read as UTC, so
  /// equal ticks give the same file.
  /// </summary>
  public static string GetFilenameFor(long stateTimestamp)
  {
    string dir = Path.Combine(Application.persistentDataPath, ScreenshotDirName);
    if (!Directory.Exists(dir))
    {
      Directory.CreateDirectory(dir);
    }
    DateTime dt = new DateTime(stateTimestamp, DateTimeKind.Utc);
    return Path.Combine(dir, Utils.GetDatedFileString(dt, 2) + ".png");
  }
}
