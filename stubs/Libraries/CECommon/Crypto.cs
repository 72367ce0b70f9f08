// Stand-in for the maker's CECommon library (not served here): Crypto, which stores document processes in files, written from its callers in src/.
// The stand-in format is JSON (Newtonsoft), not the maker's own.
using Newtonsoft.Json;

namespace CECommon
{
    public static partial class Crypto
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static T DeserializeDocProcess<T>(string path)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path), Settings);
        }

        public static void SerializeDocProcess<T>(string path, T docProcess)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(docProcess, Settings));
        }
    }
}
