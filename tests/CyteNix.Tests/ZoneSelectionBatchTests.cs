/*
 * Tests that render the ZoneSelectionBatch page over a freshly written batch and drive it the way
 * the browser would: through the .NET helper handed to the canvas script (zone drawing, selection,
 * key presses), through context actions, and through page buttons. OpenBatch must run first,
 * because the canvas helper is only reachable after the page has registered its canvas events.
 * Each test then checks the extraction fields on the in-memory documents, the data sent to the
 * canvas, or the process stored by the base class.
 */
using System.Text.Json;
using Bunit;
using CECommon;
using CECommon.Enums;
using CECommon.Structures;
using CEActExtraction.Settings;
using CEImport;
using CyteNix.Data.ZoneSelection;
using CyteNix.Data.ZoneSelection.ImageViewerViewModels;
using CyteNix.Pages;
using CyteNix.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Xunit;

namespace CyteNix.Tests
{
    /// <summary>
    /// A project file with a zone selection profile (zones go to "Zones"; "WL_Names" is a white list), and a Ready
    /// batch of two documents, made per test in a temp folder: the first has two pages, the second one, and every page
    /// holds the word "Jansen" (200 x 100 pixel images; OCR words as fractions of the page).
    /// </summary>
    public class ZoneSelectionBatchTests : BatchPageTests
    {
        public ZoneSelectionBatchTests(DatabaseFixture db)
            : base(db)
        {
        }

