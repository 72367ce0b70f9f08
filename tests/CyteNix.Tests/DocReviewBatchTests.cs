/*
 * Drives the document review batch page from start to finish against a test database and files
 * under the base class's root folder. OpenBatch builds a project configuration, writes OCR words
 * for one page image and assembles a process with two invoice documents. It stores them through
 * WriteBatch, renders the page and waits until the Number field and the canvas setup call appear.
 * Each test then acts on the rendered page and checks the page or the stored process from
 * StoredProcess. The collection attribute puts these tests in the same xUnit collection as
 * ValidationBatchTests, so the two classes never run in parallel.
 */
using Bunit;
using CECommon;
using CECommon.Enums;
using CECommon.Structures;
using CEActExtraction.Settings;
using CEImport;
using CyteNix.Pages;
using CyteNix.Services;
using MatBlazor;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace CyteNix.Tests
{
    /// <summary>
    /// A project file with a document review profile (Invoice and Receipt assignable, a fixed third caption) and a
    /// classification profile (Invoice: Number; Receipt: Number, Total), and a Ready batch of two invoices with a page
    /// image and OCR words ("Total: 12.50", "Number R-7"); the first invoice is reviewed already.
    /// </summary>
    [Collection(nameof(ValidationBatchTests))]
    public class DocReviewBatchTests : BatchPageTests
    {
        public DocReviewBatchTests(DatabaseFixture db)
            : base(db)
        {
        }

        /// <summary>
        /// allReviewed decides whether the second document is already confirmed. resultName names
        /// each document's extraction result; a lower-case value checks that field matching ignores
        /// case. addEmptyDocument appends a third document that has no medium.
        /// </summary>
        private async Task<IRenderedComponent<DocReviewBatch>> OpenBatch(PageTestContext ctx, bool allReviewed, string resultName = "Number", bool addEmptyDocument = false)
        {
            Guid profileId = Guid.NewGuid(), clsId = Guid.NewGuid(), invoiceId = Guid.NewGuid(), receiptId = Guid.NewGuid();
            // The DocReview profile lets both Invoice and Receipt be assigned. Receipt has the
            // extra Total field, and retyping a document relies on that field.
            var projectGuid = await CreateBatch("Invoices", $@"<Configuration Version=""1.0.0.0"">
  <Profiles>
    <DocReview Id=""{profileId}"" Name=""Review"" DocumentCaption3=""Scan""><Field Name=""Classification.Invoice"" Assignable=""true"" /><Field Name=""Classification.Receipt"" Assignable=""true"" /></DocReview>
    <Classification Id=""{clsId}"" Name=""Types"">
      <DocumentType Id=""{invoiceId}"" Name=""Invoice""><Field Name=""Number"" /></DocumentType>
      <DocumentType Id=""{receiptId}"" Name=""Receipt""><Field Name=""Number"" /><Field Name=""Total"" /></DocumentType>
    </Classification>
  </Profiles>
</Configuration>", ActivityTypes.DocReview);
            string page = PageImage("p1"), ocr = Path.Combine(root, "pages", "p1.json");
            // Coordinates are fractions of the page. Each label word sits left of its value on the
            // same row (Top 0.1 for Total, 0.3 for Number), which the retyping test reads back as
            // 12.50 and R-7.
            var words = new OcrPage { Words = { new OcrWord { Text = "Total:", Left = 0.1, Top = 0.1, Width = 0.2, Height = 0.1 }, new OcrWord { Text = "12.50", Left = 0.4, Top = 0.1, Width = 0.2, Height = 0.1 },
                new OcrWord { Text = "Number", Left = 0.1, Top = 0.3, Width = 0.2, Height = 0.1 }, new OcrWord { Text = "R-7", Left = 0.4, Top = 0.3, Width = 0.2, Height = 0.1 } } };
            // The words are stored as a WordTotals result in the file that each document's medium
            // names as its OCR export.
            Crypto.SerializeOcrResults(ocr, new List<OcrResult> { new OcrResult { ResultType = RecogResultTypes.WordTotals, Pages = { words } } }, 0);

            WorkflowDocumentType Type(Guid id, string name, params string[] fields) => new WorkflowDocumentType
            {
                Id = id,
                Name = name,
                DisplayName = name,
                DocumentTypeFields = fields.Select(p => new DocumentTypeField { Name = p, ExtractionField = new ExtractionField { Name = p } }).ToList(),
            };
            WorkflowDocument Document(string number, bool reviewed)
            {
                // Both documents share the same single page image and OCR file.
                var medium = new Medium(page) { PageCount = 1, ValidationPages = { new ValidationPage { FileName = page } }, OcrResultsExportFile = ocr };
                var doc = new WorkflowDocument("invoice.png", medium) { IsDocReviewConfirmed = reviewed, DocumentTypes = { Type(invoiceId, "Invoice", "Number") } };
                // IsValidationModified is the opposite of reviewed, so only the unreviewed
                // document counts as changed.
                var result = new ExtractionResult { ExtractionField = { Name = resultName }, IsValidationModified = !reviewed };
                result.Value = number;
                doc.ExtractionResults.Results.Add(result);
                return doc;
            }
            var docProcess = new BaseDocumentProcess
            {
                ValidationWorkingFolder = Directory.CreateDirectory(Path.Combine(root, "work")).FullName,
                ProcessedClassificationIds = { clsId },
                AssignableDocumentTypes = { Type(invoiceId, "Invoice", "Number"), Type(receiptId, "Receipt", "Number", "Total") },
                Attachments = { Document("A-1", true), Document("A-2", allReviewed) }
            };
            // The extra document has no medium; in the last test, this is what leads the close
            // dialog to offer a suspend.
            if (addEmptyDocument)
            {
                docProcess.Attachments.Add(new WorkflowDocument { OriginalFileName = "empty.png", IsDocReviewConfirmed = true, DocumentTypes = { Type(invoiceId, "Invoice", "Number") } });
            }
            await WriteBatch(ctx, projectGuid, profileId, docProcess);
            var cut = ctx.Render<DocReviewBatch>(p => p.Add(x => x.ProcessId, processId.ToString()));
            // Loading goes through the database and the file system, hence the longer wait.
            cut.WaitForAssertion(() => Assert.NotNull(cut.Find("#Number")), TimeSpan.FromSeconds(30));
            cut.WaitForAssertion(() => Assert.NotEmpty(ctx.JSInterop.Invocations["initializeCanvas"]));
            return cut;
        }

        [Fact]
        public async Task OpeningShowsTheFirstDocumentToReviewAndRetypingItExtractsTheNewTypesFields()
        {
            using var ctx = new PageTestContext(db);
            ctx.SignIn("rita", AllRights);
            var cut = await OpenBatch(ctx, false);
            // The first document is already reviewed, so the page opens on the second one and
            // shows its value A-2.
            Assert.Equal("A-2", cut.Find("#Number").GetAttribute("value"));
            Assert.Empty(cut.FindAll("#Total"));

            // Choosing Receipt in the type tree extracts Receipt's fields from the OCR words:
            // Total appears with 12.50, and Number changes from A-2 to R-7.
            cut.FindAll(".k-treeview-leaf").Single(p => p.TextContent == "Receipt").Click();
            cut.WaitForAssertion(() => Assert.Equal("12.50", cut.Find("#Total").GetAttribute("value")));
            Assert.Equal("R-7", cut.Find("#Number").GetAttribute("value"));
        }

        [Fact]
        public async Task TheCloseDialogAllowsCloseWhenTheBatchCanCloseAndClosingEndsTheStep()
        {
            using var ctx = new PageTestContext(db);
            ctx.SignIn("otto", AllRights);
            var cut = await OpenBatch(ctx, true);

            cut.Find("#batchclose").Click();
            // With both documents reviewed, the close choice is enabled.
            Assert.False(cut.Find("#close").HasAttribute("disabled"));
            cut.Find("#close").Change(new ChangeEventArgs { Value = "2" });
            cut.Find(".windowfooter button.btnprimary").Click();
            // Closing completes both the process and its latest step, where latest means the step
            // with the highest Id.
            cut.WaitForAssertion(() => Assert.Equal(ActivityStates.Completed, StoredProcess().ActivityState), TimeSpan.FromSeconds(10));
            Assert.Equal(ActivityStates.Completed, StoredProcess().ProcessSteps.OrderBy(p => p.Id).Last().State);
        }

        [Fact]
        public async Task AFieldWhoseExtractionResultNameDiffersOnlyInCaseIsShownWithItsValue()
        {
            using var ctx = new PageTestContext(db);
            ctx.SignIn("rita", AllRights);
            var cut = await OpenBatch(ctx, false, resultName: "number");
            Assert.Equal("A-2", cut.Find("#Number").GetAttribute("value"));
        }

        [Fact]
        public async Task ClosingABatchWithAnEmptyDocumentOffersSuspendWithChangesAndAcceptingItSuspends()
        {
            using var ctx = new PageTestContext(db);
            ctx.SignIn("otto", AllRights);
            var cut = await OpenBatch(ctx, true, addEmptyDocument: true);

            cut.Find("#batchclose").Click();
            cut.Find("#close").Change(new ChangeEventArgs { Value = "2" });
            cut.Find(".windowfooter button.btnprimary").Click();
            // Accepts the offered suspend by running CloseAndExecute on the renderer's dispatcher.
            await cut.InvokeAsync(ctx.Services.GetRequiredService<ModalService>().CloseAndExecute);
            // The offered suspend runs detached from the page, so the stored state is polled.
            Assert.True(SpinWait.SpinUntil(() => StoredProcess().ActivityState == ActivityStates.Suspended, TimeSpan.FromSeconds(10)));
            // The suspend must not raise the save-error toast.
            Assert.DoesNotContain(ctx.Services.GetRequiredService<IMatToaster>().Toasts, t => t.Message.Contains("Error while saving the batch."));
        }
    }
}
