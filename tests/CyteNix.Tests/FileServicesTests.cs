/*
 * Covers three helpers that need no database: splitting a file into numbered parts, following a
 * service log file as it grows, and picking a return URL by the configured allowed hosts. Each
 * test builds its own temporary files or in-memory configuration.
 */
using CECommon.Structures;
using CyteNix.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CyteNix.Tests
{
    public class FileServicesTests
    {
        [Fact]
        public async Task FileLargerThanThePartSizeIsSplitIntoParts()
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "a.zip");
            var data = Enumerable.Range(0, 2500).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(file, data);

            // A 2500-byte file with a part size of 1000 gives parts of 1000, 1000 and 500 bytes
            // with suffixes .001 to .003. Joining the parts in order gives back the original
            // bytes.
            var parts = await ZipHandlingService.SplitZipFile(file, 1000);

            Assert.Equal([file + ".001", file + ".002", file + ".003"], parts);
            Assert.Equal([1000L, 1000L, 500L], parts.Select(p => new FileInfo(p).Length));
            Assert.Equal(data, parts.SelectMany(File.ReadAllBytes));
        }

        [Fact]
        public async Task LogWorkerPicksUpLinesAppendedToAServiceLog()
        {
            var service = new CECommon.Structures.Services { HostName = "srv1", ServiceIndex = 2, ActivatedProject = new Projects { LogFolder = Directory.CreateTempSubdirectory().FullName } };
            var day = new DateTime(2025, 3, 4);
            // The path is LogFolder/host/yyyyMM/svc_<index>_<host>_<yyyyMMdd>.txt. A service
            // without an activated project resolves to an empty string.
            var path = ServiceLogFileResolver.Resolve(service, day);
            Assert.Equal(Path.Combine(service.ActivatedProject.LogFolder, "srv1", "202503", "svc_2_srv1_20250304.txt"), path);
            Assert.Equal("", ServiceLogFileResolver.Resolve(new CECommon.Structures.Services { HostName = "srv1" }, day));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "first\n");
            var worker = new MonitorLogWorker(NullLogger<MonitorLogWorker>.Instance);
            var updated = new SemaphoreSlim(0);
            // Each update releases the semaphore, so the test awaits reads instead of sleeping.
            worker.OnLogUpdated = () => updated.Release();
            // The entry's value starts empty, and the worker fills it with the file's content.
            worker.Logs.Add(new KeyValuePair<string, string>(path, ""));
            using var cts = new CancellationTokenSource();
            var work = worker.DoWork(cts.Token);

            Assert.True(await updated.WaitAsync(TimeSpan.FromSeconds(10)));
            File.AppendAllText(path, "second\n");
            // An update can arrive before the appended line is read, so the loop keeps waiting for
            // further updates until "second" shows, and fails if none comes within 10 seconds.
            while (!worker.Logs.Single().Value.Contains("second"))
            {
                Assert.True(await updated.WaitAsync(TimeSpan.FromSeconds(10)));
            }

            Assert.Equal("first\nsecond\n", worker.Logs.Single().Value);
            // Cancelling the token ends DoWork; awaiting the task surfaces any exception the
            // worker threw.
            cts.Cancel();
            await work;
        }

        [Fact]
        public void ReturnUrlToAHostNotAllowedFallsBackToThePortal()
        {
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["DossierManager:PortalUrl"] = "https://portal.example.org/start",
                ["DossierManager:AllowedReturnUrlHosts:0"] = " dm.example.org ",
            }).Build();

            // The allowed host is configured with surrounding spaces and still matches. A host not
            // in the list, and a protocol-relative URL, both fall back to the portal URL.
            Assert.Equal("https://dm.example.org/case/1", SafeRedirect.ResolveDossierManagerReturnUrl("https://dm.example.org/case/1", configuration));
            Assert.Equal("https://portal.example.org/start", SafeRedirect.ResolveDossierManagerReturnUrl("https://evil.example.com/case/1", configuration));
            Assert.Equal("https://portal.example.org/start", SafeRedirect.ResolveDossierManagerReturnUrl("//evil.example.com", configuration));
        }
    }
}
