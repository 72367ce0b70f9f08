// Stand-in for the maker's CECommon library (not served here): Crypto's OCR result files, and the concrete types
// read for the interfaces a document process holds, written from their callers in src/. The format is JSON.
using CECommon.Interfaces;
using CECommon.Structures;
using Newtonsoft.Json;

namespace CECommon
{
    public static partial class Crypto
    {
        static Crypto()
        {
            Settings.Converters.Add(new ConcreteConverter<IAlternative, Alternative>());
            Settings.Converters.Add(new ConcreteConverter<IExtractionResult, CEActExtraction.Settings.ExtractionResult>());
        }

        /// <summary>
        /// processId is not stored: the file belongs to the batch that names it.
        /// </summary>
        public static void SerializeOcrResults(string path, List<OcrResult> ocrResults, int processId)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(ocrResults, Settings));
        }

        public static List<OcrResult> DeserializeOcrResults(string path)
        {
            return JsonConvert.DeserializeObject<List<OcrResult>>(File.ReadAllText(path), Settings);
        }

        /// <summary>
        /// Reads a value declared as TInterface as a TConcrete; writing is left to the serializer.
        /// </summary>
        private class ConcreteConverter<TInterface, TConcrete> : JsonConverter where TConcrete : TInterface
        {
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType) => objectType == typeof(TInterface);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return serializer.Deserialize<TConcrete>(reader);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
