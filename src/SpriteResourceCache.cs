using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads sprites from Resources once and hands out the same sprite afterwards.
/// </summary>
public static class SpriteResourceCache
{
    private static readonly Dictionary<string, Sprite> loaded = new Dictionary<string, Sprite>();

    public static Sprite LoadSprite(string path)
    {
        Sprite sprite;
        if (!loaded.TryGetValue(path, out sprite) || sprite == null)
        {
            loaded[path] = sprite = Resources.Load<Sprite>(path);
        }
        return sprite;
    }
}
