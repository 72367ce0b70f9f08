/*
 * Renders the dashboard page inside the main layout for a user holding the Monitor and Dashboard
 * modules, then adds, edits and removes tiles through the dialogs. The local Charts function
 * reduces each tile to the CSS class of its chart series, or to its trimmed card body text when no
 * chart is drawn. One array comparison therefore checks tile order and chart type together. The
 * steps build on each other: the new tile sits at index 3 only because three tiles load first.
 */
using Bunit;
using CECommon;
using CyteNix.Pages;
using CyteNix.Shared;
using Xunit;

namespace CyteNix.Tests
{
    public class DashboardPageTests : IClassFixture<DatabaseFixture>
    {
        private readonly DatabaseFixture db;

        public DashboardPageTests(DatabaseFixture db)
        {
            this.db = db;
        }

        [Fact]
        public void TilesShowTheirChartsAndAreAddedEditedAndRemovedThroughTheDialogs()
        {
            using var ctx = new PageTestContext(db);
            // Module claims carry the numeric enum value of the module as a string.
            ctx.SignIn("dana", (ClaimGroups.Modules, ((int)Modules.Monitor).ToString()), (ClaimGroups.Modules, ((int)Modules.Dashboard).ToString()));
            var page = ctx.Render<MainLayout>(p => p.Add(x => x.Body, b => { b.OpenComponent<DashboardPage>(0); b.CloseComponent(); }));
            string[] Charts() => page.FindAll(".k-tilelayout-item").Select(tile => tile.QuerySelector(".k-chart-series")?.ClassName ?? tile.QuerySelector(".k-card-body").TextContent.Trim()).ToArray();
            page.WaitForAssertion(() => Assert.Equal(["k-chart-series k-chart-column", "k-chart-series k-chart-line", "k-chart-series k-chart-donut"], Charts()));
            Assert.Contains("Football", page.Find(".k-chart-donut").TextContent);

            // The settings dialog adds a tile and turns on edit mode.
            page.Find(".outer .below button").Click();
            page.Find("#chkeditmode").Change(true);
            page.FindAll("button").Single(b => b.TextContent == "Add new tile").Click();
            page.WaitForAssertion(() => Assert.Equal("placeholder", Charts()[3]));

            // The edit dialog draws the new tile as a bar chart by rule; then the first tile is removed.
            page.FindAll(".k-tilelayout-item")[3].QuerySelectorAll(".iconbutton")[1].Click();
            page.Find(".k-dialog-wrapper select").Change(((int)Data.Dashboard.ChartTypes.BarByRule).ToString());
            // A chart of type BarByRule is drawn with the line series class, so that class is what
            // this assertion expects.
            page.WaitForAssertion(() => Assert.Equal("k-chart-series k-chart-line", Charts()[3]));
            page.FindAll(".k-tilelayout-item")[0].QuerySelectorAll(".iconbutton")[0].Click();
            // Removing tile 0 shifts the others down one place, which leaves the edited tile last.
            page.WaitForAssertion(() => Assert.Equal(["k-chart-series k-chart-line", "k-chart-series k-chart-donut", "k-chart-series k-chart-line"], Charts()));
        }
    }
}
