/*
 * Lets game code share text, a URL and an optional image, or compose an email, by building Android
 * send intents through Unity's Java bridge. Public calls normalize their input and hand it to
 * private wrappers. These route to one lazily created AndroidSharer, which holds the current
 * activity and the Java class handles. An image is encoded to PNG, written under the app data
 * directory, exposed as a content URI through a FileProvider and granted read permission before
 * the intent is shown in a system chooser. Email follows the same path, with an optional
 * attachment path.
 */
using System;
using System.IO;
using UnityEngine;

internal static class SharingHelpers
{
  /// <summary>
  /// Shared empty array that stands for "no image", so later code can test its length instead of
  /// checking for null.
  /// </summary>
  static byte[] ByteArr0 = new byte[0];

  static string cachedDataDirectory = null;
  public static string DataDirectoryRoot {
    get {
      // Resolved once, on first read, through the sharer's JNI lookup of the application's
      // dataDir. Later reads return the cached path, such as dataDir/files.
      if (cachedDataDirectory == null)
      {
        cachedDataDirectory = Path.Combine(getDataDir(), "files");
      }
      return cachedDataDirectory;
    }
  }
  public static string OutgoingShareDirectory
  {
    get
    {
      // Not cached: each read joins the root with "share". Images written by saveDataLocal go into
      // an "images" subfolder of this path.
      return Path.Combine(DataDirectoryRoot, "share");
    }
  }

  public static void Share(string message, string url = null, Texture2D image = null)
  {
    // A null message or url becomes an empty string, and a null image becomes the shared empty
    // array, which shareContent treats as a text-only share. PNG encoding happens here on the
    // calling thread, before any Java call.
    if (message == null) message = string.Empty;
    if (url == null) url = string.Empty;

    byte[] imgData = image == null ? ByteArr0 : image.EncodeToPNG();

    Debug.Log("Share(): " + message + ", " + url + ", imgSize=" + imgData.Length);

    shareContent(message, url, imgData);

    Debug.Log("Share() exit");
  }

  public static void Email(string toAddress, string subject, string body, bool isBodyHtml, string logFile = null)
  {
    // Unlike Share, nothing on this path catches exceptions, so a JNI failure reaches the caller.
    // A non-empty logFile is attached as a content URI.
    sendEmail(toAddress, subject, body, isBodyHtml ? 1 : 0, logFile);
  }


  #region Private

  static AndroidSharer sharer = null;
  /// <summary>
  /// Built on first use. Its field initializers fetch the current activity through JNI, so the
  /// first access must happen on an Android player.
  /// </summary>
  private static AndroidSharer SharerInst
  {
    get
    {
      if (sharer == null)
      {
        sharer = new AndroidSharer();
      }
      return sharer;
    }
  }

  static void shareContent(string message, string url, byte[] pngImageData)
  {
    try {
      message = message + (string.IsNullOrEmpty(message) ? string.Empty : " ") + url;

      // Empty PNG data means Share was given no image.
      if (pngImageData.Length < 1)
      {
        SharerInst.ShareMessage(message);
      }
      else
      {
        SharerInst.ShareImage(message, pngImageData);
      }
    }
    catch (Exception e)
    {
      // Failures are logged and not rethrown, so Share returns normally even when the Java side
      // fails.
      Debug.LogException(e);
    }
  }

  static void sendEmail(string toAddr, string subject, string body, int bodyIsHtml, string attachmentFilepath)
  {
    // Any non-zero flag is treated as HTML.
    SharerInst.SendEmail(toAddr, subject, body, bodyIsHtml != 0, attachmentFilepath);
  }

  static string getDataDir()
  {
    return SharerInst.DataDir;
  }

  static string escapeString(string s)
  {
    return WWW.EscapeURL(s)
               .Replace("+", "%20");
  }
  #endregion


  class AndroidSharer
  {
    #region Const
    const string LORDALIA_FILEPROVIDER = "com.lordalia.slots.fileprovider";

    const int Intent_FLAG_GRANT_READ_URI_PERMISSION = 0x00000001;
    const int PackageManager_MATCH_DEFAULT_ONLY = 0x00010000;

    const string Intent_ACTION_SEND = "android.intent.action.SEND";

    // Constants to set in the new email Intent
    const string Intent_EXTRA_EMAIL = "android.intent.extra.EMAIL";
    const string Intent_EXTRA_STREAM = "android.intent.extra.STREAM";
    const string Intent_EXTRA_TEXT = "android.intent.extra.TEXT";
    const string Intent_EXTRA_SUBJECT = "android.intent.extra.SUBJECT";

