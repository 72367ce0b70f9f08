// Stand-in for the maker's CEImport library (not served here): the file-system and Exchange (EWS) connectors, written from their callers in src/.
using CEImport.Settings;

namespace CEImport.BaseConnectors
{
    public class FileSystemConnector
    {
        /// <summary>
        /// Undoes a batch's processing: removes every state folder beside its import folder, so the
        /// import is processed again from the start.
        /// </summary>
        public void RollBackProcess(BaseDocumentProcess docProcess)
        {
            string batchFolder = Path.GetDirectoryName(docProcess.ApiImportFolder);
            foreach (var state in Enum.GetValues<DocProcessStates>().Where(p => p != DocProcessStates.ApiImport))
            {
                string folder = Path.Combine(batchFolder, state.ToId());
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }

    public class EwsConnector
    {
        /// <summary>
        /// Moving a mail back needs an Exchange server, and none is reachable here.
        /// </summary>
        public void MoveMessageManualAction(BaseDocumentProcess docProcess, BaseAccountSettings account, int mailIndex, string uniqueUri, string fromFolder, string toFolder, int processId, bool markUnread, bool throwOnError)
        {
            throw new NotSupportedException("No Exchange (EWS) server is reachable to move the message of process " + processId);
        }
    }
}
