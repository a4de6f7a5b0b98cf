/*
 * Loads textures by Resources path and caches them by name, and keeps one instance reachable
 * through Inst.
 */
using System.Collections.Generic;
using UnityEngine;

public class TextureLoadHelper : MonoBehaviour
{
    private readonly Dictionary<string, Texture> loaded = new Dictionary<string, Texture>();

    public static TextureLoadHelper Inst { get; private set; }

    public Texture Get(string textureName)
    {
        Texture t;
        if (!loaded.TryGetValue(textureName, out t))
        {
            // A failed Resources.Load stores null under that name. Later calls find the key and
            // return null without trying again.
            return loaded[textureName] = Resources.Load<Texture>(textureName);
        }
        return t;
    }

    #region MonoBehaviour Methods

    private void Awake()
    {
        if (Inst != null)
        {
            // A newer instance replaces the old one by destroying the old one's whole GameObject.
            Destroy(Inst.gameObject);
        }
        Inst = this;
    }

    #endregion
}