    // Types of things we can send
    const string MIME_TEXT = "text/plain";
    const string MIME_IMAGE = "image/*";
    const string MIME_EMAIL = "message/rfc822";
    #endregion

    /// <summary>
    /// Captured once for each sharer. Every intent is started from this activity, and every URI is
    /// resolved and granted against it.
    /// </summary>
    readonly AndroidJavaObject CurAct = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
    readonly AndroidJavaClass IntentClass = new AndroidJavaClass("android.content.Intent");
    readonly AndroidJavaClass FileProviderClass = new AndroidJavaClass("android.support.v4.content.FileProvider");
    readonly AndroidJavaClass HtmlClass = new AndroidJavaClass("android.text.Html");

    public AndroidSharer()
    {
    }

    public void ShareMessage(string message)
    {
      Debug.Log("Android share text=" + message);

      AndroidJavaObject intentObject = buildShareIntent(message, null);

      presentWithChooser(intentObject);
    }

    public void ShareImage(string message, byte[] pngImageData)
    {
      Debug.Log("Android share multimedia msg=" + message + ", imgSize=" + pngImageData.Length);

      // Writes to dataDir/files/share/images, which is the "images" folder under
      // OutgoingShareDirectory.
      string fullPathToFile = saveDataLocal(CurAct, pngImageData);
      AndroidJavaObject uri = getContentUri(CurAct, fullPathToFile);
      // A null URI is only logged and the share still goes ahead. In that case buildShareIntent
      // produces a plain-text intent with no stream.
      if (uri == null)
      {
        Debug.LogWarning("URI was null, image was not saved.");
      }

      AndroidJavaObject intentObject = buildShareIntent(message, uri);
      addPermissions(CurAct, intentObject, uri);

      presentWithChooser(intentObject);
    }

    public void SendEmail(string toAddr, string subject, string body, bool bodyIsHtml, string attachmentFilepath)
    {
      Debug.Log("Android send email to=" + toAddr + ", subject=" + subject + ", body=" + body + ", attachFile=" + attachmentFilepath);

      AndroidJavaObject intentObject = null;
      // If the FileProvider can't convert the path, the result is null and the email is sent
      // without an attachment.
      AndroidJavaObject uri = string.IsNullOrEmpty(attachmentFilepath) ? null : getContentUri(CurAct, attachmentFilepath);

      intentObject = buildEmailIntent(toAddr, subject, body, bodyIsHtml, uri);
      if (uri != null)
      {
        addPermissions(CurAct, intentObject, uri);
      }

      presentWithChooser(intentObject);

    }

    public string DataDir
    {
      get
      {
        return getDataDir(CurAct);
      }
    }

    #region Private methods

    private string getDataDir(AndroidJavaObject context)
    {
      AndroidJavaObject applicationInfo = context.Call<AndroidJavaObject>("getApplicationInfo");
      return applicationInfo.Get<string>("dataDir");
    }

    // Builds a share intent
    // uri can be null for text share intent
    private AndroidJavaObject buildShareIntent(string message, AndroidJavaObject uri)
    {
      AndroidJavaObject newIntent = new AndroidJavaObject("android.content.Intent", Intent_ACTION_SEND);

      newIntent.Call<AndroidJavaObject>("setType", uri == null ? MIME_TEXT : MIME_IMAGE);
      if (uri != null)
      {
        newIntent.Call<AndroidJavaObject>("putExtra", Intent_EXTRA_STREAM, uri);
      }

      if (!string.IsNullOrEmpty(message))
      {
        newIntent.Call<AndroidJavaObject>("putExtra", Intent_EXTRA_TEXT, message);
      }

      return newIntent;
    }

