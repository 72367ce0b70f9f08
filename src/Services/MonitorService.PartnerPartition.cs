/*
 * Fetches a process record count from a monitor endpoint reached through
 * SimpleEndpointHelpers.InterPartition, and builds a list of external process descriptions by
 * joining lifetime process records with their summary statistics by pid. The merge awaits two
 * lookups one after the other with the same filters, limit and claims. It groups the statistics
 * into a dictionary keyed by pid, then copies each lifetime record into an ExternalProcessInfo and
 * attaches its matching statistics.
 */
using CECommon.Structures;
using CEStructures;
using CyteNix.Pages;
using Serilog;
using System.Net.Http.Json;

namespace CyteNix.Services
{
    public partial class MonitorService
    {
        public async Task<int> GetProcessLifetimeRecordCount()
        {
            string destPath = SimpleEndpointHelpers.InterPartition.GetDestinationSysEpPath
                              (p.PartitionId, 
                               SimpleEndpointHelpers.InterPartition.SimpleMonitorPath, 
                               "summary-total");
            Log.Information($"GetProcessLifetimeRecordCount: destPath = {destPath}");

            // The timeout applies to this request only, so the shared client's settings are left untouched.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(s.CEPortalInterPartitionRestServiceTimeout));
            // GetFromJsonAsync throws on a non-success status code, and cancellation of the token
            // surfaces as an exception rather than a default count.
            return await this.httpClient.GetFromJsonAsync<int>(destPath, cts.Token);
        }
        public async Task<List<ExternalProcessInfo>> GetMergedProcessList
                                                     (List<FilterCondition> filterConditions, 
                                                      int resultLimit, 
                                                      ClaimsGroup cg)
        {
            List<ExternalProcessInfo> results = new List<ExternalProcessInfo>();

            // Both sets are queried independently, so statistics whose pid has no lifetime record
            // are grouped but never attached to any result.
            List<Process> mainPrcResults = await GetProcessLifetimeSet(filterConditions, resultLimit, cg);
            List<StatsProcess> statsPrcResults = await GetProcessSummaryStatisticsSet
                                                       (filterConditions, resultLimit, cg);
            
            Dictionary<int, List<StatsProcess>> statsDict = 
                new Dictionary<int, List<StatsProcess>>();

            // First pass creates one empty list per distinct pid and skips null entries, so the
            // indexer in the second pass cannot miss a key.
            foreach (StatsProcess? statsPrc in statsPrcResults)
            {
                if((null != statsPrc) && (!statsDict.ContainsKey(statsPrc.pid)))
                    statsDict.Add(statsPrc.pid, new List<StatsProcess>());
            }

            // Second pass appends in source order, so three statistics rows for pid 7 become a
            // three-item list under key 7.
            foreach (StatsProcess? statsPrc in statsPrcResults)
            {
                if (null != statsPrc)
                    statsDict[statsPrc.pid].Add(statsPrc);
            }

            // Result order and count follow the lifetime records exactly, one output per record,
            // including duplicate pids.
            foreach (Process prc in mainPrcResults)
            {
                ExternalProcessInfo extPrc = new ExternalProcessInfo();
                extPrc.pid = prc.Pid;
                extPrc.cuid = prc.Cuid;
                extPrc.processName = prc.ProcessName;
                extPrc.description = prc.ProcessDescription;
                extPrc.opsCuid = prc.OpsCuid;
                extPrc.actId = prc.ActId;
                extPrc.machineId = prc.MachineId;
                extPrc.partition = prc.Partition;
                extPrc.startedAt = prc.StartedAt;
                extPrc.changedUtc = prc.ChangedUtc;
                extPrc.completedAt = prc.CompletedAt;
                extPrc.timeoutAt = prc.TimeoutAt;
                extPrc.concluded = prc.Concluded;
                extPrc.notes = prc.Notes;
                // A process with no statistics gets an empty list rather than null.
                extPrc.stats = (statsDict.ContainsKey(prc.Pid) ? 
                                           statsDict[prc.Pid] : 
                                           new List<StatsProcess>());

                results.Add(extPrc);
            }

            return results;
        }

    }
}
