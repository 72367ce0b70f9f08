// Stand-in for the maker's CECommon library (not served here): the JSON contract resolver of the batch files, written from its callers in src/.
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace CECommon
{
    /// <summary>
    /// Serializes only the properties that can be set back, so computed (read-only) ones stay out of the batch files.
    /// </summary>
    public class WritablePropertiesOnlyResolver : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            return base.CreateProperties(type, memberSerialization).Where(p => p.Writable).ToList();
        }
    }
}
