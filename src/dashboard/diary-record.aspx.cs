/*
 * Lets a diary's owner add a digitally signed construction record. Page_Load authorizes the
 * request, loads the diary and reads the date of its newest record into lastDiaryRecord.
 * SubmitDiaryRecord_Click then uses that date to refuse entries dated earlier. The click handler
 * validates the form and opens the uploaded certificate with the given password. It checks that
 * the certificate holds a private key and is inside its validity period, signs a SHA-1 hash of the
 * entry text with the RSA key, and inserts the text, signature, signer name and public key as one
 * row. Each validation failure sets an alert on the Message control and writes nothing.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Stavebni_Denik.Controls;

namespace Stavebni_Denik.dashboard {
    public partial class diary_record : System.Web.UI.Page {
        private readonly string connectionString = ConfigurationManager.ConnectionStrings["SQLServer"].ConnectionString;
        public Diary pageDiary;
        /// <summary>
        /// Stays null when the diary has no records. Page_Load runs before the click handler on a
        /// postback, so the handler sees the value read during that same request.
        /// </summary>
        public DateTime? lastDiaryRecord = null;

        protected void Page_Load(object sender, EventArgs e) {
            pageDiary = new Diary();
            pageDiary.ID = Extensions.DiaryOwnerAuthorization("id", "/dashboard/diaries.aspx");
            Extensions.DiaryNotClosedAuthorization(pageDiary.ID, "/dashboard/diaries.aspx");
            Extensions.LoadDiaryInfo(pageDiary);
            
            // Get last diary record
            using (SqlConnection con = new SqlConnection(connectionString)) {
                // TOP 1 with ORDER BY datetime DESC returns only the latest record's date; the
                // join to Diaries only restricts the rows to this diary's ID.
                using (SqlCommand cmd = new SqlCommand(@"
                SELECT TOP 1 [Diary_records].[datetime]
                FROM [Diary_records]
                INNER JOIN [Diaries]
                ON [Diary_records].[diary_id] = [Diaries].[id]
                WHERE [Diaries].[id] = @id
                ORDER BY [Diary_records].[datetime] DESC", con)) {
                    cmd.Parameters.AddWithValue("@id", pageDiary.ID);

                    con.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader()) {
                        if (reader.HasRows) {
                            while (reader.Read()) {
                                lastDiaryRecord = (DateTime)reader["datetime"];
                            }
                        }
                    }
                }
            }
        }

        protected void SubmitDiaryRecord_Click(object sender, EventArgs e) {
            if (String.IsNullOrWhiteSpace(DiaryRecord.Text)) {
                Message.Text = "Nevyplněn záznam o stavbě.";
                Message.Type = Message.TypeOption.Alert;
            } else if (DiaryDate.SelectedDate == DateTime.MinValue) {
                Message.Text = "Nevybráno datum.";
                Message.Type = Message.TypeOption.Alert;
            } else if (!DiaryCertificate.HasFile) {
                Message.Text = "Nevybrán certifikát k digitálnímu podpisu.";
                Message.Type = Message.TypeOption.Alert;
            } else if (string.IsNullOrEmpty(DiaryCertificatePass.Text)) {
                Message.Text = "Nezadáno heslo k privátnímu klíči.";
                Message.Type = Message.TypeOption.Alert;
            } else if (DiaryDate.SelectedDate.Date > DateTime.Today) {
                Message.Text = "Nelze vložit záznam s budoucím datem.";
                Message.Type = Message.TypeOption.Alert;
            } else {
                if (lastDiaryRecord != null) {
                    // The test is a strict less-than on dates: if the newest record is on the
                    // 10th, a new entry on the 10th passes and one on the 9th is refused. The
                    // early return skips all certificate work.
                    if (DiaryDate.SelectedDate.Date < ((DateTime)lastDiaryRecord).Date) {
                        Message.Text = "Nelze vložit záznam před existující záznam.";
                        Message.Type = Message.TypeOption.Alert;
                        return;
                    }
                }

                byte[] certificateBytes = null;
                using (System.IO.BinaryReader reader = new System.IO.BinaryReader(DiaryCertificate.PostedFile.InputStream)) {
                    // ContentLength gives the uploaded size, so the whole file is read into memory
                    // in one call.
                    certificateBytes = reader.ReadBytes(DiaryCertificate.PostedFile.ContentLength);
                }

                X509Certificate2 certificate;
                try {
                    // The password opens the key material in the uploaded bytes; a wrong password
                    // or unreadable data raises CryptographicException, which is reported below
                    // with the exception text.
                    certificate = new X509Certificate2(certificateBytes, DiaryCertificatePass.Text, X509KeyStorageFlags.PersistKeySet);
                } catch(CryptographicException ex) {
                    Message.Text = string.Format("Nepodařilo se načíst váš certifikát. <em>{0}</em>", ex.Message);
                    Message.Type = Message.TypeOption.Alert;
                    return;
                }
                if (!certificate.HasPrivateKey) {
                    Message.Text = "Certifikát neobsahuje soukromý klíč.";
                    Message.Type = Message.TypeOption.Alert;
                } else if (DateTime.Now < certificate.NotBefore) {
                    Message.Text = String.Format("Cerfitikát je platný od {0}.", certificate.NotBefore.ToString());
                    Message.Type = Message.TypeOption.Alert;
                } else if (DateTime.Now > certificate.NotAfter) {
                    Message.Text = String.Format("Certifikát je platný do {0}.", certificate.NotAfter.ToString());
                    Message.Type = Message.TypeOption.Alert;
                } else {
                    RSACryptoServiceProvider privateKey = certificate.PrivateKey as RSACryptoServiceProvider;
                    RSACryptoServiceProvider publicKey = certificate.PublicKey.Key as RSACryptoServiceProvider;

                    string hashAlgorithm = "SHA1";
                    byte[] dataToSign = Encoding.UTF8.GetBytes(DiaryRecord.Text);
                    SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();
                    byte[] hashedData = sha.ComputeHash(dataToSign);

                    // The formatter signs the precomputed hash using PKCS#1 v1.5. SetHashAlgorithm
                    // must name the same algorithm that produced hashedData, and the signature
                    // length equals the key size, for example 256 bytes for a 2048-bit key.
                    RSAPKCS1SignatureFormatter formatter = new RSAPKCS1SignatureFormatter(privateKey);
                    formatter.SetHashAlgorithm(hashAlgorithm);
                    byte[] signedHashValue = formatter.CreateSignature(hashedData);

                    // Only the public parameters are exported as XML, so the stored row lets the
                    // signature be checked against the stored text without the certificate or its
                    // private key.
                    string publicKeyXml = publicKey.ToXmlString(includePrivateParameters: false);

                    // The signer name is taken from the certificate subject, not from the user's
                    // account.
                    string signatureName = certificate.GetNameInfo(X509NameType.SimpleName, false);
                    
                    using (SqlConnection con = new SqlConnection(connectionString)) {
                        using (SqlCommand cmd = new SqlCommand(@"
                        INSERT INTO [Diary_records]
                            ([diary_id]
                            ,[datetime]
                            ,[posted]
                            ,[text]
                            ,[text_signed]
                            ,[signature_name]
                            ,[signature_key])
                        VALUES
                            (@diary_id
                            ,@datetime
                            ,@posted
                            ,@text
                            ,@text_signed
                            ,@signature_name
                            ,@signature_key)
                        ", con)) {
                            cmd.Parameters.AddWithValue("@diary_id", pageDiary.ID);
                            // The calendar's selection carries no time of day, while posted
                            // records the server time of the insert, so the two columns can differ
                            // by days.
                            cmd.Parameters.AddWithValue("@datetime", DiaryDate.SelectedDate);
                            cmd.Parameters.AddWithValue("@posted", DateTime.Now);
                            cmd.Parameters.AddWithValue("@text", DiaryRecord.Text);
                            cmd.Parameters.AddWithValue("@text_signed", signedHashValue);
                            cmd.Parameters.AddWithValue("@signature_name", signatureName);
                            cmd.Parameters.AddWithValue("@signature_key", publicKeyXml);

                            con.Open();
                            cmd.ExecuteNonQuery();
                        }
                    }
                    Message.Text = "Záznam do stavebního deníku byl vložen.";
                    Message.Type = Message.TypeOption.OK;
                }

            }
        }
    }
}
