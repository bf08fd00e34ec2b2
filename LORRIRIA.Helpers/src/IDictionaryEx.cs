/*
 * Extension that moves a dictionary value from one key to another, returning false when the old
 * key is absent or cannot be removed.
 */
using System.Collections.Generic;

namespace LORRIRIA.Helpers
{
    public static class IDictionaryEx
    {
        public static bool ReplaceKey<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey oldKey, TKey newKey)
        {
            TValue value;
            if (!dictionary.TryGetValue(oldKey, out value) || !dictionary.Remove(oldKey))
                return false;
            // By this point oldKey is already gone, and Add throws if newKey is present, so newKey
            // must not be in use unless it equals oldKey.
            dictionary.Add(newKey, value);
            return true;
        }
    }
}
