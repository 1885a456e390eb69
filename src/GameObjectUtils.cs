using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Null-safe helpers for GameObjects and components; a missing (null or destroyed) object is
/// skipped. The methods taking a GameObject or Component first can also be called as extensions.
/// </summary>
public static class GameObjectUtils
{
    public static void SetActiveIfExists(this GameObject gameObject, bool active)
    {
        if (gameObject != null)
        {
            gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Sets the active flag of the component's GameObject.
    /// </summary>
    public static void SetActiveIfExists(this Component component, bool active)
    {
        if (component != null)
        {
            component.gameObject.SetActive(active);
        }
    }

    public static void SetAllActive(bool active, params GameObject[] gameObjects)
    {
        if (gameObjects == null)
        {
            return;
        }
        foreach (var gameObject in gameObjects)
        {
            SetActiveIfExists(gameObject, active);
        }
    }

    /// <summary>
    /// The GameObject's component of type T, added first if it has none.
    /// </summary>
    public static T AddMissingComponent<T>(this GameObject gameObject) where T : Component
    {
        T component = gameObject.GetComponent<T>();
        if ((Object)component == null)
        {
            component = gameObject.AddComponent<T>();
        }
        return component;
    }

    /// <summary>
    /// Destroys every child at once (DestroyImmediate), so that references to them read as null
    /// straight away and new children can be added in the same frame.
    /// </summary>
    public static void DestroyChildren(this GameObject gameObject)
    {
        var children = new List<Transform>();
        foreach (Transform child in gameObject.transform)
        {
            children.Add(child);
        }
        foreach (var child in children)
        {
            Object.DestroyImmediate(child.gameObject);
        }
    }
}
