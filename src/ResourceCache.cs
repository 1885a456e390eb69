using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Resources.Load with a cache by path and type, so an asset is read once and then shared. A path
/// with nothing there gives null (and is not cached, so it is looked up again next time).
/// </summary>
public static class ResourceCache
{
    private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

    public static T Load<T>(string path) where T : Object
    {
        if (string.IsNullOrEmpty(path))
        {
            return null;
        }
        string key = typeof(T).FullName + ":" + path;
        Object asset;
        if (cache.TryGetValue(key, out asset) && asset != null)
        {
            return (T)asset;
        }
        T loaded = Resources.Load<T>(path);
        if (loaded != null)
        {
            cache[key] = loaded;
        }
        return loaded;
    }

    /// <summary>Sets the image's sprite to the sprite at path; a null image is left alone.</summary>
    public static void LoadSpriteIntoImage(string path, Image image)
    {
        if (image == null)
        {
            return;
        }
        image.sprite = Load<Sprite>(path);
    }
}
