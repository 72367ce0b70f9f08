// Stand-in for the maker's CECommon library (not served here): ObjectCopier, written from its callers in src/.
using Newtonsoft.Json;

namespace CECommon
{
    /// <summary>
    /// Deep copies through a JSON round trip (Newtonsoft) of the public read/write properties; shared and looped
    /// references are kept, and members declared as a base type or interface keep their runtime type.
    /// </summary>
    public static class ObjectCopier
    {
        private static readonly JsonSerializerSettings Settings = new()
        {
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static T Clone<T>(T source)
        {
            if (source == null)
            {
                return default;
            }
            Type type = source.GetType();
            return (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(source, type, Settings), type, Settings);
        }
    }
}
