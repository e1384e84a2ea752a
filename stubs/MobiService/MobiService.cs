// Stand-in for the vendor's Mobi data service (mobi.example:7077) and its sign-in service (mobi.vendor.example:7077).
// It answers each route that SELTAVO's SharedData and SharedGlobals request, looked up in MobiData.json beside it, in the form
// its caller reads: JSON text for line, Model and Year; for the others a JSON string holding the base64 of BinaryFormatter bytes.
// The user access log and help requests are kept, a line each, in MobiService.log beside the data file.
// It listens on loopback only; the app reaches it through a proxy setting (http_proxy, or WebRequest.DefaultWebProxy in a test).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public static class MobiService
{
    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "http://127.0.0.1:7077", Path.Combine(AppContext.BaseDirectory, "MobiData.json")).WaitForShutdown();
    }

    // Starts the service on a loopback url (port 0: a free port, read back from Urls).
    public static WebApplication Start(string url, string dataFile)
    {
        JsonNode data = JsonNode.Parse(File.ReadAllText(dataFile));
        string log = Path.Combine(Path.GetDirectoryName(dataFile), "MobiService.log");
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.ClearProviders();
        WebApplication app = builder.Build();
        app.Run(context => Answer(context, data, log));
        app.Start();
        return app;
    }

    static Task Answer(HttpContext context, JsonNode data, string log)
    {
        // /mobi/{route}/{arguments...}/{product}/{signature}
        string[] path = context.Request.Path.Value.Trim('/').Split('/');
        string route = path[1].ToLowerInvariant();
        string[] a = path.Skip(2).ToArray();
        context.Response.ContentType = "application/json";
        switch (route)
        {
            case "health":
                return Task.CompletedTask;
            case "line":
                return Text(context, "Line", Lines(data).Where(l => l["Regions"].AsArray().Any(r => r.ToString() == a[1])).Select(l => (string)l["Line"]));
            case "model":
                return Text(context, "Model", Lines(data).Where(l => (string)l["Line"] == a[0]).SelectMany(Models).Select(m => (string)m["Model"]));
            case "year":
                return Text(context, "Year", Lines(data).SelectMany(Models).Where(m => (string)m["Model"] == a[0]).SelectMany(m => m["Years"].AsArray()).Select(y => (string)y));
            case "spadata":
                return Binary(context, Table("SpaData", new[] { "Dementions", "WaterCapacity", "Weight", "ER", "OZStatus", "Filter", "ImageData" },
                    data["Spas"].AsArray().Where(s => (string)s["Model"] == a[0] && (string)s["Year"] == a[1])
                        .Select(s => new object[] { (string)s["Dementions"], (string)s["WaterCapacity"], (string)s["Weight"], (string)s["ER"], (string)s["OZStatus"], (string)s["Filter"], Image(s["Image"]) })));
            case "topmenu":
                if (a.Length == 7)
                {
                    // the items of the range ParentGroup..ChildGroup
                    int first = int.Parse(a[0]), last = int.Parse(a[1]);
                    return Binary(context, Leaves(data, i => int.TryParse((string)i["ItemNumber"], out int n) && n >= first && n <= last));
                }
                // the top menu of a model (five segments) or the submenu of a node (six): name to "type,sku,node,childSKU,parentSKU"
                JsonNode menu = data["Menus"][a.Length == 5 ? a[0] : a[3]];
                return Binary(context, menu == null ? new Dictionary<string, string>() : menu.AsObject().ToDictionary(e => e.Key, e => (string)e.Value));
            case "itemdata":
                return Binary(context, Leaves(data, i => (string)i["Diagram"] == a[3]));
            case "secondleveldiagram":
                return Binary(context, Table("SecondLevelDiagram", new[] { "Range" }, (data["Ranges"][a[3]]?.AsArray() ?? new JsonArray()).Select(r => new object[] { (string)r })));
            case "expdiagram":
                return Binary(context, Table("ExpDiagram", new[] { "ImageData" }, new[] { new object[] { Image(data["Diagrams"][a[0]]) } }));
            case "itemdetail":
                return Binary(context, Table("ItemDetail", new[] { "ItemNumber", "NAVDescription", "ServiceNote", "ImageData" },
                    data["Items"].AsArray().Where(i => (string)i["ItemNumber"] == a[0])
                        .Select(i => new object[] { (string)i["ItemNumber"], (string)i["Description"], (string)i["ServiceNote"], Image(i["Image"]) })));
            case "userdata":
                string[] columns = { "UserID", "Logon", "Locked", "MobileAccess", "site", "DefaultRegion", "AllowedRegions" };
                return Binary(context, Table("Userdata", columns,
                    data["Users"].AsArray().Where(u => (string)u["Logon"] == a[0]).Select(u => columns.Select(c => (object)(string)u[c]).ToArray())));
            case "homescreen":
                return Binary(context, Table("HomeScreen", new[] { "Message" }, new[] { new object[] { (string)data["HomeMessage"] } }));
            case "getupdatedetails":
                JsonObject update = data["UpdateDetails"].AsObject();
                return Binary(context, Table("UpdateDetails", update.Select(e => e.Key).ToArray(), new[] { update.Select(e => (object)(string)e.Value).ToArray() }));
            case "getrequesttypes":
                return Binary(context, data["RequestTypes"].AsObject().ToDictionary(e => e.Key, e => (int)e.Value));
            case "snspadata":
            case "snspadata2":
                return Binary(context, (string)data["Serials"][a[0]] ?? "NOTFOUND^");
            case "needupdate":
                return Binary(context, double.Parse(a[0], CultureInfo.InvariantCulture) < (double)data["ProductCode"]);
            case "useraccess":
            case "useraccess2":
            case "inserthelprequest":
            case "inserthelprequest2":
                lock (data) File.AppendAllText(log, string.Join("\t", a.Take(a.Length - 2).Prepend(path[1])) + Environment.NewLine);
                return Binary(context, 1);
            case "auth":
                string key = (string)data["AuthKey"];
                return Binary(context, data["Users"].AsArray().Any(u => (string)u["Logon"] == Decrypt(a[0], key) && (string)u["Password"] == Decrypt(a[1], key)));
            default:
                context.Response.StatusCode = 404;
                return Task.CompletedTask;
        }
    }

    static IEnumerable<JsonNode> Lines(JsonNode data) => data["Lines"].AsArray();

    static IEnumerable<JsonNode> Models(JsonNode line) => line["Models"].AsArray();

    static object Image(JsonNode base64) => base64 == null ? DBNull.Value : Convert.FromBase64String((string)base64);

    // leaf rows as the menus read them: image, item number, description, service note
    static DataTable Leaves(JsonNode data, Func<JsonNode, bool> which) =>
        Table("Items", new[] { "ImageData", "ItemNumber", "Description", "ServiceNote" },
            data["Items"].AsArray().Where(which).Select(i => new object[] { Image(i["Image"]), (string)i["ItemNumber"], (string)i["Description"], (string)i["ServiceNote"] }));

    static DataTable Table(string name, string[] columns, IEnumerable<object[]> rows)
    {
        DataTable table = new DataTable(name);
        foreach (string column in columns)
            table.Columns.Add(column, column == "ImageData" ? typeof(byte[]) : typeof(string));
        foreach (object[] row in rows)
            table.Rows.Add(row);
        return table;
    }

    // a JSON string of a JSON array of one-column rows, as the vendor's service sent it
    static Task Text(HttpContext context, string column, IEnumerable<string> values)
    {
        string rows = JsonSerializer.Serialize(values.Select(v => new Dictionary<string, string> { [column] = v }));
        return context.Response.WriteAsync(JsonSerializer.Serialize(rows, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
    }

    static Task Binary(HttpContext context, object value)
    {
        using MemoryStream stream = new MemoryStream();
        new BinaryFormatter().Serialize(stream, value);
        return context.Response.WriteAsync("\"" + Convert.ToBase64String(stream.ToArray()) + "\"");
    }

    // as SharedGlobals.Decrypt: AES with key and IV from PBKDF2 (SHA1, 1000 rounds, 13 zero bytes of salt), base64url, UTF-16
    static string Decrypt(string text, string key)
    {
        try
        {
            string base64 = text.Replace('_', '/').Replace('-', '+');
            byte[] derived = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(key), new byte[13], 1000, HashAlgorithmName.SHA1, 48);
            using Aes aes = Aes.Create();
            aes.Key = derived[..32];
            return Encoding.Unicode.GetString(aes.DecryptCbc(Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=')), derived[32..]));
        }
        catch (Exception)
        {
            return null;
        }
    }
}
