/*
 * Runs the jobs of Test.aspx against one site process shared by the class fixture. xUnit builds a
 * new instance, and so a new Browser and session, for each test. Controls are addressed by post
 * names built from the prefixes below plus a row index and a field. Expand buttons and paging are
 * driven by clicking those names, and typed values go in through Click's pairs. The last test
 * writes a temporary hosting page beside Test.aspx and always deletes it.
 */
using System.IO;
using Xunit;

namespace WebApplication1.Tests
{
    /// <summary>The jobs of Test.aspx on the sample data, through the running site.</summary>
    public class SiteTests : IClassFixture<Site>
    {
        /// <summary>
        /// Prefix of the top-level rows. The tests expand the first and second top rows and then
        /// read the child rows under UnderA and UnderB, and each deeper level appends another
        /// "n0$v0$".
        /// </summary>
        private const string Top = "RadGridHierarchy$mv$";
        private const string UnderA = Top + "n0$v0$";
        private const string UnderB = Top + "n1$v0$";
        private readonly Site site;
        private readonly Browser browser;

        /// <summary>
        /// xUnit supplies the shared Site; only the Browser is per test.
        /// </summary>
        public SiteTests(Site site)
        {
            this.site = site;
            browser = new Browser(site);
        }

        [Fact]
        public void OpeningThePageShowsTheFirstPageOfTheContractsHierarchyInEditMode()
        {
            string html = browser.Open();

            Assert.Contains("width:850px", html);
            // A null for i3 means the first top-level page holds exactly three rows.
            Assert.Equal(new[] { "Beverages", "Snacks", "Dairy", null },
                new[] { browser.Value(Top + "i0$Node"), browser.Value(Top + "i1$Node"), browser.Value(Top + "i2$Node"), browser.Value(Top + "i3$Node") });
            Assert.Equal(new[] { "1000", "900", "2.5", "0", "" },
                new[] { browser.Value(Top + "i0$VolumeTarget"), browser.Value(Top + "i0$VolumeRequested"),
                    browser.Value(Top + "i0$K1_Percentage"), browser.Value(Top + "i0$K1_Amount"), browser.Value(Top + "i0$K2_Amount") });
            Assert.Contains(">K2 %</th>", html);
            // Beverages: Cola 0.5l has a net price; the pruned leaves are not counted.
            Assert.Contains("<td>1 / 4</td>", html);
        }

        [Fact]
        public void ANodeExpandsThroughAllLevelsAndCollapses()
        {
            browser.Open();
            // The same "ec" button expands a row and, clicked again below, collapses it.
            browser.Click(Top + "i0$ec");
            Assert.Equal(new[] { "Soft drinks", null }, new[] { browser.Value(UnderA + "i0$Node"), browser.Value(UnderA + "i1$Node") });
            browser.Click(UnderA + "i0$ec");
            // Three clicks reach the material level, two segments below UnderA.
            browser.Click(UnderA + "n0$v0$i0$ec");

            string materials = UnderA + "n0$v0$n0$v0$";
            Assert.Equal(new[] { "Cola 0.5l", "MR1001", "C01", "Z1", "12.50", "Cola 1.0l", null },
                new[] { browser.Value(materials + "i0$Node"), browser.Value(materials + "i0$MRDR"), browser.Value(materials + "i0$Code"),
                    browser.Value(materials + "i0$SalesStatus"), browser.Value(materials + "i0$NetPrice"),
                    browser.Value(materials + "i1$Node"), browser.Value(materials + "i2$Node") });
            Assert.Contains("Validity period: 01.01.2013 - 30.06.2014", browser.Html);

            browser.Click(Top + "i0$ec");
            Assert.Null(browser.Value(UnderA + "i0$Node"));
        }

        [Fact]
        public void PagingMovesThroughTheTopLevelAndKeepsTypedValues()
        {
            browser.Open();
            // Moves to the next page while the second row's VolumeTarget is changed to 55. Coming
            // back with prev must show 55, so typed values are carried across paging.
            string html = browser.Click(Top + "p$next", Top + "i1$VolumeTarget", "55");
            Assert.Equal(new[] { "Frozen", null }, new[] { browser.Value(Top + "i0$Node"), browser.Value(Top + "i1$Node") });
            Assert.DoesNotContain("ChangePageSizeLabel", html);
            Assert.DoesNotContain("PageSizeComboBox", html);

            browser.Click(Top + "p$prev");
            Assert.Equal(new[] { "Beverages", "55" }, new[] { browser.Value(Top + "i0$Node"), browser.Value(Top + "i1$VolumeTarget") });
        }