        /// <summary>
        /// Builds the profile, the media and the documents, writes the batch, then renders the page
        /// and waits until its first document and canvas are ready.
        /// </summary>
        private async Task<IRenderedComponent<ZoneSelectionBatch>> OpenBatch(PageTestContext ctx)
        {
            Guid profileId = Guid.NewGuid();
            var projectGuid = await CreateBatch("Anonymize", $@"<Configuration Version=""1.0.0.0"">
  <Profiles><ZoneSelection Id=""{profileId}"" Name=""Anonymize""><Field Name=""Zones"" /><Field Name=""WL_Names"" /></ZoneSelection></Profiles>
</Configuration>", ActivityTypes.ZoneSelection);
            string pages = Directory.CreateDirectory(Path.Combine(root, "pages")).FullName;
            // Each tuple is one page. The page gets "Mr" at left 0.05 and the given word at the
            // given left, width 0.2, and Confirmed sets the page's zone-selection flag. For
            // example, the letter's second page is already confirmed.
            Medium Medium(string name, params (string Text, double Left, bool Confirmed)[] pageWords)
            {
                var medium = new Medium(Path.Combine(pages, name + ".pdf")) { PageCount = pageWords.Length, OcrResultsExportFile = Path.Combine(pages, name + ".json") };
                var ocr = new OcrResult { ResultType = RecogResultTypes.Generic };
                for (int i = 0; i < pageWords.Length; i++)
                {
                    string image = PageImage($"{name}_{i}");
                    medium.ValidationPages.Add(new ValidationPage { Index = i, FileName = image, IsZoneSelectionConfirmed = pageWords[i].Confirmed });
                    ocr.Pages.Add(new OcrPage { PageIndex = i, Words = { new OcrWord { Text = "Mr", Left = 0.05, Top = 0.1, Width = 0.03, Height = 0.1, PageIndex = i },
                        new OcrWord { Text = pageWords[i].Text, Left = pageWords[i].Left, Top = 0.1, Width = 0.2, Height = 0.1, PageIndex = i } } });
                }
                // The OCR is written to the file the medium points at, which is where the page
                // reads the words from.
                Crypto.SerializeOcrResults(medium.OcrResultsExportFile, new List<OcrResult> { ocr }, 0);
                return medium;
            }
            WorkflowDocument Document(string name, Medium medium)
            {
                var doc = new WorkflowDocument(name + ".pdf", medium) { UserFileName = name };
                // Both profile fields start with no alternatives, so Field(...) finds exactly one
                // result for each.
                doc.ExtractionResults.Results.Add(new ExtractionResult { ExtractionField = { Name = "Zones" } });
                doc.ExtractionResults.Results.Add(new ExtractionResult { ExtractionField = { Name = "WL_Names" } });
                return doc;
            }

            // "Jansen" appears three times: on the letter's pages 0 and 1 at left 0.1 and 0.5, and
            // on the memo's page at left 0.3.
            await WriteBatch(ctx, projectGuid, profileId, new BaseDocumentProcess
            {
                Attachments = { Document("letter", Medium("letter", ("Jansen", 0.1, false), ("Jansen", 0.5, true))), Document("memo", Medium("memo", ("Jansen", 0.3, true))) }
            });
            var cut = ctx.Render<ZoneSelectionBatch>(p => p.Add(x => x.ProcessId, processId.ToString()));
            // "1 / 2" means the first of the two documents is shown.
            cut.WaitForAssertion(() => Assert.Contains("1 / 2", cut.Markup), TimeSpan.FromSeconds(10));
            cut.WaitForAssertion(() => Assert.NotEmpty(ctx.JSInterop.Invocations["initializeCanvas"]));
            return cut;
        }

        /// <summary>
        /// Unwraps the DotNetObjectReference passed as the second argument of the LoadEvents call.
        /// Single throws if LoadEvents ran more or fewer times than once.
        /// </summary>
        private static JsInteropHelper Canvas(PageTestContext ctx) => ((DotNetObjectReference<JsInteropHelper>)ctx.JSInterop.Invocations["LoadEvents"].Single().Arguments[1]).Value;

        /// <summary>
        /// Draws a box (image pixels) around the first page's "Jansen" (x 20..60, y 10..20) in text mode.
        /// </summary>
        private static async Task DrawZoneOverJansen(IRenderedComponent<ZoneSelectionBatch> cut, PageTestContext ctx)
        {
            // The box starts at (18, 8), just above and left of the word's corner (20, 10). The
            // "Mr" word ends at x 16 (0.08 x 200), so it is left out.
            await cut.InvokeAsync(() => Canvas(ctx).HandleZoneSelection(18, 8, 45, 14, MouseHandlingMode.TextSelection));
        }

        /// <summary>
        /// Single throws if the document has no field with that name or has it twice.
        /// </summary>
        private static IEnumerable<CECommon.Interfaces.IAlternative> Field(WorkflowDocument doc, string name) => doc.ExtractionResults.Results.Single(p => p.ExtractionField.Name == name).Alternatives;

        [Fact]
        public async Task OpeningShowsTheFirstDocumentAZoneDrawnOverWordsTakesTheirTextAndClosingWritesTheBatchAndEndsTheStep()
        {
            using var ctx = new PageTestContext(db);
            ctx.SignIn("zora", AllRights);
            var cut = await OpenBatch(ctx);
            var letter = cut.Instance.ViewModel.Documents[0].Document;
            Assert.Same(letter, cut.Instance.ImgVm.Document);
            // The image is 200 x 100 pixels and the first page (index 0) is shown.
            Assert.Equal((200, 100, 0), (cut.Instance.ImgVm.ImageWidth, cut.Instance.ImgVm.ImageHeight, cut.Instance.ImgVm.PageIndex));

            await DrawZoneOverJansen(cut, ctx);
            Assert.Equal("Jansen", Field(letter, "Zones").Single().Value);
            // The canvas gets the zone's box in image pixels.
            var zones = JsonSerializer.SerializeToElement(ctx.JSInterop.Invocations["refreshCanvasZones"].Last().Arguments[0], new JsonSerializerOptions(JsonSerializerDefaults.Web));
            var zone = zones.GetProperty("zones").EnumerateArray().Single();
            // Left 0.1 x 200 = 20 pixels and width 0.2 x 200 = 40 pixels.
            Assert.Equal((20.0, 40.0), (Math.Round(zone.GetProperty("x").GetDouble()), Math.Round(zone.GetProperty("width").GetDouble())));

            // Confirms the page, opens the close dialog, picks option "2" and executes it.
            cut.Find("#btnPageConfirmedOn").Click();
            cut.Find("button.btnprimary[title='Close batch']").Click();
            cut.Find("#close").Change(new ChangeEventArgs { Value = "2" });
            cut.FindAll("button").Single(p => p.TextContent == "Execute").Click();
            // The view model drops DocProcess once the close has finished.
            cut.WaitForAssertion(() => Assert.Null(cut.Instance.ViewModel.DocProcess), TimeSpan.FromSeconds(10));
            var stored = StoredProcess();
            Assert.Equal(ActivityStates.Completed, stored.ActivityState);
            // The step with the highest Id is taken as the current step.
            Assert.Equal(ActivityStates.Completed, stored.ProcessSteps.OrderBy(p => p.Id).Last().State);
            var saved = Crypto.DeserializeDocProcess<BaseDocumentProcess>(objectPath);
            Assert.Equal("Jansen", Field(saved.Attachments[0], "Zones").Single().Value);
            // Writing the batch leaves a .bck copy next to the object file.
            Assert.True(File.Exists(objectPath + ".bck"));
        }

        [Fact]
        public async Task WhiteListingAValueExtrapolatesItToTheOtherPagesThatHoldIt()
        {
            using var ctx = new PageTestContext(db);
            ctx.SignIn("wim", AllRights);
            var cut = await OpenBatch(ctx);
            await DrawZoneOverJansen(cut, ctx);

            // Runs the white-list action for the WL_Names field on the zone that was just drawn.
            await cut.InvokeAsync(() => cut.Instance.ImgVm.RunContext("WHITELIST_WL_Names"));
            var docs = cut.Instance.ViewModel.Documents.Select(p => p.Document).ToList();
            cut.WaitForAssertion(() =>
            {
                // The value moves from Zones to WL_Names and is added on every page holding
                // "Jansen". On the letter, that is pages 0 and 1.
                Assert.Equal([0, 1], Field(docs[0], "WL_Names").Select(p => p.Line.PageIndex).Order());
                Assert.Empty(Field(docs[0], "Zones"));
                var memo = Field(docs[1], "WL_Names").Single();
                // The memo's entry takes its position from the memo's own OCR word (left 0.3), not
                // from the drawn zone.
                Assert.Equal(("Jansen", 0.3), (memo.Value, memo.Line.Left));
            });
        }

        [Fact]
        public async Task ADrawnZoneStaysSelectedWhenTheActionsCollapseSoTheDeleteKeyRemovesIt()
        {
            using var ctx = new PageTestContext(db);
            ctx.SignIn("zeno", AllRights);
            var cut = await OpenBatch(ctx);
            await DrawZoneOverJansen(cut, ctx);

            // Collapsing the action panel must not clear the canvas selection. Key code 46,
            // Delete, is then expected to remove the zone.
            cut.FindAll("button").Single(p => p.TextContent == "Collapse actions").Click();
            await cut.InvokeAsync(() => Canvas(ctx).HandleKeyDown(46));
            Assert.Empty(Field(cut.Instance.ViewModel.Documents[0].Document, "Zones"));
        }

        [Fact]
        public async Task ListingOrExtrapolatingWhileAnotherOperationRunsLeavesItsBusyFlagHeld()
        {
            using var ctx = new PageTestContext(db);
            ctx.SignIn("bea", AllRights);
            var cut = await OpenBatch(ctx);
            await DrawZoneOverJansen(cut, ctx);
            var vm = cut.Instance.ViewModel;
            // Simulates another operation that is still running.
            vm.IsOperationRunning = true;

            foreach (string action in new[] { "WHITELIST_WL_Names", "BLACKLIST_WL_Names", "EXTRAPOLATEALT_BATCH" })
            {
                await cut.InvokeAsync(() => cut.Instance.ImgVm.RunContext(action));
                // None of the actions may reset a flag it did not set. The action name is the
                // assertion message.
                Assert.True(vm.IsOperationRunning, action);
            }
            // With the flag held, white-listing added nothing.
            Assert.Empty(Field(vm.Documents[0].Document, "WL_Names"));
        }

        [Fact]
        public async Task ContentSearchFindsAWordAndPromotesTheHitIntoTheField()
        {
            using var ctx = new PageTestContext(db);
            ctx.SignIn("sam", AllRights);
            var cut = await OpenBatch(ctx);
            var vm = cut.Instance.ViewModel;

            var actions = cut.FindComponent<CyteNix.Pages.ZoneSelection.Components.ActionsContainer>();
            actions.Find("input.searchbox").Input("jansen");
            actions.Find("[title='Start searching']").Click();
            // The case-insensitive query "jansen" finds all three occurrences, across both
            // documents.
            cut.WaitForAssertion(() => Assert.Equal(3, vm.ContentSearchCount));
            // Only the hit on the shown page, page 0 of the letter, is marked as a visible search
            // result.
            var hit = cut.Instance.ImgVm.Zones.Single(p => p.GetSearchResultVisibility());
            await cut.InvokeAsync(() => Canvas(ctx).UpdateSelectedZones([hit.Id], [], true));
            // Key code 32, the space bar, promotes the selected hit into the field.
            await cut.InvokeAsync(() => Canvas(ctx).HandleKeyDown(32));
            var promoted = Field(vm.Documents[0].Document, "Zones").Single();
            // The promoted alternative keeps the OCR word's position (left 0.1) and comes out
            // confirmed.
            Assert.Equal(("Jansen", 0.1, true), (promoted.Value, promoted.Line.Left, promoted.IsValidationConfirmed));
        }
    }
}
