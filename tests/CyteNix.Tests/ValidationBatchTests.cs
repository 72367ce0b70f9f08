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
    /// Runs apart from the other classes: loading projects fills process-wide collections that a parallel load
    /// empties.
    /// </summary>
    [CollectionDefinition(nameof(ValidationBatchTests), DisableParallelization = true)]
    public class ValidationBatchCollection
    {
    }

    /// <summary>
    /// A project file with a validation profile (Number; Currency required, checked by a list rule), and a Ready
    /// batch of two documents with a page image and OCR words ("EUR"), made per test in a temp folder.
    /// </summary>
    [Collection(nameof(ValidationBatchTests))]
    public class ValidationBatchTests : BatchPageTests
    {
        public ValidationBatchTests(DatabaseFixture db)
            : base(db)
        {
        }

        private async Task<IRenderedComponent<ValidationBatch>> OpenBatch(PageTestContext ctx)
        {
            Guid profileId = Guid.NewGuid(), ruleId = Guid.NewGuid();
            var projectGuid = await CreateBatch("Invoices", $@"<Configuration Version=""1.0.0.0"">
  <ValidationRules><ValidationRule Id=""{ruleId}"" Name=""Currencies"" Type=""List"" Values=""EUR;USD"" Message=""Unknown currency"" /></ValidationRules>
  <Profiles><Validation Id=""{profileId}"" Name=""InvoiceCheck""><Field Name=""Number"" /><Field Name=""Currency"" Required=""true"" Rule=""{ruleId}"" /></Validation></Profiles>
</Configuration>", ActivityTypes.Validation);
            string page = PageImage("p1"), ocr = Path.Combine(root, "pages", "p1.json");
            var words = new OcrPage { Words = { new OcrWord { Text = "EUR", Left = 0.1, Top = 0.1, Width = 0.2, Height = 0.1 } } };
            Crypto.SerializeOcrResults(ocr, new List<OcrResult> { new OcrResult { ResultType = RecogResultTypes.WordTotals, Pages = { words } } }, 0);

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
            await WriteBatch(ctx, projectGuid, profileId, new BaseDocumentProcess
            {
                ValidationWorkingFolder = Directory.CreateDirectory(Path.Combine(root, "work")).FullName,
                Attachments = { Document("A-1", "EUR"), Document("A-2", "") }
            });
            var cut = ctx.Render<ValidationBatch>(p => p.Add(x => x.ProcessId, processId.ToString()));
            cut.WaitForAssertion(() => Assert.Equal("", cut.Find("#Currency").GetAttribute("value")), TimeSpan.FromSeconds(30));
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
            cut.Find("button.btnprimary[title='Close batch']").Click();
            cut.Find("#" + option).Change(new ChangeEventArgs { Value = cut.Find("#" + option).GetAttribute("value") });
            cut.FindAll("button").Single(p => p.TextContent == "Execute").Click();
        }

        [Fact]
        public async Task OpeningShowsTheFirstInvalidDocumentWhoseRequiredFieldIsCheckedByItsRule()
        {
            using var ctx = new PageTestContext(db);
            ctx.SignIn("vera", AllRights);
            var cut = await OpenBatch(ctx);
            Assert.Equal("A-2", cut.Find("#Number").GetAttribute("value"));
            Assert.DoesNotContain("Button_", cut.Find(".batchheader").InnerHtml);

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

            var canvas = (DotNetObjectReference<JsInteropHelper>)ctx.JSInterop.Invocations["LoadEvents"].Single().Arguments[1];
            await cut.InvokeAsync(() => canvas.Value.HandleZoneSelection(10, 5, 60, 20, MouseHandlingMode.TextSelection));
            cut.WaitForAssertion(() => Assert.Equal("EUR", cut.Find("#Currency").GetAttribute("value")));
            cut.Find("#Currency").KeyUp(new KeyboardEventArgs { Key = "Enter" });

            CloseWith(cut, "close");
            cut.WaitForAssertion(() => Assert.Equal(ActivityStates.Completed, StoredProcess().ActivityState), TimeSpan.FromSeconds(10));
            Assert.Null(cut.Instance.ViewModel?.DocProcess);
            var saved = Crypto.DeserializeDocProcess<BaseDocumentProcess>(objectPath);
            Assert.Equal("EUR", saved.Attachments[1].ExtractionResults.Results[1].Value);
            Assert.True(File.Exists(objectPath + ".bck"));
            var step = StoredProcess().ProcessSteps.OrderBy(p => p.Id).Last();
            Assert.Equal((ActivityStates.Completed, 2, 0), (step.State, step.DocCountEnd, step.DocCountErrEnd));
        }

        [Fact]
        public async Task SuspendKeepsTheBatchOpenForTheNextUser()
        {
            using var ctx = new PageTestContext(db);
            ctx.SignIn("xena", AllRights);
            var cut = await OpenBatch(ctx);

            CloseWith(cut, "suspendSave");
            cut.WaitForAssertion(() => Assert.Equal(ActivityStates.Suspended, StoredProcess().ActivityState), TimeSpan.FromSeconds(10));
            var next = new ClaimsGroup { AllowedProjects = { -1 }, AllowedAccounts = { -1 }, AllowedWorkflows = { -1 }, AllowedProfiles = { -1 }, AllowedGeneral = { -1 }, User = new SecurityUser { UserName = "yves" } };
            var reopened = await ctx.Services.GetRequiredService<MonitorService>().LoadBatchExternal(next, processId, DateTime.Now, ActivityTypes.Validation);
            Assert.Equal("yves", reopened.LastActiveUser);
        }
    }
}