        [Fact]
        public void TypedValuesSurviveAnExpandAndMoveTheCountsAndAnEmptyBoxClearsThem()
        {
            browser.Open();
            // The count cell of the second top row reads 0 / 3 once it is expanded.
            Assert.Contains("<td>0 / 3</td>", browser.Click(Top + "i1$ec"));

            // Typing 3 into K1_Percentage while expanding keeps the value and raises the count to
            // 1 / 3.
            browser.Click(UnderB + "i0$ec", UnderB + "i0$K1_Percentage", "3");
            Assert.Equal("3", browser.Value(UnderB + "i0$K1_Percentage"));
            Assert.Contains("<td>1 / 3</td>", browser.Html);

            // Clearing K1_Percentage and entering a net price of 0 shows both boxes empty and
            // brings the count back to 0 / 3.
            browser.Click(UnderB + "i0$ec", UnderB + "i0$K1_Percentage", "", UnderB + "i0$NetPrice", "0");
            Assert.Equal(new[] { "", "" }, new[] { browser.Value(UnderB + "i0$K1_Percentage"), browser.Value(UnderB + "i0$NetPrice") });
            Assert.Contains("<td>0 / 3</td>", browser.Html);
        }

        [Fact]
        public void SavedValuesShowWhenThePageIsOpenedAnewAndUnsavedOnesAreGone()
        {
            browser.Open();
            // Only the first change is posted with the save button. The second is posted with an
            // expand click, so reopening in the same session shows 5 and an empty box.
            browser.Click("ButtonSave", Top + "i1$K2_Amount", "5");
            browser.Click(Top + "i0$ec", Top + "i2$K2_Amount", "9");

            browser.Open();
            Assert.Equal(new[] { "5", "" }, new[] { browser.Value(Top + "i1$K2_Amount"), browser.Value(Top + "i2$K2_Amount") });
        }
    
        [Fact]
        public void AHostingPageReplacesTheConditionColumnsOfAllLevels()
        {
            // A page that hosts the grid: Test.aspx's markup, switching to another condition type once it has loaded.
            string host = Path.Combine(site.SiteRoot, "HostTest.aspx");
            // The script takes the place of the doctype line. It runs only on the first load,
            // after Test.aspx's own loading, and swaps the condition columns for a single Z9 type.
            File.WriteAllText(host, File.ReadAllText(Path.Combine(site.SiteRoot, "Test.aspx")).Replace("<!DOCTYPE html>", @"
<script runat=""server"">
protected void Page_LoadComplete(object sender, EventArgs e)
{
    if (IsPostBack) return;
    DeleteConditionFieldsfromGrid();
    var conditionTypes = new WebApplication1.ContractDataSet.ConditionTypeDataTable();
    conditionTypes.Rows.Add(7, ""Z9"");
    SetMaterialHierarchyByContract((WebApplication1.ContractDataSet)Session[""ContractDataSet""], false, 8, 3, conditionTypes, DateTime.Now, DateTime.Now);
}
</script>"));
            // The finally block removes the hosting page even when an assertion fails.
            try
            {
                var hosted = new Browser(site, "HostTest.aspx");
                Assert.DoesNotContain(">K1 %</th>", hosted.Open());
                Assert.Contains(">Z9 %</th>", hosted.Html);

                hosted.Click(Top + "i0$ec");
                // Z9_Amount exists, empty, on the top and child levels, while K1_Amount is gone.
                Assert.Equal(new[] { "", null, "" }, new[] { hosted.Value(Top + "i0$Z9_Amount"), hosted.Value(Top + "i0$K1_Amount"), hosted.Value(UnderA + "i0$Z9_Amount") });
                Assert.Contains("width:650px", hosted.Html);
            }
            finally
            {
                File.Delete(host);
            }
        }
    }
}
