/*
 * Adds GetOrCreate to dictionaries, which returns the stored value for a key. When the key is
 * missing, it adds a new default-constructed value and returns that.
 */
using System.Collections.Generic;
public static class DictionaryGetOrCreateExtension
{
    public static TValue GetOrCreate<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key) where TValue : new()
    {
        TValue value;
        if (!dictionary.TryGetValue(key, out value))
        {
            value = new TValue();
            dictionary.Add(key, value);
        }
        return value;
    }
}
