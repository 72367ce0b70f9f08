/*
 * Renders the ValidationBatch page with bunit over a batch that the BatchPageTests helpers write
 * per test. The page is then driven through input events and through the objects it hands to
 * JavaScript. Each page test signs in a user with all rights and opens the batch through
 * OpenBatch. It checks the outcome in the rendered markup, the process state stored in the
 * database (StoredProcess) or the batch file at objectPath. The last test needs no page and works
 * on a table view model alone.
 */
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

        /// <summary>
        /// Opens the batch; the profile may get extra attributes and items, the project extra entries, and the first
        /// document (A-1) may come without its medium.
        /// </summary>
        private async Task<IRenderedComponent<ValidationBatch>> OpenBatch(PageTestContext ctx, string attributes = "", string items = "", string entries = "", bool firstWithoutMedium = false)
        {
            // New ids per test; the Currency field's Rule attribute points to the rule's id.
            Guid profileId = Guid.NewGuid(), ruleId = Guid.NewGuid();
            // entries goes right after the root element's opening tag, attributes into the
            // Validation element, and items after its two fields.
            var projectGuid = await CreateBatch("Invoices", $@"<Configuration Version=""1.0.0.0"">{entries}
  <ValidationRules><ValidationRule Id=""{ruleId}"" Name=""Currencies"" Type=""List"" Values=""EUR;USD"" Message=""Unknown currency"" /></ValidationRules>
  <Profiles><Validation Id=""{profileId}"" Name=""InvoiceCheck"" {attributes}><Field Name=""Number"" /><Field Name=""Currency"" Required=""true"" Rule=""{ruleId}"" />{items}</Validation></Profiles>
</Configuration>", ActivityTypes.Validation);
            string page = PageImage("p1"), ocr = Path.Combine(root, "pages", "p1.json");
            // One OCR word "EUR" whose box spans 0.1 to 0.3 across and 0.1 to 0.2 down; the box
            // drawn in the OCR test selects it and fills Currency.
            var words = new OcrPage { Words = { new OcrWord { Text = "EUR", Left = 0.1, Top = 0.1, Width = 0.2, Height = 0.1 } } };
            // Written to the path that the medium's OcrResultsExportFile names, so each document's
            // medium points at these words.
            Crypto.SerializeOcrResults(ocr, new List<OcrResult> { new OcrResult { ResultType = RecogResultTypes.WordTotals, Pages = { words } } }, 0);

            // Both documents use the same page and OCR file; only Currency is marked required,
            // matching the profile.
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
            // A-1 has a currency and A-2 an empty one, so A-2 is the only document failing the
            // required Currency field.
            var batch = new BaseDocumentProcess
            {
                ValidationWorkingFolder = Directory.CreateDirectory(Path.Combine(root, "work")).FullName,
                Attachments = { Document("A-1", "EUR"), Document("A-2", "") }
            };
            if (firstWithoutMedium)
            {
                // Media.Clear leaves A-1 with no medium; closing such a batch then offers a
                // suspend in a dialog.
                batch.Attachments[0].Media.Clear();
            }
            await WriteBatch(ctx, projectGuid, profileId, batch);
            var cut = ctx.Render<ValidationBatch>(p => p.Add(x => x.ProcessId, processId.ToString()));
            // Waits up to 30 seconds for A-2's empty Currency to show, then for the canvas to be
            // set up through JavaScript. bunit's loose JS mode records these calls without a
            // browser.
            cut.WaitForAssertion(() => Assert.Equal("", cut.Find("#Currency").GetAttribute("value")), TimeSpan.FromSeconds(30));
            cut.WaitForAssertion(() => Assert.NotEmpty(ctx.JSInterop.Invocations["initializeCanvas"]));
            return cut;
        }

        private static void Enter(IRenderedComponent<ValidationBatch> cut, string currency)
        {
            // Change puts the value in, and the Enter key-up is what makes the page check the
            // field, as the messages in the first test show.
            cut.Find("#Currency").Change(currency);
            cut.Find("#Currency").KeyUp(new KeyboardEventArgs { Key = "Enter" });
        }

        private static void CloseWith(IRenderedComponent<ValidationBatch> cut, string option)
        {
            // The close dialog's choices are picked by element id. The change carries the
            // element's own value attribute, as a browser would send it.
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
            // The page opens on A-2, the first invalid document, rather than on A-1.
            Assert.Equal("A-2", cut.Find("#Number").GetAttribute("value"));
            Assert.DoesNotContain("Button_", cut.Find(".batchheader").InnerHtml);

            Enter(cut, "GBP");
            // GBP is not in the list EUR;USD, so the rule's message shows in the field's enclosing
            // block.
            cut.WaitForAssertion(() => Assert.Contains("Unknown currency", cut.Find("#Currency").ParentElement.ParentElement.TextContent));

            Enter(cut, "USD");
            cut.WaitForAssertion(() => Assert.DoesNotContain("Unknown currency", cut.Markup));
            // Documents[1] is A-2, and a currency from the list makes it valid.
            Assert.True(cut.Instance.ViewModel.Documents[1].Document.IsExternalProcessValid);
        }

        [Fact]
        public async Task ABoxDrawnOverOcrWordsFillsTheFieldAndClosingWritesTheBatchAndEndsTheStep()
        {
            using var ctx = new PageTestContext(db);
            ctx.SignIn("walt", AllRights);
            var cut = await OpenBatch(ctx);

            // The second argument of the LoadEvents call is the .NET object that JavaScript calls
            // back. Calling HandleZoneSelection directly acts as a box drawn on the canvas in
            // text-selection mode.
            var canvas = (DotNetObjectReference<JsInteropHelper>)ctx.JSInterop.Invocations["LoadEvents"].Single().Arguments[1];
            await cut.InvokeAsync(() => canvas.Value.HandleZoneSelection(10, 5, 60, 20, MouseHandlingMode.TextSelection));
            cut.WaitForAssertion(() => Assert.Equal("EUR", cut.Find("#Currency").GetAttribute("value")));
            cut.Find("#Currency").KeyUp(new KeyboardEventArgs { Key = "Enter" });

            CloseWith(cut, "close");
            cut.WaitForAssertion(() => Assert.Equal(ActivityStates.Completed, StoredProcess().ActivityState), TimeSpan.FromSeconds(10));
            Assert.Null(cut.Instance.ViewModel?.DocProcess);
            var saved = Crypto.DeserializeDocProcess<BaseDocumentProcess>(objectPath);
            // Attachments[1] is A-2 and Results[1] is its Currency, since Document adds Number
            // before Currency.
            Assert.Equal("EUR", saved.Attachments[1].ExtractionResults.Results[1].Value);
            // Closing also left a .bck copy next to the batch file.
            Assert.True(File.Exists(objectPath + ".bck"));
            var step = StoredProcess().ProcessSteps.OrderBy(p => p.Id).Last();
            // The last step (highest Id) ends Completed with both documents and no errors.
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
            // Another user with -1 in every allowed list reopens the suspended batch and is
            // recorded as its last active user.
            var next = new ClaimsGroup { AllowedProjects = { -1 }, AllowedAccounts = { -1 }, AllowedWorkflows = { -1 }, AllowedProfiles = { -1 }, AllowedGeneral = { -1 }, User = new SecurityUser { UserName = "yves" } };
            var reopened = await ctx.Services.GetRequiredService<MonitorService>().LoadBatchExternal(next, processId, DateTime.Now, ActivityTypes.Validation);
            Assert.Equal("yves", reopened.LastActiveUser);
        }

        [Fact]
        public async Task PartialCloseOfABatchWhoseDocumentsAreAllValidClosesIt()
        {
            using var ctx = new PageTestContext(db);
            ctx.SignIn("zack", AllRights);
            // PartialRelease is set on the profile for the closepartial choice. Once both
            // documents are valid, a partial close ends the batch as a full close would.
            var cut = await OpenBatch(ctx, @"PartialRelease=""true""");
            Enter(cut, "USD");
            cut.WaitForAssertion(() => Assert.True(cut.Instance.ViewModel.Documents[1].Document.IsExternalProcessValid));

            CloseWith(cut, "closepartial");
            cut.WaitForAssertion(() => Assert.Equal(ActivityStates.Completed, StoredProcess().ActivityState), TimeSpan.FromSeconds(10));
            var step = StoredProcess().ProcessSteps.OrderBy(p => p.Id).Last();
            Assert.Equal((ActivityStates.Completed, 2, 0), (step.State, step.DocCountEnd, step.DocCountErrEnd));
        }

        [Fact]
        public async Task ClosingWithADocumentWithoutMediumOffersASuspendThatSuspends()
        {
            using var ctx = new PageTestContext(db);
            ctx.SignIn("ursula", AllRights);
            var cut = await OpenBatch(ctx, firstWithoutMedium: true);
            Enter(cut, "USD");
            cut.WaitForAssertion(() => Assert.True(cut.Instance.ViewModel.Documents[1].Document.IsExternalProcessValid));

            CloseWith(cut, "close");
            var modal = ctx.Services.GetRequiredService<ModalService>();
            cut.WaitForAssertion(() => Assert.True(modal.IsVisible));
            // CloseAndExecute runs the action that the dialog offers.
            await cut.InvokeAsync(modal.CloseAndExecute);
            // The offered suspend runs after the click handler, so no render follows it to wait on.
            for (int i = 0; i < 100 && StoredProcess().ActivityState != ActivityStates.Suspended; i++)
            {
                await Task.Delay(100);
            }
            // The loop above waits at most 100 × 100 ms, about 10 seconds, before this check.
            Assert.Equal(ActivityStates.Suspended, StoredProcess().ActivityState);
        }

        [Fact]
        public async Task ALookupButtonOpensItsDatabaseSearchingTheMappedFieldsValue()
        {
            using var ctx = new PageTestContext(db);
            ctx.SignIn("lena", AllRights);
            Guid databaseId = Guid.NewGuid();
            // The button maps Currency to the Code column of a database whose connection string
            // names a CSV file.
            var cut = await OpenBatch(ctx, items: $@"<LookupButton Name=""Find"" Text=""Find currency"" Database=""{databaseId}""><Map Field=""Currency"" Column=""Code"" InstantSearch=""true"" /></LookupButton>",
                entries: $@"<Databases><Database Id=""{databaseId}"" Name=""Currencies"" ConnectionString=""currencies.csv"" /></Databases>");
            Enter(cut, "USD");

            cut.FindAll("button.iconbuttonfields").Single(p => p.TextContent == "Find currency").Click();
            Assert.True(cut.Instance.ViewModel.IsLookupVisible);
            // Opening the lookup puts the field's current value, USD, in the search of its mapped
            // column.
            Assert.Equal("USD", cut.Instance.ViewModel.LookupDialog.ColumnHeaders.Single(p => p.BindingName == "Code").SearchValue);
        }

        [Fact]
        public void RemovingTheFirstTableRowKeepsTheOthersAndOnlyTheLastRowOfATableThatMayNotBeEmptyIsReplacedByABlankOne()
        {
            // The table's rows come from the Alternatives of each field's result, here two rows:
            // 10 and 20.
            var amounts = new ExtractionResult { Alternatives = { new Alternative { Value = "10" }, new Alternative { Value = "20" } } };
            var table = new CyteNix.Data.Validation.FieldsViewModels.FieldTableViewModel(new CEActValidation.ValidationFormTable { Name = "Lines" }, null);
            table.ValidationFields.Add(new CEActValidation.Settings.ValidationField { Name = "Amount", ExtractionResult = amounts });
            table.GenerateTable();

            table.SelectedRow = table.Rows[0];
            // Removing the first row removes its alternative, leaving only 20.
            table.RemoveRow();
            Assert.Equal(["20"], amounts.Alternatives.Select(p => p.Value));
            table.SelectedRow = table.Rows[0];
            // Removing the only row left leaves one blank alternative rather than an empty list.
            table.RemoveRow();
            Assert.Equal([""], amounts.Alternatives.Select(p => p.Value));
        }
    }
}
