using System.Drawing;
using System.Drawing.Imaging;
using Bunit;
using CECommon;
using CECommon.Enums;
using CECommon.Structures;
using CEActExtraction.Settings;
using CEImport;
using CyteNix.Data.Validation;
using CyteNix.Data.Validation.ImageViewerViewModels;
using CyteNix.Pages;
using CyteNix.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Xunit;

namespace CyteNix.Tests
{
    /// <summary>
    /// A project file with a validation profile (Number; Currency required, checked by a list rule), and a Ready
    /// batch of two documents with a page image and OCR words ("EUR"), made per test in a temp folder.
    /// </summary>
    public class ValidationBatchTests : IClassFixture<DatabaseFixture>, IDisposable
    {
        private static readonly (ClaimGroups, string)[] AllRights = Enum.GetValues<ClaimGroups>().Distinct().Select(p => (p, "-1")).ToArray();
        private readonly DatabaseFixture db;
        private readonly string root = Path.Combine(Path.GetTempPath(), "cytenixval" + Guid.NewGuid().ToString("N"));
        private string objectPath;
        private int processId;

        public ValidationBatchTests(DatabaseFixture db)
        {
            this.db = db;
        }

        public void Dispose()
        {
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
        }

        private async Task<IRenderedComponent<ValidationBatch>> OpenBatch(PageTestContext ctx)
        {
            Guid projectGuid = Guid.NewGuid(), profileId = Guid.NewGuid(), ruleId = Guid.NewGuid();
            string projectDir = Directory.CreateDirectory(Path.Combine(root, "project", "Assemblies")).Parent.FullName;
            File.Copy(typeof(CEScriptObjects.ScriptBase).Assembly.Location, Path.Combine(projectDir, "Assemblies", projectGuid + ".dll"));
            File.WriteAllText(Path.Combine(projectDir, "Invoices.ocf_active"), $@"<Configuration Version=""1.0.0.0"">
  <ValidationRules><ValidationRule Id=""{ruleId}"" Name=""Currencies"" Type=""List"" Values=""EUR;USD"" Message=""Unknown currency"" /></ValidationRules>
  <Profiles><Validation Id=""{profileId}"" Name=""InvoiceCheck""><Field Name=""Number"" /><Field Name=""Currency"" Required=""true"" Rule=""{ruleId}"" /></Validation></Profiles>
</Configuration>");
            Directory.CreateDirectory(Path.Combine(root, "pages"));
            string page = Path.Combine(root, "pages", "p1.png"), ocr = Path.Combine(root, "pages", "p1.json");
            using (var bitmap = new Bitmap(200, 100))
            {
                bitmap.Save(page, ImageFormat.Png);
            }
            var words = new OcrPage { Words = { new OcrWord { Text = "EUR", Left = 0.1, Top = 0.1, Width = 0.2, Height = 0.1 } } };
            Crypto.SerializeOcrResults(ocr, new List<OcrResult> { new OcrResult { ResultType = RecogResultTypes.WordTotals, Pages = { words } } }, 0);

            var project = new Projects { Name = "Invoices", Path = projectDir, ProjectGuid = projectGuid, IsActive = true };
            objectPath = Path.Combine(Directory.CreateDirectory(Path.Combine(root, "batches", "b1")).FullName, "batch.json");
            var process = new Process
            {
                Project = project,
                Account = new Accounts { Name = "A", Project = project },
                ProcessState = ProcessStates.Ready,
                ActivityState = ActivityStates.Editable,
                ActivityType = ActivityTypes.Validation,
                ExternalProcessObjectPath = objectPath,
                ProcessSteps = { new ProcessStep { ActivityName = "Import", ActivityType = ActivityTypes.Import, User = "Service_1", Note = "imported", ObjectPath = objectPath, StartProcessTime = DateTime.Now, EndProcessTime = DateTime.Now } }
            };
            using (var context = db.Factory.CreateDbContext())
            {
                context.Add(process);
                await context.SaveChangesAsync();
            }
            processId = process.Id;
            WorkflowDocument Document(string number, string currency)
            {
                var medium = new Medium(page) { PageCount = 1, ValidationPages = { new ValidationPage { FileName = page } }, OcrResultsExportFile = ocr };
                var doc = new WorkflowDocument("invoice.png", medium);
                foreach (var (name, value) in new[] { ("Number", number), ("Currency", currency) })
                {
                    var result = new ExtractionResult { ExtractionField = { Name = name }, IsValidationFieldRequired = name == "Currency" };
                    result.Value = value;
                    doc.ExtractionResults.Results.Add(result);
                }
                return doc;
            }
            Crypto.SerializeDocProcess(objectPath, new BaseDocumentProcess
            {
                EntityProcess = new Process { Id = processId },
                ConfigId = projectGuid,
                ExternalActivitySettingsId = profileId,
                SessionWorkingFolder = root,
                ValidationWorkingFolder = Directory.CreateDirectory(Path.Combine(root, "work")).FullName,
                Attachments = { Document("A-1", "EUR"), Document("A-2", "") }
            });

            await ctx.Services.GetRequiredService<ProjectManager>().LoadProjectCollections();
            var cut = ctx.Render<ValidationBatch>(p => p.Add(x => x.ProcessId, processId.ToString()));
            cut.WaitForAssertion(() => Assert.Equal("", cut.Find("#Currency").GetAttribute("value")), TimeSpan.FromSeconds(10));
            cut.WaitForAssertion(() => Assert.NotEmpty(ctx.JSInterop.Invocations["initializeCanvas"]));
            return cut;
        }

        private static void Enter(IRenderedComponent<ValidationBatch> cut, string currency)
        {
            cut.Find("#Currency").Change(currency);
            cut.Find("#Currency").KeyUp(new KeyboardEventArgs { Key = "Enter" });
        }

        private static void CloseWith(IRenderedComponent<ValidationBatch> cut, string option)
        {
            cut.Find("button.btnprimary[title='Button_Batch_Close_ToolTip']").Click();
            cut.Find("#" + option).Change(new ChangeEventArgs { Value = cut.Find("#" + option).GetAttribute("value") });
            cut.FindAll("button").Single(p => p.TextContent == "Execute").Click();
        }

        private async Task<Process> StoredProcess()
        {
            using var context = db.Factory.CreateDbContext();
            return await context.Processes.Include(p => p.ProcessSteps).SingleAsync(p => p.Id == processId);
        }

        [Fact]
        public async Task OpeningShowsTheFirstInvalidDocumentWhoseRequiredFieldIsCheckedByItsRule()
        {
            using var ctx = new PageTestContext(db);
            ctx.SignIn("vera", AllRights);
            var cut = await OpenBatch(ctx);
            Assert.Contains("2 / 2", cut.Markup);

            Enter(cut, "GBP");
            cut.WaitForAssertion(() => Assert.Contains("Unknown currency", cut.Find("#Currency").ParentElement.ParentElement.TextContent));

            Enter(cut, "USD");
            cut.WaitForAssertion(() => Assert.DoesNotContain("Unknown currency", cut.Markup));
            Assert.True(cut.Instance.ViewModel.Documents[1].Document.IsExternalProcessValid);
        }

        [Fact]
        public async Task ABoxDrawnOverOcrWordsFillsTheFieldAndClosingWritesTheBatchAndEndsTheStep()
        {
            using var ctx = new PageTestContext(db);
            ctx.SignIn("walt", AllRights);
            var cut = await OpenBatch(ctx);

            Assert.Equal(200, cut.Instance.ImgVm.ImageWidth);
            Assert.NotNull(cut.Instance.ImgVm.CurrentMedium.OcrResults);
            Assert.Equal("Currency", cut.Instance.ImgVm.Field?.Name);
            var canvas = (DotNetObjectReference<JsInteropHelper>)ctx.JSInterop.Invocations["LoadEvents"].Single().Arguments[1];
            await cut.InvokeAsync(() => canvas.Value.HandleZoneSelection(10, 5, 60, 20, MouseHandlingMode.TextSelection));
            cut.WaitForAssertion(() => Assert.Equal("EUR", cut.Find("#Currency").GetAttribute("value")));
            cut.Find("#Currency").KeyUp(new KeyboardEventArgs { Key = "Enter" });

            CloseWith(cut, "close");
            cut.WaitForAssertion(() => Assert.Equal(ActivityStates.Completed, StoredProcess().Result.ActivityState), TimeSpan.FromSeconds(10));
            Assert.Null(cut.Instance.ViewModel?.DocProcess);
            var saved = Crypto.DeserializeDocProcess<BaseDocumentProcess>(objectPath);
            Assert.Equal("EUR", saved.Attachments[1].ExtractionResults.Results[1].Value);
            Assert.True(File.Exists(objectPath + ".bck"));
            Assert.Equal(ActivityStates.Completed, (await StoredProcess()).ProcessSteps.OrderBy(p => p.Id).Last().State);
        }

        [Fact]
        public async Task SuspendKeepsTheBatchOpenForTheNextUser()
        {
            using var ctx = new PageTestContext(db);
            ctx.SignIn("xena", AllRights);
            var cut = await OpenBatch(ctx);

            CloseWith(cut, "suspendSave");
            cut.WaitForAssertion(() => Assert.Equal(ActivityStates.Suspended, StoredProcess().Result.ActivityState), TimeSpan.FromSeconds(10));
            var next = new ClaimsGroup { AllowedProjects = { -1 }, AllowedAccounts = { -1 }, AllowedWorkflows = { -1 }, AllowedProfiles = { -1 }, AllowedGeneral = { -1 }, User = new SecurityUser { UserName = "yves" } };
            var reopened = await ctx.Services.GetRequiredService<MonitorService>().LoadBatchExternal(next, processId, DateTime.Now, ActivityTypes.Validation);
            Assert.Equal("yves", reopened.LastActiveUser);
        }
    }
}
