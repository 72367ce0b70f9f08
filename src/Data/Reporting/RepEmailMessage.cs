/*
 * Import record for a received email, adding sender, recipient, subject, parent folder and user
 * name to the shared import fields.
 */
using CECommon;
using CECommon.Structures;

namespace CyteNix.Data.Reporting
{
    public class RepEmailMessage : RepImportObject
    {
        public RepEmailMessage()
            : base()
        {

        }

        public String From { get; set; } = null!;
        public String To { get; set; } = null!;
        public String Subject { get; set; } = null!;
        public String ParentFolder { get; set; } = null!;
        public String UserName { get; set; } = null!;


    }
}
