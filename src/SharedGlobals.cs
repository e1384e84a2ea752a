/*
 * Holds app-wide static state, such as login data, the MyToolBox dictionary that list cells add
 * parts to, the theme colour and the running item count, together with string encryption helpers
 * and the login calls that use them. Encrypt and Decrypt are a matched pair. Text is encoded as
 * UTF-16 and encrypted with AES, using a key and IV derived by PBKDF2 from a passphrase and a
 * fixed salt. The result is written as base64 with URL-safe characters and no padding, and Decrypt
 * reverses each step. Both Authenticate methods encrypt the user ID and password this way, add a
 * MakeSIG signature to a GET request, and read the reply as a base64 binary-serialized boolean,
 * restricted by BooleanOnlyBinder.
 */
using System.Data;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Net;
using System.IO;
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace SELTAVO
{
    //--------------\\--------------
    public class SharedGlobals
    {
        public static int Site = 2;
        // identity and auth
        public static DataTable dtUserData = new DataTable();
        public static bool IsLoggedIn = false;

        //Tool Box \\
        public static ObservableDictionary<string, ToolBoxItem> MyToolBox = new ObservableDictionary<string, ToolBoxItem>();
        public static ObservableDictionary<string, string> UserDic = new ObservableDictionary<string, string>();
        public static string HelpEmail = "";
        public static string ProductName = "";
        public static string APIKEY = "";
        public static double PRDCode = 6;
        public static int DeviceKey = 0;
        public static string Version = "";
        public static int Region = 1;
        /// <summary>
        /// Counts units added, not distinct parts: the list cell adds one on every "Add To My Parts
        /// List" click, whether the item number is new or already in MyToolBox.
        /// </summary>
        public static int ActualItemCount = 0;
        public static int L1 = 0; //Ride Height
        public static int L2 = 0; //Rock Height
        public static int L3 = 0; //Door Height
        public static int L4 = 0; //Body Width
        public static Image OverHead = new Image();
        //--------------\\ 

        public static string UserID = string.Empty;
        public static string UserPWD = string.Empty;
        public static bool SaveUserName = false;

        public static DataTable TBox = new DataTable();
        public static DataTable UserData = new DataTable();
        // a boolean for if the toolbox has been modded.
        public static bool ToolBoxUpdated = false;
        //colors
        public static Color TheameColor = Color.FromRgb(248, 118, 74);
        // the Bar Code Data
        public static string BarCodeData = string.Empty;
        public static int BackTracker = 0;
        //Scalling Factors 
        public static int OHScale = 0;
        public static int EXScale = 0;
        // Device dims
        public static int sH = 0;
        public static int sW = 0;
        public static int SW = 0;  //SmallWindow
        public static int SH = 0;
        //--------------\\
        // encryption and decyption for the Device ID
        public static string Decrypt(
            string TargetString,
         string Key)
        {
            string RtnString = string.Empty;
            // Undoes the '-' and '_' substitutions made by Encrypt so the standard base64 decoder
            // accepts the text.
            string fixedbase64 = TargetString.Replace('_', '/').Replace('-', '+');

            // Encrypt strips the '=' padding, so it is restored from the length. Example: one
            // 16-byte AES block is 24 base64 characters ending "==", trimmed to 22; 22 % 4 = 2
            // adds "==" back. A remainder of 1 cannot come from Encrypt and makes FromBase64String
            // throw.
            switch (TargetString.Length % 4)
            {
                case 2:
                    fixedbase64 += "==";
                    break;
                case 3:
                    fixedbase64 += "=";
                    break;
            }
            byte[] bytesToBeDecrypted = Convert.FromBase64String(fixedbase64);

            using (Aes encryptor = Aes.Create())
            {
                // The first 32 derived bytes become the 256-bit key and the next 16 the IV, so the
                // passphrase, salt and call order must match Encrypt exactly or decryption fails.
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(Key, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytesToBeDecrypted, 0, bytesToBeDecrypted.Length);
                        // Closing the CryptoStream flushes the final padded block into ms; reading
                        // ms.ToArray before this would lose the last block.
                        cs.Close();
                    }

                    // UTF-16 decoding matches Encoding.Unicode in Encrypt; any other encoding
                    // would garble the text.
                    RtnString = System.Text.Encoding.Unicode.GetString(ms.ToArray());
                }
            }

            return RtnString;
        }

        public static void AddToMobiCart(string Itemdata)
        {
        }

        public static string Encrypt(string TargetString, string Key)
        {
            char[] ss = new char[] { '=' };
            string encOut = string.Empty;
            // UTF-16 gives two bytes per character, so a 5-character string is 10 bytes, which
            // AES's default PKCS7 padding fills to one 16-byte block.
            byte[] bytesToBeEncrypted = Encoding.Unicode.GetBytes(TargetString);

            using (Aes encryptor = Aes.Create())
            {
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(Key, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
                        cs.Close();
                    }
                    // Output is made URL-safe, with '=' trimmed and '+' and '/' swapped for '-'
                    // and '_', so it can sit inside a URL path segment; Decrypt reverses these
                    // steps.
                    encOut = Convert.ToBase64String(ms.ToArray()).TrimEnd(ss).Replace('+', '-').Replace('/', '_');
                }

            }
            return encOut;
        }
        // encryption and decyption for the API key.
        private static string APIKeyEncrypt(
            string TargetString, string Key, byte[] Salt)
        {
            char[] ss = new char[] { '=' };
            string encOut = string.Empty;
            byte[] bytesToBeEncrypted = Encoding.Unicode.GetBytes(TargetString);

            using (Aes encryptor = Aes.Create())
            {
                // Works like Encrypt but with a caller-supplied salt, so any matching decryption
                // needs the same salt bytes.
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(Key, Salt);

                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
                        cs.Close();
                    }
                    encOut = Convert.ToBase64String(ms.ToArray()).TrimEnd(ss).Replace('+', '-').Replace('/', '_');
                }

            }
            return encOut;
        }
        /// <summary>
        /// Encrypts APIKEY using ProductName as the passphrase and a time-based salt, so the
        /// signature changes as the clock moves, and decrypting it needs a salt taken from a nearby
        /// moment.
        /// </summary>
        public static string MakeSIG()
        {
            return APIKeyEncrypt(APIKEY, ProductName, GetSaltForAPIKeyOperation());
        }

        private static byte[] GetSaltForAPIKeyOperation()
        {
            string SaltTicks = string.Empty;
            DateTime ticks = DateTime.Now;
            ticks = ticks.ToUniversalTime();
            // The UTC tick count has 18 digits for present-day dates, so its first 8 digits change
            // only every 10^10 ticks, about 1000 seconds. The salt therefore stays fixed for
            // roughly 16 minutes. The 8 ASCII bytes also meet the 8-byte minimum salt that
            // Rfc2898DeriveBytes requires.
            SaltTicks = ticks.Ticks.ToString().Substring(0, 8); // only use the 1st 8 so my salt is always 8 characters.
            return System.Text.Encoding.ASCII.GetBytes(SaltTicks);
        }
        private static string APIKeyDecrypt(
string TargetString, string Key, byte[] Salt)
        {
            string RtnString = string.Empty;
            string fixedbase64 = TargetString.Replace('_', '/').Replace('-', '+');

            switch (TargetString.Length % 4)
            {
                case 2:
                    fixedbase64 += "==";
                    break;
                case 3:
                    fixedbase64 += "=";
                    break;
            }
            byte[] bytesToBeDecrypted = Convert.FromBase64String(fixedbase64);

            using (Aes encryptor = Aes.Create())
            {
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(Key, Salt);
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);

                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytesToBeDecrypted, 0, bytesToBeDecrypted.Length);
                        cs.Close();
                    }

                    RtnString = System.Text.Encoding.Unicode.GetString(ms.ToArray());
                }
            }

            return RtnString;
        }

        /// <summary>
        /// Synchronous login that blocks until the reply arrives. It returns true only if the
        /// server body deserializes to true; any exception, including a network error, bad base64
        /// or a non-boolean payload, gives false.
        /// </summary>
        public static bool Authenticate(string UserID, string PWD)
        {
            string tmeUser = string.Empty;
            string tmePWD = string.Empty;
            tmeUser = SharedGlobals.Encrypt(UserID, "KEY_PLACEHOLDER"); // encode the User ID
            tmePWD = SharedGlobals.Encrypt(PWD, "KEY_PLACEHOLDER"); // encode the Password
            bool auth = false;
            WebRequest request =
         WebRequest.Create(
         string.Format("http://mobi.vendor.example:7077/mobi/Auth/{0}/{1}/{2}/{3}", tmeUser, tmePWD, ProductName, MakeSIG()));
            request.ContentType = "application/json";
            request.Method = "GET";

            try
            {
                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    // A non-OK status is only logged; the body is still read and parsed after it.
                    if (response.StatusCode != HttpStatusCode.OK)
                        Console.Out.WriteLine("Error fetching data. Server returned status code: {0}", response.StatusCode);
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        var content = reader.ReadToEnd();
                        if (string.IsNullOrWhiteSpace(content)) { Console.Out.WriteLine("Response contained empty body..."); }
                        else { Console.Out.WriteLine("Response Body: \r\n {0}", content); }

                        // Strips quote and backslash characters so a JSON-quoted string becomes
                        // bare base64 before it is decoded.
                        content = content.Replace("\"", "");
                        content = content.Replace("\\", "");
                        // process
                        MemoryStream sr = new MemoryStream(System.Convert.FromBase64String(content));
                        // The binder admits only System.Boolean, so any other serialized type
                        // throws, and the catch below turns that into false.
                        auth = (Boolean)new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new BooleanOnlyBinder() }.Deserialize(sr);

                    }
                }
                return auth;
            }
            catch (Exception ex)
            {
                auth = false;
                Console.Out.WriteLine(ex.Message);
                return auth;
            }
        }

        /// <summary>
        /// Async twin of Authenticate that returns 1 for success and 0 for a false reply or any
        /// exception. It does not check the status code, and it reads the body synchronously after
        /// the awaited response.
        /// </summary>
        public static async Task<int> AS_Authenticate(string UserID, string PWD)
        {
            string tmeUser = string.Empty;
            string tmePWD = string.Empty;
            tmeUser = SharedGlobals.Encrypt(UserID, "KEY_PLACEHOLDER"); // encode the User ID
            tmePWD = SharedGlobals.Encrypt(PWD, "KEY_PLACEHOLDER"); // encode the Password
            int auth = 0;
            WebRequest request =
         WebRequest.Create(
         string.Format("http://mobi.vendor.example:7077/mobi/Auth/{0}/{1}/{2}/{3}", tmeUser, tmePWD, ProductName, MakeSIG()));
            request.ContentType = "application/json";
            request.Method = "GET";

            try
            {
                using (StreamReader reader = new StreamReader((await request.GetResponseAsync()).GetResponseStream()))
                {
                    var content = reader.ReadToEnd();
                    if (string.IsNullOrWhiteSpace(content)) { Console.Out.WriteLine("Response contained empty body..."); }
                    else { Console.Out.WriteLine("Response Body: \r\n {0}", content); }

                    content = content.Replace("\"", "");
                    content = content.Replace("\\", "");
                    // process
                    MemoryStream sr = new MemoryStream(System.Convert.FromBase64String(content));
                    // The same boolean-only deserialization as Authenticate, with the result
                    // mapped to 1 or 0.
                    if ((Boolean)new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new BooleanOnlyBinder() }.Deserialize(sr)) { auth = 1; } else { auth = 0; }

                }
                return auth;
            }
            catch (Exception ex)
            {
                auth = 0;
                Console.Out.WriteLine(ex.Message);
                return auth;
            }
        }


    }

    // only lets the authentication answer be read back as a boolean
    internal sealed class BooleanOnlyBinder : SerializationBinder
    {
        /// <summary>
        /// Checks only the type name against System.Boolean's full name and ignores the assembly
        /// name. Any other type throws, which stops the formatter from building that object.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(bool).FullName)
            {
                return typeof(bool);
            }
            throw new SerializationException("Unexpected type in authentication response.");
        }
    }

    //-----------\\
    // this should not have to be changed but you could set up seperate Tool Box Items on here if needed
    public class ToolBoxItem
    {
        private byte[] _imagedata;
        private string _description;
        private string _itemnum;
        private int _count;

        /// <summary>
        /// Stores the values as given, with no checks; the list cell passes the item number, the
        /// description, the raw image bytes (which can be null when the row has no image) and a
        /// starting count of 1.
        /// </summary>
        public ToolBoxItem(string ItemNum, string Description, byte[] ImageData, int Count)
        {
            _count = Count;
            _description = Description;
            _imagedata = ImageData;
            _itemnum = ItemNum;
        }

        public byte[] ImageData
        {
            get { return _imagedata; }
            set { _imagedata = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        public string ItemNum
        {
            get { return _itemnum; }
            set { _itemnum = value; }
        }
        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }
        /// <summary>
        /// Adds QTY to the count with no bounds check. The list cell calls it with 1 when the item
        /// number is already a key in MyToolBox, then removes and re-adds the same object under
        /// that key.
        /// </summary>
        public void UpdateCount(int QTY)
        {
            _count = _count + QTY;
        }
    }
	//-----------\\
}
