// Stand-in for the maker's CECommon library (not served here): Crypto's OCR result reading as zone selection's
// content search calls it, written from its callers in src/.
using CECommon.Structures;

namespace CECommon
{
    public static partial class Crypto
    {
        /// <summary>
        /// decrypt and processId change nothing: the stand-in's files are plain JSON of one batch.
        /// </summary>
        public static List<OcrResult> DeserializeOcrResults(string path, bool decrypt, int processId)
        {
            return DeserializeOcrResults(path);
        }
    }
}
