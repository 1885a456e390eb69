using System;

/// <summary>
/// Lookups on arrays that may be null; a null array acts as an empty one.
/// </summary>
public static class ArrayUtils
{
    /// <summary>
    /// The first element that matches, or default (null) when none does.
    /// </summary>
    public static T Find<T>(T[] array, Predicate<T> match)
    {
        return array == null ? default(T) : Array.Find(array, match);
    }

    public static bool Exists<T>(T[] array, Predicate<T> match)
    {
        return array != null && Array.Exists(array, match);
    }

    /// <summary>
    /// The index of the first element equal to value, or -1.
    /// </summary>
    public static int IndexOf<T>(T[] array, T value)
    {
        return array == null ? -1 : Array.IndexOf(array, value);
    }

    public static bool Contains<T>(T[] array, T value)
    {
        return IndexOf(array, value) >= 0;
    }

    /// <summary>
    /// Replaces the array with a copy one longer that ends with the item; a null array becomes
    /// an array of the item alone.
    /// </summary>
    public static void AddToArray<T>(ref T[] array, T item)
    {
        int length = array == null ? 0 : array.Length;
        var grown = new T[length + 1];
        if (length > 0)
        {
            Array.Copy(array, grown, length);
        }
        grown[length] = item;
        array = grown;
    }
}
