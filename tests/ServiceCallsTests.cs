using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static SELTAVO.Tests.Driver;

namespace SELTAVO.Tests
{
    // SharedData's and SharedGlobals' calls, each against the service as its async twin.
    public class ServiceCallsTests
    {
        static string[] Column(DataTable table, string column) => table.Rows.Cast<DataRow>().Select(row => row[column].ToString()).ToArray();

        [Fact]
        public async Task UpdateCheckComparesWithTheServiceProductCode()
        {
            Start();

            // The service's product code must count as newer than the app's PRDCode but not newer
            // than 6.1, matching the 6.1.0 version the update details report.
            Assert.True(SharedData.NeedUpdate(SharedGlobals.PRDCode, 1, SharedGlobals.Site));
            Assert.False(SharedData.NeedUpdate(6.1, 1, SharedGlobals.Site));
            DataTable update = await SharedData.AS_GetUpdateDetails(SharedGlobals.Site, 1);
            Assert.Equal("6.1.0", update.Rows[0]["Version"]);
        }

        [Fact]
        public async Task CatalogueCallsAnswerAsTheirAsyncTwins()
        {
            Start();
            // Region is switched to 2 before any call; the expected lines below are what the
            // service answers with that setting.
            SharedGlobals.Region = 2;

            Assert.Equal(new[] { "Soldelin", "Aquavel" }, Column(SharedData.GetLines(), "Line"));
            Assert.Equal(Column(await SharedData.AS_GetLines(), "Line"), Column(SharedData.GetLines(), "Line"));
            Assert.Equal(Column(await SharedData.AS_GetModels("Soldelin"), "Model"), Column(SharedData.GetModels("Soldelin"), "Model"));
            // Years are looked up by the full model name; a model with one year gives a one-row
            // table.
            Assert.Equal(new[] { "2019", "2020" }, Column(SharedData.GetYears("Soldelin Aurora"), "Year"));
            Assert.Equal(new[] { "2021" }, Column(SharedData.GetYears("Norrirel Cascade"), "Year"));
            Assert.Equal(Column(await SharedData.AS_GetSpaDetails("Soldelin Vista", "2020"), "Weight"), Column(SharedData.GetSpaDetails("Soldelin Vista", "2020"), "Weight"));
            // These two selections are compared directly, without Column.
            Assert.Equal(await SharedData.AS_GetTopLevelDetailSelection("Soldelin Vista", "2020"), SharedData.GetTopLevelDetailSelection("Soldelin Vista", "2020"));
            Assert.Equal(await SharedData.AS_GetNextLevelDetailSelection("Soldelin Aurora", "2019", "10"), SharedData.GetNextLevelDetailSelection("Soldelin Aurora", "2019", "10"));
            // The leaf items must be exactly the two item numbers passed in, in that order.
            Assert.Equal(new[] { "1003", "1004" }, Column(SharedData.GetLeafItemsNoDiagram("1003", "1004", "Soldelin Aurora", "2019"), "ItemNumber"));
            Assert.Equal(Column(await SharedData.AS_GetItemThumbAndDescription("Soldelin Aurora", "2019", "PUMP"), "ItemNumber"),
                Column(SharedData.GetItemThumbAndDescription("Soldelin Aurora", "2019", "PUMP"), "ItemNumber"));
            Assert.Equal(Column(await SharedData.AS_GetItemDetail("3101"), "ServiceNote"), Column(SharedData.GetItemDetail("3101"), "ServiceNote"));
            // The diagram's image bytes must match byte for byte between the two calls.
            Assert.Equal((byte[])(await SharedData.AS_GetExpDiagram("MANI")).Rows[0]["ImageData"], (byte[])SharedData.GetExpDiagram("MANI").Rows[0]["ImageData"]);
        }

        [Fact]
        public async Task UserAndSerialCallsAnswerAsTheirAsyncTwins()
        {
            Start();

            // Authentication depends on the pair: the same user with another user's password is
            // refused.
            Assert.True(SharedGlobals.Authenticate("domestic", "Home-2026"));
            Assert.False(SharedGlobals.Authenticate("domestic", "Spa-2026"));
            Assert.Equal(Column(await SharedData.AS_GetUserDetail("domestic"), "AllowedRegions"), Column(SharedData.GetUserDetail("domestic"), "AllowedRegions"));
            // A serial lookup answers with the model and year joined by a caret; an unknown serial
            // gives NOTFOUND with an empty part after the caret.
            Assert.Equal("Soldelin Vista^2020", SharedData.GetSpaMenuFromSN("SV20000456"));
            Assert.Equal("NOTFOUND^", await SharedData.AS_GetSpaMenuFromSN("SV20000999"));

            // Each write is read back as one tab-separated line in the service log, its call name
            // first.
            await SharedData.AS_UpdateAccessLog("102", "12-10-2026 9:5:0", "Pixel", "14", "Android");
            await SharedData.AS_InsertHelpRequest("102", "3", "Reset my password", "1");
            Assert.Contains("UserAccess\t102\t12-10-2026 9:5:0\tPixel\t14\tAndroid", KeptLog);
            Assert.Contains("InsertHelpRequest\t102\t3\tReset my password\t1", KeptLog);
        }

        [Fact]
        public void InitTablesGivesTheSearchTablesTheirColumnsOnce()
        {
            // initTables runs twice to show that a repeat adds no second column: each table ends
            // with exactly one.
            SharedData.initTables();
            SharedData.initTables();

            Assert.Equal("Line", SharedData.Lines.Columns.Cast<DataColumn>().Single().ColumnName);
            Assert.Equal("Model", SharedData.Models.Columns.Cast<DataColumn>().Single().ColumnName);
            Assert.Equal("Year", SharedData.Years.Columns.Cast<DataColumn>().Single().ColumnName);
        }
    }
}
