using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;


/// <summary>
/// Allows for customizing the slot machine scenes with alternate sprites and fonts.
/// </summary>
public class SlotMachThemeReplacer : MonoBehaviour
{
    /// <summary>
    /// Search roots are walked in array order and the first match wins, so a name repeated under
    /// two roots only ever resolves to the earlier root.
    /// </summary>
    [Tooltip("Checks under each of these in order to try and find the named object to replace. Quits after first found, so make names unique!")]
    public GameObject[] AlternateSearchRoots;

    public CrossfadeManager BgmCrossfadeMgr;


    public Sprite ScatterImageSprite { get; private set; }


    /// <summary>
    /// Captured before the first theme from whatever the crossfade manager is playing, so a "BGM"
    /// entry that fails to load falls back to the track playing then.
    /// </summary>
    private AudioClip defaultBgm;
    /// <summary>
    /// Per Text: its original font size and anchored Y, saved the first time a font is applied so
    /// scale and offset are always measured from the original values and never compound.
    /// </summary>
    private readonly Dictionary<Text, float[]> defaultTextParams = new Dictionary<Text, float[]>();
    private readonly List<GameObject> createdObjects = new List<GameObject>();
    /// <summary>
    /// Maps object name to the first RectTransform found with it; entries are never removed, so a
    /// destroyed object leaves a stale entry behind.
    /// </summary>
    private readonly Dictionary<string, RectTransform> cachedObjs = new Dictionary<string,RectTransform>();
    /// <summary>
    /// Per Image or Text a theme has changed: puts back how it looked before the first theme.
    /// </summary>
    private readonly Dictionary<Object, Action> defaultLooks = new Dictionary<Object, Action>();


    /// <summary>
    /// Reset the theme to default, and apply the passed settings to this scene.
    /// </summary>
    /// <param name="themeData">
    /// Data consists of a <see cref="Dictionary{TKey,TValue}"/> mapping image/text object names to their respective replacement file name.
    /// </param>
    public void SetTheme(Dictionary<string, object> themeData)
    {
        if (this.defaultBgm == null)
            this.defaultBgm = this.BgmCrossfadeMgr.NowPlaying;

        // Reset defaults.
        for (int i = 0; i < createdObjects.Count; ++i)
        {
            // Objects spawned by an earlier "ADD" entry are destroyed before the new theme is
            // applied, so switching themes does not stack them.
            Destroy(createdObjects[i]);
        }
        foreach (Action restoreLook in defaultLooks.Values)
        {
            restoreLook();
        }
        this.BgmCrossfadeMgr.FadeToTrack = this.defaultBgm;
        foreach (GameObject canvas in AlternateSearchRoots)
        {
            Button[] buttons = canvas.GetComponentsInChildren<Button>(true);
            foreach (Button button in buttons)
            {
                // Puts every button back on colour tinting, undoing any sprite-swap state that
                // setButtonAnimation set for an earlier theme.
                button.transition = Selectable.Transition.ColorTint;

                ColorBlock defaultCols = button.colors;
                Color whiteCol = Color.white;
                defaultCols.pressedColor = whiteCol;
                defaultCols.normalColor = whiteCol;
                defaultCols.highlightedColor = new Color(0.84f, 0.84f, 0.84f);
                defaultCols.disabledColor = new Color(0.6f, 0.6f, 0.6f, 0.8f);
                button.colors = defaultCols;
            }
        }
        createdObjects.Clear();
        ScatterImageSprite = null;

        // Set new values.
        foreach (KeyValuePair<string, object> assetKvp in themeData)
        {
            // The reserved keys FONT, ADD, BGM and SCATTER are checked before the general cases,
            // so an object with one of these names can never be themed by name.
            if (assetKvp.Key == "FONT")
            {
                // Each entry has its own try/catch, so one bad entry is logged and skipped and the
                // rest of the theme still applies.
                try
                {
                    SetFont(assetKvp.Value as Dictionary<string, object>);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Couldn't set font=" + assetKvp.Value + ", ex=" + ex);
                }
            }
            else if (assetKvp.Key == "ADD")
            {
                try
                {
                    var replacement = Resources.Load<GameObject>(assetKvp.Value.ToString());
                    this.createdObjects.Add(Object.Instantiate(replacement));
                }
                catch (Exception ex)
                {
                    Debug.LogError("Couldn't instantiate object=" + assetKvp.Value + ", ex=" + ex);
                }
            }
            else if (assetKvp.Key == "BGM")
            {
                try
                {
                    var replacement = Resources.Load<AudioClip>(assetKvp.Value.ToString());
                    // A clip that fails to load comes back null, and then the default track is
                    // chosen instead of fading to silence.
                    this.BgmCrossfadeMgr.FadeToTrack = (replacement == null ? this.defaultBgm : replacement);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Couldn't instantiate object=" + assetKvp.Value + ", ex=" + ex);
                }
            }
            else if (assetKvp.Key == "SCATTER")
            {
                try
                {
                    this.ScatterImageSprite = SpriteResourceCache.LoadSprite(assetKvp.Value.ToString());
                }
                catch (Exception ex)
                {
                    Debug.LogError("Couldn't load scatter image=" + assetKvp.Value + ", ex=" + ex);
                }
            }
            else if (assetKvp.Value is List<object>)
            {
                try
                {
                    SetImageAnimation(assetKvp.Key, assetKvp.Value as List<object>);
                }
                catch (Exception ex)
                {
                    Debug.LogError("Couldn't set imageAnim=" + PrintLists.Print(assetKvp.Value as List<object>) + ", ex=" + ex);
                }
            }
            else
            {
                try
                {
                    SetImage(assetKvp.Key, assetKvp.Value.ToString());
                }
                catch (Exception ex)
                {
                    Debug.LogError("Couldn't set image=" + assetKvp.Value + ", ex=" + ex);
                }
            }
        }
    }


