// Stand-in for the maker's CECommon library (not served here): ObjectCopier, written from its callers in src/.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CECommon
{
    /// <summary>
    /// Deep copies through a JSON round trip of the public read/write properties; shared and looped references are kept.
    /// </summary>
    public static class ObjectCopier
    {
        private static readonly JsonSerializerOptions Options = new() { ReferenceHandler = ReferenceHandler.Preserve };

        public static T Clone<T>(T source)
        {
            if (source == null)
            {
                return default;
            }
            Type type = source.GetType();
            return (T)JsonSerializer.Deserialize(JsonSerializer.Serialize(source, type, Options), type, Options);
        }
    }
}
