/*
 * Shared helpers for the pages: reading the signed-in user's id from the forms-authentication
 * name, loading users and diaries from SQL Server, and guarding pages by redirecting when a diary
 * id is not numeric, not allowed for the user, or in the wrong closed state. Each database helper
 * opens its own connection from the SQLServer connection string and closes it through using before
 * returning. The guards call UserID, which expects the "display name|id" format written at login,
 * and rely on Response.Redirect ending the request so nothing after a failed check runs. Fixed
 * label lists, the password hash and a per-session token live here too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Security.Cryptography;
using System.Text;
using System.Data.SqlClient;
using System.Configuration;

namespace Stavebni_Denik
{
    public static class Extensions
    {
        /// <summary>
        /// Read once when the class is first used; a missing SQLServer entry throws inside the type
        /// initializer, which makes every later use of Extensions throw
        /// TypeInitializationException.
        /// </summary>
        private static readonly string connectionString = ConfigurationManager.ConnectionStrings["SQLServer"].ConnectionString;

        public static readonly string[] Firms = new string[] { "Zhotovitel", "Investor", "Projektant", "Poddodavatel" };

        public static readonly string[] Participants = new string[] { "Stavbyvedoucí", "Stavební dozor", "Technický dozor stavebníka (investora)", "Autorský dozor", "Koordinátor BOZP", "Autorizovaný inspektor" };
        /// <summary>
        /// Repeats the first two entries of Participants, so renaming either label means changing
        /// both arrays.
        /// </summary>
        public static readonly string[] ParticipantsExtended = new string[] { "Stavbyvedoucí", "Stavební dozor" };                

        /// <summary>
        /// Concatenates password and salt, encodes them as UTF-8, hashes with SHA-256 and returns
        /// 64 lowercase hex characters; a null password or salt concatenates as an empty string,
        /// and the same inputs always give the same output.
        /// </summary>
        public static string HashPassword(this string password, string salt)
        {
            byte[] byteArray = new UTF8Encoding().GetBytes(password + salt);
            byte[] hash = new SHA256Managed().ComputeHash(byteArray);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// A random value kept in the user's session. The links that change a diary carry it, so that
        /// a link made by someone else changes nothing.
        /// </summary>
        public static string AntiForgeryToken()
        {
            // The token is created on the first call in a session and then reused; format "N"
            // gives 32 hex digits without hyphens.
            if (HttpContext.Current.Session["token"] == null)
                HttpContext.Current.Session["token"] = Guid.NewGuid().ToString("N");

            return (string)HttpContext.Current.Session["token"];
        }

        /// <summary>
        /// Takes the text after the last pipe, so "Ing. A B|42" yields 42 and a display name that
        /// itself contains a pipe still works; a name with no numeric last part, such as an empty
        /// one, makes int.Parse throw FormatException.
        /// </summary>
        public static int UserID()
        {
            return int.Parse(HttpContext.Current.User.Identity.Name.Split('|').Last());
        }

        /// <summary>
        /// Rebuilds the same display text the login page puts before the pipe, from the users row
        /// with this id; an unknown id returns an empty string.
        /// </summary>
        public static string UserName(this int userID)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand(@"
                    SELECT [first_name], [last_name], [degree_prefix], [degree_append]
                    FROM [users]
                    WHERE id = @id", connection))
                {
                    command.Parameters.AddWithValue("@id", userID);

                    connection.Open();

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                StringBuilder sb = new StringBuilder();

                                if (reader["degree_prefix"] != DBNull.Value) sb.Append(string.Format("{0} ", reader["degree_prefix"].ToString()));                                
                                sb.Append(string.Format("{0} {1}", reader["first_name"].ToString(), reader["last_name"].ToString()));
                                if (reader["degree_append"] != DBNull.Value) sb.Append(string.Format(", {0}", reader["degree_append"].ToString()));

                                // Only the first row is used, since it returns from inside the
                                // loop.
                                return sb.ToString();                                                                
                            }
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }

                    // Reached only if HasRows was true yet Read found no row; it gives every path
                    // a return value.
                    return string.Empty;
                }
            }
        }
        
        /// <summary>
        /// Fills the given diary in place using its ID and returns the same instance; when no row
        /// matches, the properties keep whatever values they had before.
        /// </summary>
        public static Diary LoadDiaryInfo(this Diary diary)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand(@"
                SELECT owner, created, closed, name, region, village, cadastral
                FROM diaries
                WHERE id = @id", connection))
                {
                    command.Parameters.AddWithValue("@id", diary.ID);

                    connection.Open();

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // These direct casts need every column to be non-null; a NULL
                                // arrives as DBNull and the cast throws InvalidCastException.
                                diary.OwnerID = (int)reader["owner"];
                                diary.Created = (DateTime)reader["created"];
                                diary.Closed = (bool)reader["closed"];
                                diary.Name = (string)reader["name"];
                                diary.Region = (string)reader["region"];
                                diary.Village = (string)reader["village"];
                                diary.Cadastral = (string)reader["cadastral"];
                            }
                        }
                    }
                }
            }

            return diary;
        }
        
        /// <summary>
        /// Appends every detail row of the diary to the given list without clearing it, so calling
        /// it twice on one list adds each row twice; the same list is returned.
        /// </summary>
        public static List<DiaryDetail> LoadDiaryDetails(this List<DiaryDetail> list, int diaryID)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand(@"
                SELECT [id], [diary_id], [initial], [changed], [datetime], [key], [value], [phone], [value_extended], [old_value], [old_phone], [old_value_extended]
                FROM [Diary_details]
                WHERE [diary_id] = @diary_id", connection))
                {
                    command.Parameters.AddWithValue("@diary_id", diaryID);

                    connection.Open();

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                DiaryDetail row = new DiaryDetail();
                                row.ID = (int)reader["id"];
                                row.DiaryID = (int)reader["diary_id"];
                                row.Initial = (bool)reader["initial"];
                                row.Changed = (bool)reader["changed"];
                                row.DateTime = (DateTime)reader["datetime"];
                                row.Key = (string)reader["key"];
                                row.Value = (string)reader["Value"];
                                // The optional columns become empty strings when NULL, while id,
                                // diary_id, initial, changed, datetime, key and value are cast
                                // directly and must not be NULL.
                                row.Phone = reader["phone"] == DBNull.Value ? string.Empty : (string)reader["phone"];
                                row.ValueExtended = reader["value_extended"] == DBNull.Value ? string.Empty : (string)reader["value_extended"];
                                row.OldValue = reader["old_value"] == DBNull.Value ? string.Empty : (string)reader["old_value"];
                                row.OldPhone = reader["old_phone"] == DBNull.Value ? string.Empty : (string)reader["old_phone"];
                                row.OldValueExtended = reader["old_value_extended"] == DBNull.Value ? string.Empty : (string)reader["old_value_extended"];

                                list.Add(row);
                            }
                        }
                    }
                }
            }

            return list;
        }
              
        /// <summary>
        /// Both the owner and the id are in the WHERE clause, so any returned row means the current
        /// user owns the diary; a missing diary and someone else's diary both give false.
        /// </summary>
        public static bool IsCurrentUserDiaryOwner(this int diaryID)
        {
            bool isOwner = false;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand(@"
                    SELECT owner
                    FROM diaries
                    WHERE owner = @owner AND id = @id", connection))
                {
                    // UserID throws if the current identity name has no numeric part after the
                    // pipe.
                    command.Parameters.AddWithValue("@owner", UserID());
                    command.Parameters.AddWithValue("@id", diaryID);
                    
                    connection.Open();

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            isOwner = true;
                        }
                    }
                }
            }

            return isOwner;                
        }
        
        /// <summary>
        /// Only a diary that exists and has closed = 1 returns a row, so a missing diary counts as
        /// not closed.
        /// </summary>
        public static bool IsDiaryClosed(this int diaryID)
        {
            bool isDiaryClosed = false;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand(@"
                    SELECT [closed]
                    FROM [Diaries]
                    WHERE [id] = @id AND [closed] = 1", connection))
                {
                    command.Parameters.AddWithValue("@id", diaryID);

                    connection.Open();

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            isDiaryClosed = true;
                        }
                    }
                }
            }

            return isDiaryClosed;
        }

        /// <summary>
        /// True when a users row with this id exists.
        /// </summary>
        public static bool UserExists(this int userID)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand(@"
                    SELECT [id]
                    FROM [users]
                    WHERE [id] = @id", connection))
                {
                    command.Parameters.AddWithValue("@id", userID);
                    
                    connection.Open();

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// A missing or non-numeric query-string value redirects at once; because Redirect ends the
        /// request, the ownership check never runs with the default id 0.
        /// </summary>
        public static int DiaryOwnerAuthorization(string queryStringName, string redirectUrl)
        {
            int id;

            if (!int.TryParse(HttpContext.Current.Request.QueryString[queryStringName], out id))
                HttpContext.Current.Response.Redirect(redirectUrl);

            if (!IsCurrentUserDiaryOwner(id))
                HttpContext.Current.Response.Redirect(redirectUrl);

            return id;
        }

        /// <summary>
        /// Same ownership guard for an id the caller already has; on success the id is returned
        /// unchanged.
        /// </summary>
        public static int DiaryOwnerAuthorization(int diaryID, string redirectUrl)
        {
            if (!IsCurrentUserDiaryOwner(diaryID))
                HttpContext.Current.Response.Redirect(redirectUrl);

            return diaryID;
        }
        
        /// <summary>
        /// Grants the owner edit rights on an open diary and read-only access on a closed one, and
        /// grants read-only access to users listed in Diary_views; anyone else is redirected.
        /// </summary>
        public static int DiaryPageAuthorization(string queryStringName, out bool isViewOnly, string redirectUrl)
        {
            int diary_id;

            if (!int.TryParse(HttpContext.Current.Request.QueryString[queryStringName], out diary_id))
                HttpContext.Current.Response.Redirect(redirectUrl);            
            
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                using (SqlCommand command = new SqlCommand(@"
                SELECT [Diaries].[id], [Diaries].[owner], [Diaries].[closed], [Diary_views].[user_id]
                FROM [Diaries]
                LEFT JOIN [Diary_views]
                ON [Diaries].[id] = [Diary_views].[diary_id]
                WHERE [Diaries].[id] = @diary_id", connection))
                {
                    command.Parameters.AddWithValue("@diary_id", diary_id);

                    connection.Open();

                    // The left join yields one row per viewer, or one row with NULL user_id when
                    // the diary has none; e.g. diary 7 owned by user 3 with viewers 5 and 9 gives
                    // two rows.
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            // Owner and closed are the same on every row, so the owner is decided
                            // on the first row; in the example user 3 is editable on row one,
                            // while user 9 fails row one and matches user_id on row two.
                            while (reader.Read())
                            {
                                // kontrola jestli je zarirzeni uzivatel vlastnikem deniku
                                if ((int)reader["owner"] == UserID())
                                {
                                    // zobrazit pohled na denik jako vlastnik (jen pro cteni nebo k editaci)
                                    if ((bool)reader["closed"])
                                    {
                                        // A closed diary is read-only even for its owner.
                                        isViewOnly = true;
                                        return diary_id;
                                    }
                                    else
                                    {
                                        isViewOnly = false;
                                        return diary_id;
                                    }
                                }
                                else
                                {
                                    // kontrola jestli je prirazen uzivatel ke zarizeni
                                    if (reader["user_id"] != DBNull.Value)
                                    {       
                                        // A non-owner passes only when some row's user_id equals
                                        // them, and such a user is always read-only.
                                        if ((int)reader["user_id"] == UserID())
                                        {
                                            isViewOnly = true;
                                            return diary_id;
                                        }
                                    }                                    
                                }
                            }
                        }
                        else
                        {
                            // No row means no diary with this id exists.
                            HttpContext.Current.Response.Redirect(redirectUrl);
                        }
                    }
                }
            }

            // Reached when no row matched the user; the out parameter must be assigned on every
            // path, and the return after Redirect exists for the compiler, since Redirect ends the
            // request.
            isViewOnly = true;
            HttpContext.Current.Response.Redirect(redirectUrl);
            return diary_id;
        }

        /// <summary>
        /// Sends the user away when the diary is closed; a missing diary counts as open and passes.
        /// </summary>
        public static void DiaryNotClosedAuthorization(this int diaryID, string redirectUrl)
        {
            if (IsDiaryClosed(diaryID))
                HttpContext.Current.Response.Redirect(redirectUrl);
        }

        /// <summary>
        /// Sends the user away unless the diary exists and is closed.
        /// </summary>
        public static void DiaryClosedAuthorization(this int diaryID, string redirectUrl)
        {
            if (!IsDiaryClosed(diaryID))
                HttpContext.Current.Response.Redirect(redirectUrl);
        }
        
        /// <summary>
        /// Message lookup for PDF errors by numeric key: 1 means the diary was not found, 2 a
        /// certificate error, 3 a failure while creating the PDF file.
        /// </summary>
        public static readonly List<KeyValuePair<int, string>> PDFErrorCodes = new List<KeyValuePair<int, string>>
        {
            new KeyValuePair<int, string>(1, "Stavební deník nenalezen."),
            new KeyValuePair<int, string>(2, "Chyba certifikátu."),
            new KeyValuePair<int, string>(3, "Chyba při tvorbě PDF souboru.")
        };
    }
}