    private void resetColor(Image image)
    {
        image.color = new Color(1, 1, 1, 1);
    }

    /// <summary>
    /// Keeps how the image looks before a theme first changes it; the reset puts it back and stops
    /// a theme's animation on it.
    /// </summary>
    private void saveDefaultLook(Image image)
    {
        if (defaultLooks.ContainsKey(image))
        {
            return;
        }
        Sprite sprite = image.sprite;
        Color color = image.color;
        defaultLooks[image] = () =>
        {
            ImageAnimator anim = image.GetComponent<ImageAnimator>();
            if (anim != null)
            {
                anim.AnimationFrames = null;
            }
            image.overrideSprite = null;
            image.sprite = sprite;
            image.color = color;
        };
    }

    /// <summary>
    /// When root is null, each AlternateSearchRoots entry is searched in order through a recursive
    /// call, and a warning is logged if nothing matches. When root is given, the cache is tried
    /// first.
    /// </summary>
    private RectTransform findObjectWithName(string name, GameObject root = null)
    {
        // First, check the cache. Don't always, because the search roots can
        // change.
        RectTransform trans = null;
        // The cache is only read when a root is given, and a cache hit skips that root's search,
        // so a name cached from one root is returned whatever root is passed.
        if (root != null && !this.cachedObjs.TryGetValue(name, out trans))
        {
            // Do a deep search for the object, and cache it in case we search for it again.
            foreach (RectTransform rt in (root == null ? this.gameObject : root).GetComponentsInChildren<RectTransform>(true))
            {
                // There is no break, so when several objects under the root share the name, the
                // last one in hierarchy order is kept.
                if (rt != null && rt.gameObject.name == name)
                {
                    this.cachedObjs[name] = trans = rt;
                }
            }
        }

        if (trans == null && root == null)
        {
            for (int i = 0; trans == null && i < this.AlternateSearchRoots.Length; ++i)
            {
                trans = findObjectWithName(name, this.AlternateSearchRoots[i]);
            }

            if (trans == null)
            {
                Debug.LogWarning("Didn't find object with name=" + name);
            }
        }

        return trans;
    }

    /// <summary>
    /// Sets a single sprite override for the object with the given name.
    /// </summary>
    /// <param name="objectName">Which object to modify.</param>
    /// <param name="replacementAsset">The name of the sprite to load in Resources.</param>
    public void SetImage(string objectName, string replacementAsset)
    {
        // The sprite is loaded before the target is looked up, so a load that throws leaves the
        // scene unchanged.
        Sprite sprite = SpriteResourceCache.LoadSprite(replacementAsset);

        var rt = findObjectWithName(objectName);
        Image image = null;

        if (rt != null)
        {
            image = rt.GetComponent<Image>();
        }

        if (image == null)
        {
            return;
        }
        saveDefaultLook(image);

        // A leftover ImageAnimator from an earlier animation theme would keep overwriting the
        // sprite with its frames, so it is removed; disabled first, so the frame its OnDisable
        // writes back is cleared below.
        ImageAnimator anim = rt.GetComponent<ImageAnimator>();
        if (anim != null)
        {
            anim.enabled = false;
            GameObject.Destroy(anim);
        }

        // The override is cleared and the colour reset to opaque white so that nothing left from
        // before hides the new sprite.
        image.overrideSprite = null;
        resetColor(image);
        image.sprite = sprite;
    }

