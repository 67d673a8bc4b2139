/*
 * Gathers the app's data access: profile and reservation rows in a local SQLite file, blocking
 * requests to remote pages whose text replies are searched for marker strings, and password
 * hashing plus symmetric encryption. Each database method opens its own connection to the same
 * file, runs one or two statements and closes it again, and most of them turn errors into a
 * default result instead of throwing. Several methods read the signed-in user from
 * LoginActivity.loggedinUser, so it has to be set before they run. checkDatabase must have created
 * the tables before any query works. The remote methods return an array, a string, a flag or null
 * depending on markers found in each reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Web;
using System.Security.Cryptography;
using Mono.Data.Sqlite;

namespace TelleTia.Android
{
    /// <summary>
    /// Apart from the empty constructor, every member is static, so callers use GetData.member
    /// without creating an instance.
    /// </summary>
    public class GetData
    {
        public GetData()
        {

        }

        #region SQLITE
        /// <summary>
        /// Reads the phonenumber column of the first Profile row whose username equals
        /// LoginActivity.loggedinUser. A NULL column becomes an empty string because DBNull
        /// converts to "", and any exception during the query or read also yields an empty string.
        /// </summary>
        public static string getNumber()
        {
            string phone = string.Empty;
            // The database lives in the app's personal folder, and every method here builds this
            // same path. Renaming the file means changing each copy.
            string dbName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "telletia.db3");
            SqliteConnection conn;
            conn = new SqliteConnection("Data Source=" + dbName);
            conn.Open();
            using (var command = conn.CreateCommand())
            {

                command.CommandText = "SELECT * FROM Profile where username = @username";
                command.Parameters.AddWithValue("@username", LoginActivity.loggedinUser);
                try
                {
                    SqliteDataReader reader = command.ExecuteReader();
                    // Only the first matching row is used. Profile has no unique constraint on
                    // username, so any later duplicates are ignored.
                    reader.Read();
                    phone = reader["phonenumber"].ToString();
                    reader.Close();
                }
                catch (Exception ex)
                {
                    phone = string.Empty;
                }
            }
            conn.Close();
            return phone;
        }
        /// <summary>
        /// Runs the same lookup as getNumber but returns the username column itself. On success the
        /// result therefore equals LoginActivity.loggedinUser, and on failure it is an empty
        /// string.
        /// </summary>
        public static string getName()
        {
            string name = string.Empty;
            string dbName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "telletia.db3");
            SqliteConnection conn;
            conn = new SqliteConnection("Data Source=" + dbName);
            conn.Open();
            using (var command = conn.CreateCommand())
            {

                command.CommandText = "SELECT * FROM Profile where username = @username";
                command.Parameters.AddWithValue("@username", LoginActivity.loggedinUser);
                try
                {
                    SqliteDataReader reader = command.ExecuteReader();
                    reader.Read();
                    name = reader["username"].ToString();
                    reader.Close();
                }
                catch (Exception ex)
                {
                    name = string.Empty;
                }
            }
            conn.Close();
            return name;
        }
        /// <summary>
        /// Returns true only when the current user's cardnumber is non-empty. createProfile never
        /// writes cardnumber, so a fresh profile holds NULL, which converts to "" and gives false.
        /// Errors also give false.
        /// </summary>
        public static bool doesHaveCard()
        {
            string dbName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "telletia.db3");
            SqliteConnection conn;
            conn = new SqliteConnection("Data Source=" + dbName);
            conn.Open();
            using (var command = conn.CreateCommand())
            {

                command.CommandText = "SELECT * FROM Profile where username = @username";
                command.Parameters.AddWithValue("@username", LoginActivity.loggedinUser);
                try
                {
                    SqliteDataReader reader = command.ExecuteReader();
                    reader.Read();
                    string cardnumber = reader["cardnumber"].ToString();
                    if (cardnumber.Length > 0)
                    {
                        // Each return path closes the connection itself, because the using block
                        // disposes only the command and not the connection.
                        conn.Close();
                        return true;
                    }
                    else
                    {
                        conn.Close();
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    conn.Close();
                    return false;
                }
            }
        }
        /// <summary>
        /// Compares a typed password with the current user's stored value through passwordMatches,
        /// which accepts both the salted-hash format and older encrypted values. A missing row or
        /// any exception gives false.
        /// </summary>
        public static bool checkPassword(string password)
        {
            string dbName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "telletia.db3");
            SqliteConnection conn;
            conn = new SqliteConnection("Data Source=" + dbName);
            conn.Open();
            using (var command = conn.CreateCommand())
            {

                command.CommandText = "SELECT * FROM Profile where username = @username";
                command.Parameters.AddWithValue("@username", LoginActivity.loggedinUser);
                try
                {
                    SqliteDataReader reader = command.ExecuteReader();
                    reader.Read();
                    if (GetData.passwordMatches(password, reader["password"].ToString()))
                    {
                        conn.Close();
                        return true;
                    }
                    else
                    {
                        conn.Close();
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    conn.Close();
                    return false;
                }
            }
        }
        /// <summary>
        /// Flags the given user for automatic login and clears the flag on every other profile,
        /// which leaves at most one 'True' row for autoLoginUser to find. The two updates run in
        /// order on one connection without a transaction, and exceptions are not caught here.
        /// </summary>
        public static void autoLoginOn(string username)
        {
            string dbName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "telletia.db3");
            SqliteConnection conn;
            conn = new SqliteConnection("Data Source=" + dbName);
            conn.Open();
            // The flag is stored as the text 'True' or 'False' although the column is declared
            // bit. SQLite keeps such text as given, and autoLoginUser compares against the same
            // text.
            string[] commands = { @"UPDATE Profile set autologin = 'True' where username = @username", @"UPDATE Profile set autologin = 'False' where username <> @username" };
            foreach (string cmd in commands)
            {
                using (var command = conn.CreateCommand())
                {
                    command.CommandText = cmd;
                    command.Parameters.AddWithValue("@username", username);
                    command.ExecuteNonQuery();
                }
            }
            conn.Close();
        }
        /// <summary>
        /// Clears the flag only for this user, leaving every other profile's flag unchanged. Errors
        /// are swallowed.
        /// </summary>
        public static void autoLoginOff(string username)
        {
            string dbName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "telletia.db3");
            SqliteConnection conn;
            conn = new SqliteConnection("Data Source=" + dbName);
            conn.Open();
            using (var command = conn.CreateCommand())
            {
                command.CommandText = @"UPDATE Profile set autologin = 'False' where username = @username";
                try
                {
                    command.Parameters.AddWithValue("@username", username);
                    command.ExecuteNonQuery();
                    conn.Close();
                }
                catch (Exception ex)
                {
                    conn.Close();
                }
            }
        }
        /// <summary>
        /// Returns the username of the first profile flagged 'True', or null when no profile is
        /// flagged or the query fails. The filter spells the column autoLogin while the schema
        /// declares autologin; SQLite matches column names without regard to case.
        /// </summary>
        public static string autoLoginUser()
        {
            string dbName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "telletia.db3");
            SqliteConnection conn;
            conn = new SqliteConnection("Data Source=" + dbName);
            conn.Open();
            using (var command = conn.CreateCommand())
            {
                command.CommandText = "SELECT * FROM Profile where autoLogin = 'True'";
                try
                {
                    SqliteDataReader reader = command.ExecuteReader();
                    if (reader.Read())
                    {
                        string username = reader["username"].ToString();
                        conn.Close();
                        return username;
                    }
                    else
                    {
                        conn.Close();
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    conn.Close();
                    return null;
                }
            }
        }
        /// <summary>
        /// Replaces the stored password with a fresh salted hash. A new random salt is drawn on
        /// every call, so the stored text changes even when the password stays the same. An unknown
        /// username updates no row and raises no error.
        /// </summary>
        public static void updatePassword(string username, string password)
        {
            string dbName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "telletia.db3");
            SqliteConnection conn;
            conn = new SqliteConnection("Data Source=" + dbName);
            conn.Open();
            using (var command = conn.CreateCommand())
            {
                command.CommandText = @"UPDATE Profile set password = @password where username = @username";
                try
                {
                    command.Parameters.AddWithValue("@password", GetData.hashPassword(password));
                    command.Parameters.AddWithValue("@username", username);
                    command.ExecuteNonQuery();
                    conn.Close();
                }
                catch (Exception ex)
                {
                    conn.Close();
                }
            }
        }
        /// <summary>
        /// Creates the database file with its Reservations and Profile tables only when the file is
        /// missing. An existing file is left as it is, so a schema change here does not reach
        /// installs that already have the file.
        /// </summary>
        public static void checkDatabase()
        {
            string dbName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "telletia.db3");
            bool exists = System.IO.File.Exists(dbName);
            if (!exists)
            {
                SqliteConnection.CreateFile(dbName);
                SqliteConnection conn = new SqliteConnection("Data Source=" + dbName);
                string[] sqldatabase = { @"CREATE TABLE [Reservations]([RID] [int], [name] [varchar](50), [phone] [varchar](20), [PUAddress] [varchar](250), [PUTime] [datetime], [DOAddress] [varchar](250))", @"CREATE TABLE [Profile]([CID] [int],[username] [varchar](50), [password] [varchar](50), [email] [varchar](250), [phonenumber] [varchar](50), [name] [varchar](50), [cardnumber] [varchar](250), [cvv] [varchar](10), [expdate] [varchar](10), [autologin] [bit], [language] [varchar](50))" };
                conn.Open();
                foreach (string sql in sqldatabase)
                {
                    using (var command = conn.CreateCommand())
                    {
                        command.CommandText = sql;
                        command.ExecuteNonQuery();
                    }
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Inserts a profile with a hashed password, leaving CID, name, the card fields and
        /// autologin NULL. Nothing enforces unique usernames, so callers that need one row per user
        /// should ask profileCreated first. Any failure is swallowed.
        /// </summary>
        public static void createProfile(string username, string password, string email, string phone, string language)
        {
            string dbName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "telletia.db3");
            SqliteConnection conn;
            conn = new SqliteConnection("Data Source=" + dbName);
            conn.Open();
            using (var command = conn.CreateCommand())
            {
                command.CommandText = "INSERT Into Profile (username, password, email, phonenumber, language) VALUES (@username, @password, @email, @phonenumber, @lang)";
                try
                {
                    command.Parameters.AddWithValue("@username", username);
                    command.Parameters.AddWithValue("@password", GetData.hashPassword(password));
                    command.Parameters.AddWithValue("@email", email);
                    command.Parameters.AddWithValue("@phonenumber", phone);
                    command.Parameters.AddWithValue("@lang", language);
                    command.ExecuteNonQuery();
                    conn.Close();
                }
                catch (Exception ex)
                {
                    conn.Close();
                }
                conn.Close();
            }
        }

        /// <summary>
        /// Returns true when at least one Profile row has this username. A query failure also
        /// reports false, the same as an absent user.
        /// </summary>
        public static bool profileCreated(string username)
        {
            string dbName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "telletia.db3");
            SqliteConnection conn;
            conn = new SqliteConnection("Data Source=" + dbName);
            conn.Open();
            using (var command = conn.CreateCommand())
            {
                command.CommandText = "SELECT * From Profile where username = @username";
                try
                {
                    command.Parameters.AddWithValue("@username", username);
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            conn.Close();
                            return true;
                        }
                        else
                        {
                            conn.Close();
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    conn.Close();
                    return false;
                }
            }
        }
        #endregion
        #region LANGUAGE
        /// <summary>
        /// Returns the stored language text for the user, falling back to "english" on any
        /// exception. A NULL language converts to an empty string rather than to the fallback.
        /// </summary>
        public static string returnLang(string username)
        {
            string dbName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "telletia.db3");
            SqliteConnection conn;
            conn = new SqliteConnection("Data Source=" + dbName);
            conn.Open();
            using (var command = conn.CreateCommand())
            {
                command.CommandText = "SELECT * From Profile where username = @username";
                try
                {
                    command.Parameters.AddWithValue("@username", username);
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        reader.Read();
                        string language = reader["language"].ToString();
                        conn.Close();
                        return language;
                    }
                }
                catch (Exception ex)
                {
                    conn.Close();
                    return "english";
                }
            }
        }

        /// <summary>
        /// Takes the language before the username, the reverse of createProfile's order. Swapped
        /// arguments raise no error.
        /// </summary>
        public static void updateLang(string language, string username)
        {
            string dbName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "telletia.db3");
            SqliteConnection conn;
            conn = new SqliteConnection("Data Source=" + dbName);
            conn.Open();
            using (var command = conn.CreateCommand())
            {
                command.CommandText = @"UPDATE Profile set language = @lang where username = @username";
                try
                {
                    command.Parameters.AddWithValue("@lang", language);
                    command.Parameters.AddWithValue("@username", username);
                    command.ExecuteNonQuery();
                    conn.Close();
                }
                catch (Exception ex)
                {
                    conn.Close();
                }
            }
        }
        #endregion
        #region autocomplete
        /// <summary>
        /// Lists distinct pickup addresses from earlier reservations for autocomplete, ordered by
        /// descending RID.
        /// </summary>
        public static string[] previousAddress()
        {
            List<string> resultList = new List<string>();
            string dbName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "telletia.db3");
            SqliteConnection conn;
            conn = new SqliteConnection("Data Source=" + dbName);
            conn.Open();
            using (var command = conn.CreateCommand())
            {
                command.CommandText = "SELECT DISTINCT PUAddress FROM Reservations order by RID desc";
                try
                {
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            resultList.Add(reader["PUAddress"].ToString());
                        }
                    }
                    conn.Close();
                    return resultList.ToArray();
                }
                catch (Exception ex)
                {
                    var myList = new string[] { "test", "test2" };
                    return myList;
                }
            }
        }
        /// <summary>
        /// Works like previousAddress for drop-off addresses. The &lt;&gt; '' filter drops empty
        /// strings and, since a comparison with NULL is never true in SQL, NULL addresses as well.
        /// </summary>
        public static string[] previousToAddress()
        {
            List<string> resultList = new List<string>();
            string dbName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "telletia.db3");
            SqliteConnection conn;
            conn = new SqliteConnection("Data Source=" + dbName);
            conn.Open();
            using (var command = conn.CreateCommand())
            {
                command.CommandText = "SELECT DISTINCT DOAddress FROM Reservations where DOAddress <> '' order by RID desc";
                try
                {
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            resultList.Add(reader["DOAddress"].ToString());
                        }
                    }
                    conn.Close();
                    return resultList.ToArray();
                }
                catch (Exception ex)
                {
                    var myList = new string[] { "test", "test2" };
                    return myList;
                }
            }
        }
        #endregion
        #region vehicleTypes
        /// <summary>
        /// Fetches a comma-separated list of vehicle types with a blocking GET. A reply such as
        /// "Sedan,Van" becomes ["Sedan", "Van"], with any surrounding spaces kept in the entries. A
        /// reply containing "Failed" anywhere gives null, and network errors are not caught here.
        /// </summary>
        public static string[] vehicleTypes()
        {
            WebRequest request;
            WebResponse response;
            StreamReader reader;
            StringBuilder sb = new StringBuilder();

            string url = @"https://connect.example/vehicles.aspx?";

            sb.Append(url);

            request = WebRequest.Create(sb.ToString());
            response = request.GetResponse();
            Stream stream = response.GetResponseStream();
            reader = new StreamReader(stream);
            string responseData = reader.ReadToEnd();
            reader.Close();
            response.Close();

            if (responseData.Contains("Failed"))
            {
                return null;
            }

            return responseData.Split(',');
        }
        #endregion
        #region encrypt
        /// <summary>
        /// Source for the key material below. Static field initializers run in textual order, so
        /// TempBytes must stay declared above the fields that slice it; otherwise those
        /// initializers would read null and the type would fail to initialize.
        /// </summary>
        public static byte[] TempBytes = new byte[100];

        /// <summary>
        /// The pass phrase, salt and IV are fixed slices of TempBytes. Changing the array, the
        /// offsets, passwordIterations or keySize changes the derived key, after which earlier
        /// Encrypt output, including older stored passwords, no longer decrypts or matches.
        /// </summary>
        public static string passPhrase = Encoding.UTF8.GetString(TempBytes, 14, 25) + Encoding.UTF8.GetString(TempBytes, 4, 14);
        public static byte[] saltValueBytes = Encoding.ASCII.GetBytes(Encoding.UTF8.GetString(TempBytes, 57, 25) + Encoding.UTF8.GetString(TempBytes, 29, 8));
        public static int passwordIterations = 1000;
        /// <summary>
        /// Sixteen bytes, matching the 128-bit block of a default RijndaelManaged instance.
        /// </summary>
        public static byte[] initVectorBytes = Encoding.ASCII.GetBytes(Encoding.UTF8.GetString(TempBytes, 63, 16));
        /// <summary>
        /// Given in bits. Encrypt and Decrypt take keySize / 8 = 32 bytes from PBKDF2, which gives
        /// a 256-bit key.
        /// </summary>
        public static int keySize = 256;

        /// <summary>
        /// Derives the key with PBKDF2, encrypts the UTF-8 bytes in CBC mode with PKCS7 padding,
        /// then Base64-encodes and URL-encodes the result so it can go straight into a query
        /// string. Null or empty input, and any exception, give an empty string. With a fixed key
        /// and IV the same input always gives the same output, and passwordMatches relies on this
        /// for older stored values.
        /// </summary>
        public static string Encrypt(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
                return string.Empty;

            try
            {
                byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

                Rfc2898DeriveBytes password = new Rfc2898DeriveBytes(passPhrase, saltValueBytes, passwordIterations);
                byte[] keyBytes = password.GetBytes(keySize / 8);

                var symmetricKey = new RijndaelManaged();
                symmetricKey.Mode = CipherMode.CBC;
                symmetricKey.Padding = PaddingMode.PKCS7;
                ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                // FlushFinalBlock writes the padded last block, so reading memoryStream before it
                // would miss that block. A 5-byte input pads to 16 bytes, and a 16-byte input pads
                // to 32.
                cryptoStream.FlushFinalBlock();
                byte[] cipherTextBytes = memoryStream.ToArray();

                memoryStream.Flush();
                cryptoStream.Flush();

                memoryStream.Close();
                cryptoStream.Close();

                password.Reset();
                // Base64 may contain '+', '/' and '=', which UrlEncode turns into %-escapes.
                // Decrypt undoes this with UrlDecode before decoding.
                return HttpUtility.UrlEncode(Convert.ToBase64String(cipherTextBytes));
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Reverses Encrypt: URL-decode, Base64-decode, then decrypt with the same derived key and
        /// IV. Malformed Base64, a wrong key or bad padding all end in the catch and return an
        /// empty string, the same result as empty input.
        /// </summary>
        public static string Decrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
                return string.Empty;

            try
            {
                cipherText = HttpUtility.UrlDecode(cipherText);
                byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

                Rfc2898DeriveBytes password = new Rfc2898DeriveBytes(passPhrase, saltValueBytes, passwordIterations);
                byte[] keyBytes = password.GetBytes(keySize / 8);

                var symmetricKey = new RijndaelManaged();
                symmetricKey.Mode = CipherMode.CBC;
                symmetricKey.Padding = PaddingMode.PKCS7;
                ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

                MemoryStream memoryStream = new MemoryStream(cipherTextBytes);
                CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
                // PKCS7 adds between 1 and 16 bytes, so the ciphertext is always longer than the
                // plaintext and a buffer of the ciphertext's length is large enough.
                // decryptedByteCount marks how much of the buffer holds the text.
                byte[] plainTextBytes = new byte[cipherTextBytes.Length];

                int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                memoryStream.Flush();
                cryptoStream.Flush();
                memoryStream.Close();
                cryptoStream.Close();

                password.Reset();
                return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
            }
            catch
            {
                return string.Empty;
            }
        }

        // The password kept on the device is a salted hash: the salt and the hash, in Base64, joined by ':'.
        public static int hashIterations = 10000;

        /// <summary>
        /// Produces the stored format from a 16-byte random salt and a 32-byte PBKDF2 hash computed
        /// with hashIterations rounds, each Base64-encoded. The lengths add up to 24 + 1 + 44, a
        /// 69-character value.
        /// </summary>
        public static string hashPassword(string password)
        {
            byte[] salt = new byte[16];
            using (var random = new RNGCryptoServiceProvider())
                random.GetBytes(salt);
            return Convert.ToBase64String(salt) + ":" + hashWithSalt(password, salt);
        }

        /// <summary>
        /// Used both for hashing and for checking, so both paths share the same iteration count and
        /// output length. Changing hashIterations makes every existing hash fail to match.
        /// </summary>
        static string hashWithSalt(string password, byte[] salt)
        {
            using (var hash = new Rfc2898DeriveBytes(password, salt, hashIterations))
                return Convert.ToBase64String(hash.GetBytes(32));
        }

        // A value without ':' was kept encrypted by an earlier version of the app.
        public static bool passwordMatches(string password, string stored)
        {
            // Base64 never contains ':', and Encrypt's URL-encoded output has none either, so a
            // colon tells the two formats apart and the first colon separates the salt from the
            // hash.
            int colon = stored.IndexOf(':');
            if (colon < 0)
                return Encrypt(password) == stored;
            // The salt is recovered from the stored text and rehashed with the candidate password.
            // Equal Base64 strings mean equal hash bytes.
            byte[] salt = Convert.FromBase64String(stored.Substring(0, colon));
            return hashWithSalt(password, salt) == stored.Substring(colon + 1);
        }
        #endregion
        #region FaceID
        /// <summary>
        /// Sends the cab number, reservation id and current user as query parameters. Returns the
        /// text between "ID:" and ":ID" in the reply, or null when the reply has no "ID:". Request
        /// errors propagate to the caller.
        /// </summary>
        public static string getFaceID(string cabNumber, string rid)
        {
            WebRequest request;
            WebResponse response;
            StreamReader reader;

            StringBuilder sb = new StringBuilder();

            string url = @"https://connect.example/facecard.aspx?";

            sb.Append(url);
            sb.Append("C=" + cabNumber);
            sb.Append("&R=" + rid);
            sb.Append("&U=" + LoginActivity.loggedinUser);

            request = WebRequest.Create(sb.ToString());
            response = request.GetResponse();
            Stream stream = response.GetResponseStream();
            reader = new StreamReader(stream);
            string responseData = reader.ReadToEnd();
            reader.Close();
            response.Close();
            if (responseData.Contains("ID:"))
            {
                return getData(responseData, "ID:", ":ID");
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region getRecentOrder
        /// <summary>
        /// Asks for the current user's recent order and returns the text framed by "RD:" and ":RD",
        /// or null if the reply lacks "RD:".
        /// </summary>
        public static string getRecentOrder()
        {
            WebRequest request;
            WebResponse response;
            StreamReader reader;

            StringBuilder sb = new StringBuilder();

            string url = @"https://connect.example/recentorder.aspx?";

            sb.Append(url);
            sb.Append("u=" + LoginActivity.loggedinUser);

            request = WebRequest.Create(sb.ToString());
            response = request.GetResponse();
            Stream stream = response.GetResponseStream();
            reader = new StreamReader(stream);
            string responseData = reader.ReadToEnd();
            reader.Close();
            response.Close();
            if (responseData.Contains("RD:"))
            {
                return getData(responseData, "RD:", ":RD");
            }
            else
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Returns the text between the first startCode and the first endCode. The +3 and -3 assume
        /// both codes are three characters long, as every caller's are, and the end code must come
        /// after the start code. Example: "xxID:42:ID" gives fromStart "ID:42:ID" (8) and fromEnd
        /// ":ID" (3), so Substring(5, 8 - 3 - 3 = 2) returns "42". If endCode is absent, IndexOf
        /// gives -1 and Substring throws.
        /// </summary>
        public static string getData(string response, string startCode, string endCode)
        {
            string fromStart = response.Substring(response.IndexOf(startCode));
            string fromEnd = response.Substring(response.IndexOf(endCode));
            return response.Substring(response.IndexOf(startCode) + 3, fromStart.Length - 3 - fromEnd.Length);
        }

        #region UsaePay

        /// <summary>
        /// Encrypts the card details as "number,expdate,cvv" and sends them with a fixed A=500,
        /// zero coordinates, the current user and a fresh GUID on each call. Returns true only when
        /// the reply contains "A:". Request errors are not caught here.
        /// </summary>
        public static bool checkValidity(string ccNumber, string cvv, string expdate)
        {
            WebRequest request;
            WebResponse response;
            StreamReader reader;
        

            // Encrypt's output is already URL-encoded, so it is appended to the query without
            // further escaping.
            string cardData = Encrypt(ccNumber + "," + expdate + "," + cvv );

            StringBuilder sb = new StringBuilder();
            string guid = Guid.NewGuid().ToString();

            string url = @"https://payments.example/vip-a.aspx?";

            sb.Append(url);

            sb.Append("N=" + cardData);
            sb.Append("&A=500");
            sb.Append("&lat=0.00");
            sb.Append("&lng=0.00");
            sb.Append("&tu=" + LoginActivity.loggedinUser);
            sb.Append("&U=" + guid);

            request = WebRequest.Create(sb.ToString());
            response = request.GetResponse();
            Stream stream = response.GetResponseStream();
            reader = new StreamReader(stream);
            string responseData = reader.ReadToEnd();
            reader.Close();
            response.Close();

            if (responseData.Contains("A:"))
            {
                return true;
            }
            return false;
        }

        #endregion
        #region CodeResults

        /// <summary>
        /// Submits a promotion code for the current user and returns the reply text unparsed,
        /// leaving its interpretation to the caller.
        /// </summary>
        public static string codeResults(string promotionCode)
        {

            WebRequest request;
            WebResponse response;
            StreamReader reader;
            StringBuilder sb = new StringBuilder();

            string url = @"https://connect.example/promotion.aspx?";

            sb.Append(url);
            sb.Append("P=" + promotionCode);
            sb.Append("&U=" + LoginActivity.loggedinUser);

            request = WebRequest.Create(sb.ToString());
            response = request.GetResponse();
            Stream stream = response.GetResponseStream();
            reader = new StreamReader(stream);
            string responseData = reader.ReadToEnd();
            reader.Close();
            response.Close();
            return responseData;
        }
        #endregion

        /// <summary>
        /// Rounds dt up to the next multiple of d counted from DateTime.MinValue; adding d - 1
        /// before the truncating division is what makes it round up. 10:07 with d = 15 minutes
        /// gives 10:15, and 10:15 stays 10:15. A zero d throws DivideByZeroException, and the
        /// result's Kind is Unspecified whatever dt's Kind was.
        /// </summary>
        public static DateTime RoundUp(DateTime dt, TimeSpan d)
        {
            return new DateTime((dt.Ticks + d.Ticks - 1) / d.Ticks * d.Ticks);
        }
    }
}
