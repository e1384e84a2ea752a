/*
 * Checks SharedData's parsing of service answers and SharedGlobals' encryption without starting
 * the app. The answers arrive as a quoted string with escaped quotes, which CleanJsonString
 * unwraps before MakeDTfromResponse builds the table.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace SELTAVO.Tests
{
    public class RulesTests
    {
        [Fact]
        public void AnswerOfSeveralRowsBecomesOneColumnTable()
        {
            // An escaped apostrophe and a colon inside a value must survive cleaning intact, and
            // three rows with one key give a single column.
            DataTable table = SharedData.MakeDTfromResponse(SharedData.CleanJsonString("\"[{\\\"Line\\\":\\\"Soldelin\\\"},{\\\"Line\\\":\\\"Dealer\\\\u0027s Own\\\"},{\\\"Line\\\":\\\"Spa: East\\\"}]\""));

            Assert.Equal("Line", Assert.Single(table.Columns.Cast<DataColumn>()).ColumnName);
            Assert.Equal(new[] { "Soldelin", "Dealer's Own", "Spa: East" }, table.Rows.Cast<DataRow>().Select(row => row[0]));
        }

        [Fact]
        public void AnswerOfOneRowKeepsItsColumns()
        {
            DataTable table = SharedData.MakeDTfromResponse(SharedData.CleanJsonString("\"[{\\\"Model\\\":\\\"Soldelin Aurora\\\",\\\"Year\\\":\\\"2019\\\",\\\"Note\\\":\\\"Cover: grey\\\"}]\""));

            DataRow row = Assert.Single(table.Rows.Cast<DataRow>());
            Assert.Equal("Soldelin Aurora", row["Model"]);
            Assert.Equal("2019", row["Year"]);
            Assert.Equal("Cover: grey", row["Note"]);
        }

        [Fact]
        public void DecryptReadsWhatEncryptWroteWithTheSameKeyOnly()
        {
            // The cipher text must hold no slash, and a different key must make Decrypt throw
            // rather than return other text.
            string secret = SharedGlobals.Encrypt("dealer/Spa-2026", "KEY_PLACEHOLDER");

            Assert.DoesNotContain("/", secret);
            Assert.Equal("dealer/Spa-2026", SharedGlobals.Decrypt(secret, "KEY_PLACEHOLDER"));
            Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => SharedGlobals.Decrypt(secret, "another key"));
        }
    }
}
