using System.Collections.Generic;

public static class DictionaryExtensions
{
    /// <summary>
    /// The value stored under the key, or a new one that is stored there first.
    /// </summary>
    public static TValue Ensure<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key) where TValue : new()
    {
        TValue value;
        if (!dictionary.TryGetValue(key, out value))
        {
            value = new TValue();
            dictionary[key] = value;
        }
        return value;
    }
}
