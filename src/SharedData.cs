/*
 * Fetches data from one HTTP service over fixed routes and turns each answer into a DataTable,
 * dictionary, string, int or bool for the app. Each method builds a GET path from its arguments
 * followed by values from SharedGlobals, usually ending with the product name and a fresh MakeSIG
 * result, then sends it and reads the whole body as text. Answers are decoded in one of two ways.
 * The line, model and year lists are cleaned by CleanJsonString and parsed by hand in
 * MakeDTfromResponse. The other routes carry Base64 text that is unquoted, decoded and
 * deserialized by BinaryFormatter, with ServiceAnswerBinder limiting the types it may produce.
 * Most routes come as a blocking method and an AS_ method that awaits the response, and apart from
 * ServiceHealth every failure from the network, Base64 decoding or deserialization reaches the
 * caller uncaught.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Xamarin.Forms;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace SELTAVO
{
    /// <summary>
    /// Holds no instance state: every member other than the constructor is static, so callers reach
    /// everything through the class name.
    /// </summary>
    public class SharedData
    {

        public SharedData()
        {
            
        }

        /// <summary>
        /// Reset removes the rows and columns first, so calling this a second time does not hit a
        /// duplicate-column error when the single Line, Model and Year columns are added again.
        /// Call it before filling the three tables by those column names; SpaData is not touched.
        /// </summary>
        public static void initTables()
        {
            Lines.Reset();
            Models.Reset();
            Years.Reset();
            Lines.Columns.Add("Line");
            Models.Columns.Add("Model");
            Years.Columns.Add("Year");
        }

        /// <summary>
        /// Created empty when the type loads and shared by the whole app; they have no columns
        /// until initTables runs.
        /// </summary>
        public static DataTable Lines = new DataTable();
        public static DataTable Models = new DataTable();
        public static DataTable Years = new DataTable();

        /// <summary>
        /// Shared in the same way as the three tables above, but initTables leaves it as it is.
        /// </summary>
        public static DataTable SpaData = new DataTable();

        /// <summary>
        /// The only call here that swallows failures. A timeout, a refused connection, an error
        /// status (GetResponse throws WebException for those) or any other exception turns into
        /// false, so callers can probe the service without a try block.
        /// </summary>
        public static bool ServiceHealth()
        {
            bool Result = false;
            try
            {
                // On this route the signature comes before the product name, the reverse of every
                // other route in this class.
                string WebPath = string.Format("http://mobi.example:7077/Mobi/Health/{0}/{1}", SharedGlobals.MakeSIG(),SharedGlobals.ProductName);
                var JsonRequest = WebRequest.Create(WebPath);
                JsonRequest.ContentType = "application/json";
                JsonRequest.Method = "GET";
                // 10000 ms is ten seconds. The blocking requests elsewhere keep the WebRequest
                // default of 100 seconds, so an unreachable service stalls them far longer than it
                // stalls this probe.
                JsonRequest.Timeout = 10000;

                using (HttpWebResponse response = JsonRequest.GetResponse() as HttpWebResponse)
                {
                    // A success code other than 200, such as 204, still yields false. Error codes
                    // never get here because GetResponse throws for them, and the catch below
                    // turns that into false.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Result = true;
                    }
                    else
                    {
                        Result = false;
                    }
                }
            }
            catch
            {
                Result = false;
            }

            return Result;
        }

        /// <summary>
        /// The path order is site, region, product name, signature. A non-200 success status is
        /// only logged, and its body is still parsed. The result is a table with no columns when
        /// the cleaned body is ten characters or shorter.
        /// </summary>
        public static DataTable GetLines()
        {
            string WebPath = string.Format("http://mobi.example:7077/mobi/line/{0}/{1}/{2}/{3}", SharedGlobals.Site.ToString(), SharedGlobals.Region.ToString(), SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            DataTable DT = new DataTable();

            using (HttpWebResponse response = JsonRequest.GetResponse() as HttpWebResponse)
            {
                if (response.StatusCode != HttpStatusCode.OK)
                    System.Console.Out.WriteLine("Error fetching data. Server returned status code: {0}", response.StatusCode);

                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    // An empty body is only logged. CleanJsonString of an empty string is empty,
                    // so the length check below then returns the empty table.
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    string CleanJson = CleanJsonString(content);
                    // The ten-character floor keeps short bodies out of MakeDTfromResponse. For
                    // example, [] survives CleanJsonString unchanged at length 2; it has no colon
                    // and would make the single-record branch there throw.
                    if (CleanJson.Length > 10)
                    {
                        DT = MakeDTfromResponse(CleanJson);
                    }
                }
                return DT;
            }
        }

        /// <summary>
        /// Same route and parsing as GetLines, including the ten-character floor, but the status
        /// code is not checked. An error status surfaces as a WebException from the await.
        /// </summary>
        public static async Task<DataTable> AS_GetLines()
        {
            string WebPath = string.Format("http://mobi.example:7077/mobi/line/{0}/{1}/{2}/{3}", SharedGlobals.Site.ToString(), SharedGlobals.Region.ToString(), SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            DataTable DT = new DataTable();

            // Only receiving the response is awaited; ReadToEnd below still blocks the calling
            // thread while the body arrives.
            WebResponse Response = await JsonRequest.GetResponseAsync();
            using (StreamReader reader = new StreamReader(Response.GetResponseStream()))
            {
                var content = reader.ReadToEnd();
                if (string.IsNullOrWhiteSpace(content))
                {
                    System.Console.Out.WriteLine("Response contained empty body...");
                }
                string CleanJson = CleanJsonString(content);
                if (CleanJson.Length > 10)
                {
                    DT = MakeDTfromResponse(CleanJson);
                }
            }

            return DT;
        }

        /// <summary>
        /// Model goes through MakeInterNetString, so its spaces become %20, while Year is inserted
        /// as given. The answer must deserialize to Dictionary&lt;string, string&gt;. Another type
        /// the binder admits, such as a DataTable, fails at the cast with InvalidCastException.
        /// </summary>
        public static Dictionary<string,string> GetTopLevelDetailSelection(string Model, string Year)
        {
            string WebPath = string.Format("http://mobi.example:7077/mobi/TopMenu/{0}/{1}/{2}/{3}/{4}", MakeInterNetString(Model), Year, SharedGlobals.Region.ToString(), SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";

            Dictionary<string, string> Result = new Dictionary<string,string>();
            using (HttpWebResponse response = JsonRequest.GetResponse() as HttpWebResponse)
            {
                if (response.StatusCode != HttpStatusCode.OK)
                    System.Console.Out.WriteLine("Error fetching data. Server returned status code: {0}", response.StatusCode);

                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    else
                    {
                        // On every call with a non-empty answer, the full body, which is the whole
                        // Base64 text, is written to the console.
                        System.Console.Out.WriteLine("Response Body: \r\n {0}", content);
                    }

                    // The service sends the Base64 text wrapped as a JSON string, so the
                    // surrounding quotes are dropped and the backslashes removed. Removing the
                    // backslashes turns an escaped \/ back into the / that Base64 uses. Neither
                    // character is in the Base64 alphabet, so nothing of the payload is lost.
                    content = content.Replace("\"", "");
                    content = content.Replace("\\", "");

                    // An empty or whitespace-only body decodes to zero bytes, and deserializing
                    // that empty stream throws SerializationException. Text that is not valid
                    // Base64 throws FormatException here. Neither exception is caught.
                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                    Result = (Dictionary<string,string>)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
                }

                return Result;
            }
        }

        /// <summary>
        /// Same path and decoding as GetTopLevelDetailSelection, but the response is awaited, the
        /// status is not checked, and the deserialized dictionary is returned straight from inside
        /// the using block.
        /// </summary>
        public static async Task<Dictionary<string, string>> AS_GetTopLevelDetailSelection(string Model, string Year)
        {
            string WebPath = string.Format("http://mobi.example:7077/mobi/TopMenu/{0}/{1}/{2}/{3}/{4}", MakeInterNetString(Model), Year, SharedGlobals.Region.ToString(), SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";

            Dictionary<string, string> Result = new Dictionary<string, string>();
            WebResponse Response = await JsonRequest.GetResponseAsync();

            using (StreamReader reader = new StreamReader(Response.GetResponseStream()))
            {
                var content = reader.ReadToEnd();
                if (string.IsNullOrWhiteSpace(content))
                {
                    System.Console.Out.WriteLine("Response contained empty body...");
                }
                else
                {
                    System.Console.Out.WriteLine("Response Body: \r\n {0}", content);
                }

                content = content.Replace("\"", "");
                content = content.Replace("\\", "");

                MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                return (Dictionary<string, string>)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
            }

        }

        /// <summary>
        /// Uses the TopMenu route as well, with ParentNodeID added between region and product name.
        /// That gives six segments after TopMenu instead of the five of the top-level call;
        /// GetLeafItemsNoDiagram uses seven.
        /// </summary>
        public static Dictionary<string, string> GetNextLevelDetailSelection(string Model, string Year, string ParentNodeID)
        {
            string WebPath = string.Format("http://mobi.example:7077/mobi/TopMenu/{0}/{1}/{2}/{3}/{4}/{5}", MakeInterNetString(Model), Year, SharedGlobals.Region.ToString(), ParentNodeID, SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";

            Dictionary<string, string> Result = new Dictionary<string,string>();
            using (HttpWebResponse response = JsonRequest.GetResponse() as HttpWebResponse)
            {
                if (response.StatusCode != HttpStatusCode.OK)
                    System.Console.Out.WriteLine("Error fetching data. Server returned status code: {0}", response.StatusCode);

                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    else
                    {
                        System.Console.Out.WriteLine("Response Body: \r\n {0}", content);
                    }

                    content = content.Replace("\"", "");
                    content = content.Replace("\\", "");

                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                    Result = (Dictionary<string,string>)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
                }

                return Result;
            }
        }

        /// <summary>
        /// Awaiting version of GetNextLevelDetailSelection with the same path. Errors from the
        /// await or from decoding reach the awaiting caller.
        /// </summary>
        public static async Task<Dictionary<string, string>> AS_GetNextLevelDetailSelection(string Model, string Year, string ParentNodeID)
        {
            string WebPath = string.Format("http://mobi.example:7077/mobi/TopMenu/{0}/{1}/{2}/{3}/{4}/{5}", MakeInterNetString(Model), Year, SharedGlobals.Region.ToString(), ParentNodeID, SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";

            Dictionary<string, string> Result = new Dictionary<string, string>();
            WebResponse Response = await JsonRequest.GetResponseAsync();
                using (StreamReader reader = new StreamReader(Response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    else
                    {
                        System.Console.Out.WriteLine("Response Body: \r\n {0}", content);
                    }

                    content = content.Replace("\"", "");
                    content = content.Replace("\\", "");

                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                    return (Dictionary<string, string>)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
                }
        }

        /// <summary>
        /// Line is inserted as given, not through MakeInterNetString. Region comes before site
        /// here, while GetLines and GetYears put site first, so keep each route's own order when
        /// changing a path.
        /// </summary>
        public static DataTable GetModels(string Line)
        {
            string WebPath = string.Format("http://mobi.example:7077/mobi/Model/{0}/{1}/{2}/{3}/{4}", Line, SharedGlobals.Region.ToString(), SharedGlobals.Site.ToString(), SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            DataTable DT = new DataTable();

            using (HttpWebResponse response = JsonRequest.GetResponse() as HttpWebResponse)
            {
                if (response.StatusCode != HttpStatusCode.OK)
                    System.Console.Out.WriteLine("Error fetching data. Server returned status code: {0}", response.StatusCode);

                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    // Same ten-character floor as GetLines: a short answer gives a table with no
                    // columns rather than an exception.
                    string CleanJson = CleanJsonString(content);
                    if (CleanJson.Length > 10)
                    {
                        DT = MakeDTfromResponse(CleanJson);
                    }
                }
                return DT;
            }
        }

        /// <summary>
        /// Takes the site as an argument instead of reading SharedGlobals.Site, and does not look
        /// at the HTTP status. The body must deserialize to a DataTable, or the cast throws.
        /// </summary>
        public static DataTable GetHomeMessage(int Site)
        {
            string WebPath = string.Format("http://mobi.example:7077/mobi/HomeScreen/{0}/{1}/{2}", Site.ToString(), SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            DataTable DT = new DataTable();

            // GetResponse throws WebException for an error status, so only bodies from successful
            // answers reach the reader.
            using (StreamReader reader = new StreamReader(JsonRequest.GetResponse().GetResponseStream()))
            {
                var content = reader.ReadToEnd();
                if(string.IsNullOrWhiteSpace(content))
                {
                    System.Console.Out.WriteLine("Response contained empty body...");
                }
                content = content.Replace("\"", "");
                content = content.Replace("\\", "");

                MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                return (DataTable)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
            }
        }

        /// <summary>
        /// Awaiting version of GetModels, with the same path order and the same ten-character
        /// floor.
        /// </summary>
        public static async Task<DataTable> AS_GetModels(string Line)
        {
            string WebPath = string.Format("http://mobi.example:7077/mobi/Model/{0}/{1}/{2}/{3}/{4}", Line, SharedGlobals.Region.ToString(), SharedGlobals.Site.ToString(), SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            DataTable DT = new DataTable();

            WebResponse Response = await JsonRequest.GetResponseAsync();
            
            using (StreamReader reader = new StreamReader(Response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    string CleanJson = CleanJsonString(content);
                    if (CleanJson.Length > 10)
                    {
                        DT = MakeDTfromResponse(CleanJson);
                    }
                }
                return DT;
        }

        /// <summary>
        /// ImageID is placed in the path unchanged. A non-200 success status is only logged, and
        /// its body still goes through the Base64 decode.
        /// </summary>
        public static DataTable GetExpDiagram(string ImageID)
        {
            string WebPath = string.Format("http://mobi.example:7077/mobi/ExpDiagram/{0}/{1}/{2}", ImageID, SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            DataTable DT = new DataTable();

            using (HttpWebResponse response = JsonRequest.GetResponse() as HttpWebResponse)
            {
                if (response.StatusCode != HttpStatusCode.OK)
                    System.Console.Out.WriteLine("Error fetching data. Server returned status code: {0}", response.StatusCode);

                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    content = content.Replace("\"", "");
                    content = content.Replace("\\", "");

                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                    DT = (DataTable)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
                }
                return DT;
            }
        }

        /// <summary>
        /// Awaiting version of GetExpDiagram; it returns the cast table straight from the using
        /// block.
        /// </summary>
        public static async Task<DataTable> AS_GetExpDiagram(string ImageID)
        {
            string WebPath = string.Format("http://mobi.example:7077/mobi/ExpDiagram/{0}/{1}/{2}", ImageID, SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            DataTable DT = new DataTable();

            WebResponse Response = await JsonRequest.GetResponseAsync();

            using (StreamReader reader = new StreamReader(Response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    content = content.Replace("\"", "");
                    content = content.Replace("\\", "");

                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                    return (DataTable)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
                }
            
        }

        /// <summary>
        /// ItemNum is placed in the path as given, so a value containing / would add path segments.
        /// </summary>
        public static DataTable GetItemDetail(string ItemNum)
        {
            string WebPath = string.Format("http://mobi.example:7077/mobi/ItemDetail/{0}/{1}/{2}", ItemNum, SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            DataTable DT = new DataTable();

            using (HttpWebResponse response = JsonRequest.GetResponse() as HttpWebResponse)
            {
                if (response.StatusCode != HttpStatusCode.OK)
                    System.Console.Out.WriteLine("Error fetching data. Server returned status code: {0}", response.StatusCode);

                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    content = content.Replace("\"", "");
                    content = content.Replace("\\", "");

                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                    DT = (DataTable)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
                }
                return DT;
            }
        }

        /// <summary>
        /// Awaiting version of GetItemDetail; the empty DT declared below is replaced by the
        /// deserialized table.
        /// </summary>
        public static async Task<DataTable> AS_GetItemDetail(string ItemNum)
        {

            string WebPath = string.Format("http://mobi.example:7077/mobi/ItemDetail/{0}/{1}/{2}", ItemNum, SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            DataTable DT = new DataTable();

            WebResponse Response = await JsonRequest.GetResponseAsync();

            using (StreamReader reader = new StreamReader(Response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    content = content.Replace("\"", "");
                    content = content.Replace("\\", "");

                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                    DT = (DataTable)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
                }
                return DT;
        }

        /// <summary>
        /// Logon enters the path unchanged rather than through MakeInterNetString. The answer is a
        /// DataTable decoded like the other Base64 routes.
        /// </summary>
        public static DataTable GetUserDetail(string Logon)
        {
            string WebPath = string.Format("http://mobi.example:7077/mobi/Userdata/{0}/{1}/{2}", Logon, SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            DataTable DT = new DataTable();

            using (HttpWebResponse response = JsonRequest.GetResponse() as HttpWebResponse)
            {
                if (response.StatusCode != HttpStatusCode.OK)
                    System.Console.Out.WriteLine("Error fetching data. Server returned status code: {0}", response.StatusCode);

                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    content = content.Replace("\"", "");
                    content = content.Replace("\\", "");

                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                    DT = (DataTable)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
                }
                return DT;
            }
        }

        /// <summary>
        /// Awaiting version of GetUserDetail, returning the cast table from inside the using block.
        /// </summary>
        public static async Task<DataTable> AS_GetUserDetail(string Logon)
        {

            string WebPath = string.Format("http://mobi.example:7077/mobi/Userdata/{0}/{1}/{2}", Logon, SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            DataTable DT = new DataTable();

            WebResponse Response = await JsonRequest.GetResponseAsync();
                using (StreamReader reader = new StreamReader(Response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    content = content.Replace("\"", "");
                    content = content.Replace("\\", "");

                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                    return (DataTable)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
                }
        }

        /// <summary>
        /// Reads a Dictionary&lt;string, int&gt;, one of the two dictionary shapes the binder
        /// admits. A body that holds any other admitted type fails at the cast.
        /// </summary>
        public static async Task<Dictionary<string, int>> AS_GetRequestTypes()
        {
            string WebPath = string.Format("http://mobi.example:7077/mobi/GetRequestTypes/{0}/{1}", SharedGlobals.ProductName, SharedGlobals.MakeSIG());


            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";

            Dictionary<string, int> Result = new Dictionary<string, int>();
            WebResponse Response = await JsonRequest.GetResponseAsync();
            using (StreamReader reader = new StreamReader(Response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    content = content.Replace("\"", "");
                    content = content.Replace("\\", "");

                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                    Result = (Dictionary<string, int>)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
                }

                return Result;
        }

        /// <summary>
        /// Reports the access details by putting every argument in the GET path, in the order user,
        /// last access, device, OS, device name. The method returns 99 once the body has been read,
        /// and the body is only checked for being empty. A failed request throws from the await
        /// instead of returning.
        /// </summary>
        public static async Task<int> AS_UpdateAccessLog(string UserID, string LastAccess, string Device, string OS, string DeviceName)
        {
            // None of these arguments pass through MakeInterNetString, so a / inside LastAccess or
            // DeviceName would change how many segments the path has.
            string WebPath = string.Format("http://mobi.example:7077/mobi/UserAccess/{0}/{1}/{2}/{3}/{4}/{5}/{6}", UserID, LastAccess, Device, OS, DeviceName, SharedGlobals.ProductName, SharedGlobals.MakeSIG());
            

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";

            int Result = 99;
            WebResponse Response = await JsonRequest.GetResponseAsync();
               
                using (StreamReader reader = new StreamReader(Response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                }

                return Result;
            
        }

        /// <summary>
        /// Same as AS_UpdateAccessLog except for the UserAccess2 route name; it too returns 99
        /// after reading the body.
        /// </summary>
        public static async Task<int> AS_UpdateAccessLog2(string UserID, string LastAccess, string Device, string OS, string DeviceName)
        {
            string WebPath = string.Format("http://mobi.example:7077/mobi/UserAccess2/{0}/{1}/{2}/{3}/{4}/{5}/{6}", UserID, LastAccess, Device, OS, DeviceName, SharedGlobals.ProductName, SharedGlobals.MakeSIG());


            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";

            int Result = 99;
            WebResponse Response = await JsonRequest.GetResponseAsync();

            using (StreamReader reader = new StreamReader(Response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                }

                return Result;

        }

        /// <summary>
        /// RequestDetails passes through MakeInterNetString, which only rewrites spaces: "no power"
        /// becomes no%20power. A / or ? in the text still reaches the path as it is.
        /// </summary>
        public static async Task<int> AS_InsertHelpRequest(string UserID, string RequestTypeID, string RequestDetails, string StatusID)
        {
            string newRequestDetails = MakeInterNetString(RequestDetails);
            string WebPath = string.Format("http://mobi.example:7077/mobi/InsertHelpRequest/{0}/{1}/{2}/{3}/{4}/{5}", UserID, RequestTypeID, newRequestDetails, StatusID, SharedGlobals.ProductName, SharedGlobals.MakeSIG());
            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";

            int Result = 99;
            WebResponse Response = await JsonRequest.GetResponseAsync();

            using (StreamReader reader = new StreamReader(Response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                }
                return Result;
            
        }

        /// <summary>
        /// Same as AS_InsertHelpRequest but on the InsertHelpRequest2 route, returning 99 after the
        /// body is read.
        /// </summary>
        public static async Task<int> AS_InsertHelpRequest2(string UserID, string RequestTypeID, string RequestDetails, string StatusID)
        {
            string newRequestDetails = MakeInterNetString(RequestDetails);
            string WebPath = string.Format("http://mobi.example:7077/mobi/InsertHelpRequest2/{0}/{1}/{2}/{3}/{4}/{5}", UserID, RequestTypeID, newRequestDetails, StatusID, SharedGlobals.ProductName, SharedGlobals.MakeSIG());
            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";

            int Result = 99;
            WebResponse Response = await JsonRequest.GetResponseAsync();

            using (StreamReader reader = new StreamReader(Response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                }
                return Result;

        }
        /// <summary>
        /// Unlike GetLines and GetModels, there is no length floor, so every body goes into
        /// MakeDTfromResponse. An answer of [] stays [] after cleaning; it has no colon and so
        /// throws IndexOutOfRangeException in the single-record branch.
        /// </summary>
        public static DataTable GetYears(string Model)
        {
            // Model is inserted without MakeInterNetString here, unlike the TopMenu and SpaData
            // routes. The order is model, site, region.
            string WebPath = string.Format("http://mobi.example:7077/mobi/Year/{0}/{1}/{2}/{3}/{4}", Model, SharedGlobals.Site.ToString(), SharedGlobals.Region.ToString(), SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            DataTable DT = new DataTable();

            using (HttpWebResponse response = JsonRequest.GetResponse() as HttpWebResponse)
            {
                if (response.StatusCode != HttpStatusCode.OK)
                    System.Console.Out.WriteLine("Error fetching data. Server returned status code: {0}", response.StatusCode);

                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    DT = MakeDTfromResponse(CleanJsonString(content));
                }
                return DT;
            }

        }

        /// <summary>
        /// Awaiting version of GetYears, with the same path and the same parse applied to every
        /// body.
        /// </summary>
        public static async Task<DataTable> AS_GetYears(string Model)
        {
            string WebPath = string.Format("http://mobi.example:7077/mobi/Year/{0}/{1}/{2}/{3}/{4}", Model, SharedGlobals.Site.ToString(), SharedGlobals.Region.ToString(), SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            DataTable DT = new DataTable();

            WebResponse Response = await JsonRequest.GetResponseAsync();

                using (StreamReader reader = new StreamReader(Response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    DT = MakeDTfromResponse(CleanJsonString(content));
                }
                return DT;

        }

        /// <summary>
        /// Only spaces are rewritten: "two words" becomes two%20words, and every other character
        /// passes through unchanged. A null Input throws NullReferenceException.
        /// </summary>
        public static string MakeInterNetString(string Input)
        {
            string Results = Input.Replace(" ", "%20");
            return Results;
        }

        /// <summary>
        /// Reads a string answer for a serial number from the SNSpaData route. The first path
        /// segment is written Mobi here, as in ServiceHealth, while most routes use mobi.
        /// </summary>
        public static string GetSpaMenuFromSN(string SN)
        {
            string WebPath = string.Format("http://mobi.example:7077/Mobi/SNSpaData/{0}/{1}/{2}", SN, SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            string Result = string.Empty;

            using (HttpWebResponse response = JsonRequest.GetResponse() as HttpWebResponse)
            {
                if (response.StatusCode != HttpStatusCode.OK)
                    System.Console.Out.WriteLine("Error fetching data. Server returned status code: {0}", response.StatusCode);

                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    content = content.Replace("\"", "");
                    content = content.Replace("\\", "");

                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                    Result = (string)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
                }
                return Result;
            }

        }

        /// <summary>
        /// Awaiting version of GetSpaMenuFromSN; it returns the cast string straight from the using
        /// block.
        /// </summary>
        public static async Task<string> AS_GetSpaMenuFromSN(string SN)
        {
            string WebPath = string.Format("http://mobi.example:7077/Mobi/SNSpaData/{0}/{1}/{2}", SN, SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            string Result = string.Empty;

            WebResponse Response = await JsonRequest.GetResponseAsync();

            using (StreamReader reader = new StreamReader(Response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    content = content.Replace("\"", "");
                    content = content.Replace("\\", "");

                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                    return (string)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
                }

        }

        /// <summary>
        /// Overload that also sends MSite, placed between the serial number and the product name on
        /// the SNSpaData2 route.
        /// </summary>
        public static async Task<string> AS_GetSpaMenuFromSN(string SN, int MSite)
        {
            string WebPath = string.Format("http://mobi.example:7077/Mobi/SNSpaData2/{0}/{1}/{2}/{3}", SN, MSite, SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            string Result = string.Empty;

            WebResponse Response = await JsonRequest.GetResponseAsync();

            using (StreamReader reader = new StreamReader(Response.GetResponseStream()))
            {
                var content = reader.ReadToEnd();
                if (string.IsNullOrWhiteSpace(content))
                {
                    System.Console.Out.WriteLine("Response contained empty body...");
                }
                content = content.Replace("\"", "");
                content = content.Replace("\\", "");

                MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                return (string)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
            }

        }

        /// <summary>
        /// Model goes through MakeInterNetString and Year does not; the path order is model, year,
        /// region, product name, signature.
        /// </summary>
        public static DataTable GetSpaDetails(string Model, string Year)
        {
            string WebPath = string.Format("http://mobi.example:7077/mobi/SpaData/{0}/{1}/{2}/{3}/{4}", MakeInterNetString(Model), Year, SharedGlobals.Region.ToString(), SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            DataTable DT = new DataTable();

            using (HttpWebResponse response = JsonRequest.GetResponse() as HttpWebResponse)
            {
                if (response.StatusCode != HttpStatusCode.OK)
                    System.Console.Out.WriteLine("Error fetching data. Server returned status code: {0}", response.StatusCode);

                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    content = content.Replace("\"", "");
                    content = content.Replace("\\", "");

                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                    DT = (DataTable)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
                }

                return DT;
            }
        }

        /// <summary>
        /// Awaiting version of GetSpaDetails with the same path; the deserialized table replaces
        /// the empty DT.
        /// </summary>
        public static async Task<DataTable> AS_GetSpaDetails(string Model, string Year)
        {
            string WebPath = string.Format("http://mobi.example:7077/mobi/SpaData/{0}/{1}/{2}/{3}/{4}", MakeInterNetString(Model), Year, SharedGlobals.Region.ToString(), SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            DataTable DT = new DataTable();

            WebResponse Response = await JsonRequest.GetResponseAsync();

                using (StreamReader reader = new StreamReader(Response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    content = content.Replace("\"", "");
                    content = content.Replace("\\", "");

                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                    DT = (DataTable)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
                }

                return DT;
        }

        /// <summary>
        /// This TopMenu path has seven segments: parent group, child group, region, model, year,
        /// product name, signature. Model and Year both pass through MakeInterNetString, and the
        /// two group values are inserted as given. The top-level call puts model and year before
        /// region, so the two paths order their shared values differently.
        /// </summary>
        public static DataTable GetLeafItemsNoDiagram(string ParentGroup, string ChildGroup, string Model, string Year)
        {
            string WebPath = string.Format("http://mobi.example:7077/mobi/TopMenu/{0}/{1}/{2}/{3}/{4}/{5}/{6}", ParentGroup, ChildGroup, SharedGlobals.Region.ToString(), MakeInterNetString(Model), MakeInterNetString(Year), SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            DataTable DT = new DataTable();

            using (HttpWebResponse response = JsonRequest.GetResponse() as HttpWebResponse)
            {
                if (response.StatusCode != HttpStatusCode.OK)
                    System.Console.Out.WriteLine("Error fetching data. Server returned status code: {0}", response.StatusCode);

                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    content = content.Replace("\"", "");
                    content = content.Replace("\\", "");

                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                    DT = (DataTable)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
                }

                return DT;
            }
        }

        /// <summary>
        /// Awaiting version of GetLeafItemsNoDiagram with the same seven-segment path.
        /// </summary>
        public static async Task<DataTable> AS_GetLeafItemsNoDiagram(string ParentGroup, string ChildGroup, string Model, string Year)
        {
            string WebPath = string.Format("http://mobi.example:7077/mobi/TopMenu/{0}/{1}/{2}/{3}/{4}/{5}/{6}", ParentGroup, ChildGroup, SharedGlobals.Region.ToString(), MakeInterNetString(Model), MakeInterNetString(Year), SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            DataTable DT = new DataTable();

            WebResponse Response = await JsonRequest.GetResponseAsync();

                using (StreamReader reader = new StreamReader(Response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    content = content.Replace("\"", "");
                    content = content.Replace("\\", "");

                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                    DT = (DataTable)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
                }

                return DT;
        }
        /// <summary>
        /// ItemData path: model, year, region, image ID, product name, signature. Only Model is
        /// space-escaped.
        /// </summary>
        public static DataTable GetItemThumbAndDescription(string Model, string Year, string ImageID)
        {
            string WebPath = string.Format("http://mobi.example:7077/mobi/ItemData/{0}/{1}/{2}/{3}/{4}/{5}", MakeInterNetString(Model), Year, SharedGlobals.Region.ToString(), ImageID, SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            DataTable DT = new DataTable();

            using (HttpWebResponse response = JsonRequest.GetResponse() as HttpWebResponse)
            {
                if (response.StatusCode != HttpStatusCode.OK)
                    System.Console.Out.WriteLine("Error fetching data. Server returned status code: {0}", response.StatusCode);

                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    content = content.Replace("\"", "");
                    content = content.Replace("\\", "");

                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                    DT = (DataTable)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
                }

                return DT;
            }
        }

        /// <summary>
        /// The only Base64 route that treats an empty body as an answer: nothing or only whitespace
        /// gives false without decoding. Any other body must deserialize to a bool, or the cast
        /// throws.
        /// </summary>
        public static bool NeedUpdate(double PRDCode, int Device, int Site)
        {
            // PRDCode is a double formatted with the current culture, so 1.5 is written as 1,5
            // where the decimal separator is a comma. Device comes before Site in the path.
            string WebPath = string.Format("http://mobi.example:7077/Mobi/NeedUpdate/{0}/{1}/{2}/{3}/{4}", PRDCode, Device, Site, SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            bool Result = false;

            using (StreamReader reader = new StreamReader(JsonRequest.GetResponse().GetResponseStream()))
            {
                string content = reader.ReadToEnd();
                if (string.IsNullOrWhiteSpace(content))
                {
                    Result = false;
                }
                else
                {
                    content = content.Replace("\"", "");
                    content = content.Replace("\\", "");


                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                    Result = (bool)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
                }
                return Result;
            }
        }

        /// <summary>
        /// The parameters arrive as Site, Device, but the path carries Device first and Site
        /// second, the same order NeedUpdate uses.
        /// </summary>
        public static async Task<DataTable> AS_GetUpdateDetails(int Site, int Device)
        {
            DataTable DT = new DataTable();
            string WebPath = string.Format("http://mobi.example:7077/mobi/GetUpdateDetails/{0}/{1}/{2}/{3}", Device, Site, SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";

            WebResponse Response = await JsonRequest.GetResponseAsync();
            using (StreamReader reader = new StreamReader(Response.GetResponseStream()))
            {
                var content = reader.ReadToEnd();
                if (string.IsNullOrWhiteSpace(content))
                {
                    System.Console.Out.WriteLine("Response contained empty body...");
                }
                content = content.Replace("\"", "");
                content = content.Replace("\\", "");

                MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                DT = (DataTable)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
            }
            return DT;
        }

        /// <summary>
        /// Reads diagram data from the SecondLevelDiagram route. The segment order matches
        /// ItemData: model, year, region, image ID, product name, signature.
        /// </summary>
        public static async Task<DataTable> AS_GetSecondLevelDiagramData(string Model, string Year, string ImageID)
        {
            string WebPath = string.Format("http://mobi.example:7077/mobi/SecondLevelDiagram/{0}/{1}/{2}/{3}/{4}/{5}", MakeInterNetString(Model), Year, SharedGlobals.Region.ToString(), ImageID, SharedGlobals.ProductName, SharedGlobals.MakeSIG());


            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            DataTable DT = new DataTable();

            WebResponse Response = await JsonRequest.GetResponseAsync();
                using (StreamReader reader = new StreamReader(Response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    content = content.Replace("\"", "");
                    content = content.Replace("\\", "");

                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                    DT = (DataTable)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
                }

                return DT;
        }

        /// <summary>
        /// Awaiting version of GetItemThumbAndDescription with the same ItemData path.
        /// </summary>
        public static async Task<DataTable> AS_GetItemThumbAndDescription(string Model, string Year, string ImageID)
        {
            string WebPath = string.Format("http://mobi.example:7077/mobi/ItemData/{0}/{1}/{2}/{3}/{4}/{5}", MakeInterNetString(Model), Year, SharedGlobals.Region.ToString(), ImageID, SharedGlobals.ProductName, SharedGlobals.MakeSIG());

            var JsonRequest = WebRequest.Create(WebPath);
            JsonRequest.ContentType = "application/json";
            JsonRequest.Method = "GET";
            DataTable DT = new DataTable();

            WebResponse Response = await JsonRequest.GetResponseAsync();

                using (StreamReader reader = new StreamReader(Response.GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        System.Console.Out.WriteLine("Response contained empty body...");
                    }
                    content = content.Replace("\"", "");
                    content = content.Replace("\\", "");

                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(content));
                    DT = (DataTable)new BinaryFormatter { Binder = new ServiceAnswerBinder() }.Deserialize(ms);
                }

                return DT;
        }

        /// <summary>
        /// Turns a list answer into |-separated records for MakeDTfromResponse, and the order of
        /// the steps matters. Any u0027 becomes an apostrophe first, then every backslash goes,
        /// then the [ and ] next to the outer quotes, and each },{ becomes }|{. Traced:
        /// "[{\"Line\":\"A\"},{\"Line\":\"B\"}]" becomes {"Line":"A"}|{"Line":"B"}. A },{ inside a
        /// value is split as well.
        /// </summary>
        public static string CleanJsonString(string Json)
        {
            return Json.Replace("u0027","'").Replace("\\", "").Replace("\"[", "").Replace("]\"", "").Replace("},{", "}|{");
        }

        /// <summary>
        /// Builds a table in one of two ways, chosen by the record count. Several records give one
        /// row per record, each filling only the column named by that record's first key. A single
        /// record gives one row with a column per field.
        /// </summary>
        public static DataTable MakeDTfromResponse(string response)
        {
            DataTable Result = new DataTable();
            string[] Records = response.Split('|');
            foreach (string Record in Records)
            {
                // This tests the whole record array, not the current record, so every record in
                // one call takes the same branch.
                if (Records.GetLength(0) > 1)
                {
                    // Only the first colon splits. For {"Line":"A"} the parts are {"Line" and
                    // "A"}. In a record with more fields, everything after the first name stays in
                    // the second part.
                    string[] RowData = Record.Split(new[] { ':' }, 2);
                    Int16 Counter = 1;
                    string ColumnName = string.Empty;

                    foreach (string Part in RowData)
                    {
                        string Token = string.Empty;

                        // A quoted part keeps the text between its first and last quote: "A"}
                        // gives A, and a multi-field remainder "1","Name":"X"} gives 1","Name":"X.
                        // A part with a single quote gives a length of -1, and Substring throws
                        // ArgumentOutOfRangeException.
                        if (Part.Contains("\""))
                        {
                            Token = Part.Substring(Part.IndexOf('"') + 1, Part.LastIndexOf('"') - (Part.IndexOf('"') + 1));
                        }
                        else
                        {
                            // An unquoted part keeps digits only: 42} becomes 42. A sign or
                            // decimal point is dropped too, so -1.5 becomes 15.
                            Regex reg = new Regex("[^\\d]");
                            Token = reg.Replace(Part, "");
                        }


                        // Odd counts are names and even counts are values. Each record adds its
                        // column if new and one row whose only filled cell is that column, leaving
                        // its other columns DBNull. A record without a colon adds only a column.
                        if (Counter % 2 == 0)
                        {

                            DataRow DR = Result.NewRow();
                            DR[ColumnName] = Token;
                            Result.Rows.Add(DR);
                        }
                        else
                        {
                            ColumnName = Token;
                            if (!Result.Columns.Contains(Token))
                            {
                                Result.Columns.Add(Token);
                            }
                        }
                        // Counter restarts at 1 for each record, so with at most two parts it
                        // never goes past 3.
                        Counter = ++Counter;
                    }
                }
                else
                  {
                    // Single-record branch: fields are keyed by their raw names. A repeated raw
                    // name makes Add throw ArgumentException, and a field without a colon throws
                    // IndexOutOfRangeException at pairs[1].
                    Dictionary<string, string> Data = new Dictionary<string, string>();
                    // The first Replace cuts between a quoted value and the next key, and the
                    // second cuts after an unquoted value: {"Id":1,"Name":"X"} becomes
                    // {"Id":1|"Name":"X"}. A comma followed by a quote inside a value is cut as
                    // well.
                    string[] Fields = Record.Replace("\",\"", "\"|\"").Replace(",\"", "|\"").Split('|');

                    foreach (string Field in Fields)
                    {
                        string[] pairs = Field.Split(new[] { ':' }, 2);
                        Data.Add(pairs[0], pairs[1]);
                    }

                    //Adding columns from first pair of the row.
                    foreach (KeyValuePair<string, string> kvp in Data)
                    {
                        // Keys still carry braces and quotes, e.g. {"Id" from the first field;
                        // stripping {, " and } leaves Id. Two raw keys that strip to the same name
                        // make Columns.Add throw DuplicateNameException.
                        string ColumnName = kvp.Key;
                        try
                        {
                            ColumnName = ColumnName.Replace("{", "");
                        }
                        catch (Exception E)
                        {
                            System.Console.Out.WriteLine(E);
                        }

                        try
                        {
                            ColumnName = ColumnName.Replace("\"", "");
                        }
                        catch
                        {

                        }

                        try
                        {
                            ColumnName = ColumnName.Replace("}", "");
                        }
                        catch
                        {

                        }

                        Result.Columns.Add(ColumnName);
                    }

                    // Adding the row
                    DataRow DR = Result.NewRow();
                    foreach (KeyValuePair<string, string> kvp in Data)
                    {
                        // The key is stripped again below exactly as in the column loop, so each
                        // value lands in the column added for it.
                        string ColumnName = kvp.Key;
                        string ColumnValue = kvp.Value;

                        try
                        {
                            ColumnValue = ColumnValue.Replace("{", "");
                        }
                        catch { }
                        // Quotes are handled by key. A key containing Dementions loses only the
                        // first and last characters of its value, so inner quotes stay. A key
                        // containing ImageData has its value written to the console and keeps all
                        // its quotes. Every other value loses all its quotes.
                        try
                        {
                            if (kvp.Key.Contains("Dementions"))
                            {
                                // When the Dementions field is last, its value ends with the
                                // record's closing brace. Trimming then removes that brace and
                                // leaves the closing quote, so "5x5"} becomes 5x5". For a value
                                // shorter than two characters a Substring throws, and the catch
                                // keeps what the earlier step produced.
                                ColumnValue = ColumnValue.Substring(1);
                                ColumnValue = ColumnValue.Substring(0, ColumnValue.Length - 1);
                            }
                            else if (kvp.Key.Contains("ImageData"))
                            {
                                System.Console.Out.WriteLine(kvp.Value);
                            }
                            else
                            {
                                ColumnValue = ColumnValue.Replace("\"", "");
                            }
                        }
                        catch
                        {
                        }

                        try
                        {
                            // This runs after the quote handling, so a last field such as "X"}
                            // first loses its quotes and then its brace, giving X.
                            ColumnValue = ColumnValue.Replace("}", "");
                        }
                        catch
                        {

                        }

                        try
                        {
                            ColumnName = ColumnName.Replace("{", "");
                        }
                        catch { }

                        try
                        {
                            ColumnName = ColumnName.Replace("\"", "");
                        }
                        catch
                        {

                        }

                        try
                        {
                            ColumnName = ColumnName.Replace("}", "");
                        }
                        catch
                        {

                        }
                        // Indexing a row by a column name that was never added would throw
                        // ArgumentException. The names here are stripped the same way as in the
                        // column loop, so they match.
                        DR[ColumnName] = ColumnValue;
                    }
                    // This branch adds exactly one row per call.
                    Result.Rows.Add(DR); ;
                }
            }


            return Result;
        }

    }

    // only lets the service's answers be read back as the tables, dictionaries, strings and booleans that SharedData asks for
    internal sealed class ServiceAnswerBinder : SerializationBinder
    {
        // the allowed types by their names without assemblies, worked out once
        private static readonly Dictionary<string, Type> AnswerTypes = new[] { typeof(DataTable), typeof(Version), typeof(bool), typeof(Dictionary<string, string>), typeof(Dictionary<string, int>),
            typeof(KeyValuePair<string, string>), typeof(KeyValuePair<string, int>), Type.GetType("System.Collections.Generic.GenericEqualityComparer`1[[System.String]]") }
            .ToDictionary(AnswerType => WithoutAssemblies(AnswerType.FullName));

        /// <summary>
        /// The assemblyName argument is not consulted; only the stripped type name decides. Any
        /// type outside the list throws SerializationException, which stops Deserialize and reaches
        /// the caller of the SharedData method.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (AnswerTypes.TryGetValue(WithoutAssemblies(typeName), out Type AnswerType))
            {
                return AnswerType;
            }
            throw new SerializationException("Unexpected type in service response.");
        }

        // the names of the type arguments are compared without their assemblies
        private static string WithoutAssemblies(string TypeName)
        {
            // The pattern removes a comma, a space and everything up to the next bracket.
            // System.Collections.Generic.Dictionary`2[[System.String, mscorlib],[System.Int32,
            // mscorlib]] becomes
            // System.Collections.Generic.Dictionary`2[[System.String],[System.Int32]]. The ],[
            // separator has no space after its comma, so it survives.
            return Regex.Replace(TypeName, ", [^\\[\\]]*", "");
        }
    }

}
