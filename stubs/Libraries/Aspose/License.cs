// Stand-in for Aspose (not served here; a paid licence): the License classes, written from their callers in src/.
// The licence check stays in force: no licence is ever set, and SetLicense answers false without throwing.
namespace Aspose.Pdf
{
    public class License
    {
        public bool SetLicense(string licenseName) => false;
    }
}

namespace Aspose.Cells
{
    public class License
    {
        public bool SetLicense(string licenseName) => false;
    }
}

namespace Aspose.Imaging
{
    public class License
    {
        public bool SetLicense(string licenseName) => false;
    }
}