    /// <summary>
    /// Sets an animation override for the object with the given name. Overrites previous override.
    /// </summary>
    /// <param name="objectName">Which object to modify.</param>
    /// <param name="replacementAssets">
    /// The names of the sprites to load in Resources.
    /// For buttons, the first spot is the default image, then the highlighted, pressed and disabled images.
    /// </param>
    public void SetImageAnimation(string objectName, List<object> replacementAssets)
    {
        var rt = findObjectWithName(objectName);
        if (rt == null)
        {
            return;
        }
        Image image = rt.GetComponent<Image>();
        Button btn = rt.GetComponent<Button>();

        // A button given at most four names gets sprite states instead of an animation; with five
        // or more names it is animated like a plain Image.
        if (btn != null && replacementAssets.Count <= 4)
        {
            this.setButtonAnimation(btn, replacementAssets);
            return;
        }

        if (image == null)
        {
            Debug.LogWarning("Couldn't add animation to gob with no Image component. gob=" + rt.name);
            return;
        }
        saveDefaultLook(image);

        ImageAnimator anim = rt.GetComponent<ImageAnimator>();
        if (anim == null)
        {
            anim = rt.gameObject.AddComponent<ImageAnimator>();
        }

        var sprites = new List<Sprite>();
        // A frame that fails to load is logged and dropped, so the animation can end up with
        // fewer frames than names, or with none.
        for (int i = 0; i < replacementAssets.Count; ++i)
        {
            try
            {
                Sprite sprite = SpriteResourceCache.LoadSprite(replacementAssets[i].ToString());
                if (sprite != null)
                {
                    sprites.Add(sprite);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Couldn't load frame=" + replacementAssets[i] + ", ex=" + ex);
            }
        }

        anim.AnimationFrames = sprites.ToArray();
    }

    /// <summary>
    /// Indexes 0 to 3 are the normal, highlighted, pressed and disabled sprites. A missing index
    /// leaves that state empty, because a new SpriteState replaces the old one.
    /// </summary>
    private void setButtonAnimation(Button btn, List<object> replacementAssets)
    {
        saveDefaultLook(btn.image);
        btn.image.sprite = SpriteResourceCache.LoadSprite(replacementAssets[0].ToString());
        btn.transition = Selectable.Transition.SpriteSwap;

        SpriteState defaultState = new SpriteState();
        if (replacementAssets.Count > 1)
        {
            defaultState.highlightedSprite = SpriteResourceCache.LoadSprite(replacementAssets[1].ToString());
        }
        if (replacementAssets.Count > 2)
        {
            defaultState.pressedSprite = SpriteResourceCache.LoadSprite(replacementAssets[2].ToString());
        }
        if (replacementAssets.Count > 3)
        {
            defaultState.disabledSprite = SpriteResourceCache.LoadSprite(replacementAssets[3].ToString());
        }
        btn.spriteState = defaultState;
    }

    /// <summary>
    /// Sets the default system font for the given name, and recolors it to the given color.
    /// </summary>
    /// <param name="fontData">Data containing the name, and optionally the color, offset or scale.</param>
    public void SetFont(Dictionary<string, object> fontData)
    {
        // "name" is required and a missing key throws. The colour defaults to white, the Y offset
        // to 0 and the scale to 1.
        var name = fontData["name"].ToString();
        object obj;
        var color = fontData.TryGetValue("color", out obj) ? Utils.HexToColor(obj.ToString()) : Color.white;
        var offsetY = fontData.TryGetValue("offsetY", out obj) ? Convert.ToSingle(obj) : 0;
        var scale = fontData.TryGetValue("scale", out obj) ? Convert.ToSingle(obj) : 1;

        var font = Resources.Load<Font>(name);
        if (font == null)
        {
            Debug.LogWarning("Couldn't load replacement font: " + name);
            return;
        }

        float[] defaultSize;

        foreach (GameObject canvas in AlternateSearchRoots)
        {
            foreach (Text text in canvas.GetComponentsInChildren<Text>(true))
            {
                if (!defaultTextParams.TryGetValue(text, out defaultSize))
                {
                    // Index 0 holds the original font size and index 1 the original anchored Y.
                    defaultSize = new float[] { text.fontSize, text.rectTransform.anchoredPosition.y };
                    defaultTextParams[text] = defaultSize;
                    float[] defaults = defaultSize;
                    Font defaultFont = text.font;
                    Color defaultColor = text.color;
                    defaultLooks[text] = () =>
                    {
                        text.font = defaultFont;
                        // The alpha stays as it is now: displays such as the big win fade their
                        // texts in and out themselves.
                        text.color = new Color(defaultColor.r, defaultColor.g, defaultColor.b, text.color.a);
                        text.fontSize = (int)defaults[0];
                        text.rectTransform.anchoredPosition = new Vector2(text.rectTransform.anchoredPosition.x, defaults[1]);
                    };
                }

                text.font = font;
                text.color = color;
                // The result is truncated: a size 25 at scale 1.1 gives 27.5, which becomes 27.
                text.fontSize = (int)(defaultSize[0] * scale);
                text.rectTransform.anchoredPosition = new Vector2(text.rectTransform.anchoredPosition.x, defaultSize[1] + offsetY);
            }
        }
    }

}
