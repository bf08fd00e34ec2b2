namespace LORRIRIA.Helper
{
    /// <summary>
    /// A key and its value that the XML serializer can write, unlike KeyValuePair.
    /// </summary>
    public class ValuesPairItem<TKey, TValue>
    {
        public TKey Key { get; set; }

        public TValue Value { get; set; }
    }
}