    // Builds an email intent
    // attachmentUri can be null for no attachment
    private AndroidJavaObject buildEmailIntent(string toAddr, string sub, string bod, bool bodIsHtml = false, AndroidJavaObject attachmentUri = null)
    {
      AndroidJavaObject newIntent = new AndroidJavaObject("android.content.Intent", Intent_ACTION_SEND);

      newIntent.Call<AndroidJavaObject>("setType", MIME_EMAIL);
      // EXTRA_EMAIL expects an array of recipient addresses, so the single address is wrapped in
      // one.
      newIntent.Call<AndroidJavaObject>("putExtra", Intent_EXTRA_EMAIL, new string[] { toAddr });
      newIntent.Call<AndroidJavaObject>("putExtra", Intent_EXTRA_SUBJECT, sub);

      if (!bodIsHtml)
      {
        newIntent.Call<AndroidJavaObject>("putExtra", Intent_EXTRA_TEXT, bod);
      }
      else
      {
        // Html.fromHtml returns a styled CharSequence, so mail apps can render the markup instead
        // of showing the raw tags.
        newIntent.Call<AndroidJavaObject>("putExtra", Intent_EXTRA_TEXT, HtmlClass.CallStatic<AndroidJavaObject>("fromHtml", bod));
      }

      if (attachmentUri != null)
      {
        newIntent.Call<AndroidJavaObject>("putExtra", Intent_EXTRA_STREAM, attachmentUri);
      }

      return newIntent;
    }

    // Returns the full path to where the file is saved
    private string saveDataLocal(AndroidJavaObject context, byte[] imageData)
    {
      string filename = "share_" + Utils.GetDatedFileString() + ".png";
      string saveFilename = getDataDir(context);
      saveFilename = Path.Combine(saveFilename, "files");
      saveFilename = Path.Combine(saveFilename, "share");
      saveFilename = Path.Combine(saveFilename, "images");
      try
      {
        Directory.CreateDirectory(saveFilename);
        saveFilename = Path.Combine(saveFilename, filename);
        // If a file with the same name already exists, it is kept as it is and its path is still
        // returned.
        if (!File.Exists(saveFilename))
        {
          File.WriteAllBytes(saveFilename, imageData);
        }
      }
      catch (Exception e)
      {
        Debug.Log("saveDataLocal failed, could not copy image for sharing:");
        Debug.LogException(e);
        // Returns null on any IO failure, so the caller can continue without a saved image.
        return null;
      }
      return saveFilename;
    }

    // Use the FileProvider to get the content uri
    // that we need to create our intent
    private AndroidJavaObject getContentUri(AndroidJavaObject context, string fullPathToFile)
    {
      try
      {
        AndroidJavaObject jFile = new AndroidJavaObject("java.io.File", fullPathToFile);
        Debug.Log("context=" + context + ", file=" + jFile.Call<string>("toString"));

        // getUriForFile throws when the file lies outside the roots configured for this authority.
        // The catch below turns that into a null result.
        return FileProviderClass.CallStatic<AndroidJavaObject>("getUriForFile", context, LORDALIA_FILEPROVIDER, jFile);
      }
      catch (Exception e)
      {
        Debug.Log("getContentUri failed, could not copy image for sharing:");
        Debug.LogException(e);
        return null;
      }
    }

    // Some permissions issues with sharing, this makes it work
    private void addPermissions(AndroidJavaObject context, AndroidJavaObject newIntent, AndroidJavaObject uri)
    {
      if (uri == null) return;

      bool useSimple = true;
      if (useSimple)
      {
        try
        {
          // FLAG_GRANT_READ_URI_PERMISSION lets the app that receives the intent read the content
          // URI, even though the file is in private storage.
          newIntent.Call<AndroidJavaObject>("addFlags", Intent_FLAG_GRANT_READ_URI_PERMISSION);
          return;
        }
        catch { }
      }

      // Fallback: grants read access on the URI to each package that can handle the intent.
      AndroidJavaObject packageManager = context.Call<AndroidJavaObject>("getPackageManager");
      AndroidJavaObject resList = packageManager.Call<AndroidJavaObject>("queryIntentActivities", newIntent, PackageManager_MATCH_DEFAULT_ONLY);
      int resCount = resList.Call<int>("size");
      for (int i = 0; i < resCount; i++)
      {
        string packageName = resList.Call<AndroidJavaObject>("get", i).Get<AndroidJavaObject>("activityInfo").Get<string>("packageName");
        context.Call("grantUriPermission", packageName, uri, Intent_FLAG_GRANT_READ_URI_PERMISSION);
      }
    }

    private void presentWithChooser(AndroidJavaObject intent)
    {
      // Wraps the intent so Android shows an app picker titled "Share..." instead of sending it
      // straight to a default handler.
      AndroidJavaObject headObj = IntentClass.CallStatic<AndroidJavaObject>(
                                    "createChooser",
                                    intent,
                                    "Share...");
      CurAct.Call("startActivity", headObj);
    }

    #endregion
  }



}
