/*
 * Import record for a file, adding only its name to the shared fields.
 */
using CECommon;
using CECommon.Structures;

namespace CyteNix.Data.Reporting
{
    public class RepFileObject : RepImportObject
    {
        public RepFileObject()
            : base()
        {
        }

        public String Name { get; set; } = null!;
    }
}
