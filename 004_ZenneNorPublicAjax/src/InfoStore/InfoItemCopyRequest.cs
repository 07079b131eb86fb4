/*
 * Copies a document into a folder under a new file name; the copy can be encrypted or decrypted
 * on the way (cryptoAction "Encrypt" or "Decrypt", with the key authentication in cryptoAuth).
 * The body holds the fields of the copy (at least its folder) and its file name.
 */
using System.Collections.Generic;
using JsonFx.Json;

namespace ZenneNor.Public.Ajax.InfoStore
{
    public class InfoItemCopyRequest : BaseRequest<InfoItemCopyResponse>
    {
        public string Id { get; set; }
        public string FolderID { get; set; }
        public InfoItem File { get; set; }
        public string FileName { get; set; }
        public string CryptoAction { get; set; }
        public string CryptoAuth { get; set; }
        public string PgpFormat { get; set; }
        public string TimeStamp { get; set; }

        /// <param name="id">The document to copy.</param>
        /// <param name="folderID">The folder holding the document.</param>
        /// <param name="file">The fields of the copy, e.g. its folder.</param>
        /// <param name="fileName">The file name of the copy.</param>
        /// <param name="cryptoAction">"Encrypt", "Decrypt" or null.</param>
        /// <param name="cryptoAuth">The key authentication for the crypto action.</param>
        /// <param name="pgpFormat">"True" to encrypt into the PGP inline format, else "False".</param>
        /// <param name="timestamp">The last timestamp of the document known to the client.</param>
        public InfoItemCopyRequest(string id, string folderID, InfoItem file, string fileName, string cryptoAction, string cryptoAuth, string pgpFormat, string timestamp)
        {
            Id = id;
            FolderID = folderID;
            File = file;
            FileName = fileName;
            CryptoAction = cryptoAction;
            CryptoAuth = cryptoAuth;
            PgpFormat = pgpFormat;
            TimeStamp = timestamp;
        }

        public override RequestMethod Method
        {
            get { return RequestMethod.Put; }
        }

        public override string RelativeURL
        {
            get { return "/ajax/infostore?action=copy"; }
        }

        public override List<Parameter> URLParameters
        {
            get
            {
                List<Parameter> parameters = new List<Parameter>();
                parameters.Add(new Parameter("id", Id));
                parameters.Add(new Parameter("folder", FolderID));
                parameters.Add(new Parameter("timestamp", TimeStamp));
                if (!string.IsNullOrEmpty(CryptoAction))
                {
                    parameters.Add(new Parameter("cryptoAction", CryptoAction));
                }
                if (!string.IsNullOrEmpty(CryptoAuth))
                {
                    parameters.Add(new Parameter("cryptoAuth", CryptoAuth));
                }
                if (!string.IsNullOrEmpty(PgpFormat))
                {
                    parameters.Add(new Parameter("pgpFormat", PgpFormat));
                }
                return parameters;
            }
        }

        public override string PutData
        {
            get
            {
                Dictionary<string, object> data = File != null
                    ? JsonReader.Deserialize<Dictionary<string, object>>(JsonWriter.Serialize(File))
                    : new Dictionary<string, object>();
                if (data == null)
                {
                    data = new Dictionary<string, object>();
                }
                data["filename"] = FileName;
                return JsonWriter.Serialize(data);
            }
        }
    }

    public class InfoItemCopyResponse : BaseResponse
    {
        /// <summary>
        /// The id of the copy.
        /// </summary>
        [JsonName("data")]
        public object Data { get; set; }
    }
}
