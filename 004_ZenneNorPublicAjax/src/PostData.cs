/*
 * Builds the parts of a multipart/form-data body as separate byte arrays. Each PostData entry
 * holds one part: its header lines, a blank line and its content; no boundary delimiters are
 * written here. The extension methods supply the CR LF endings used by every header and part. File
 * parts combine ASCII headers with the raw file bytes, while JSON and string parts are UTF-8
 * encoded as a whole.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;
using System;
using System.Web;

namespace ZenneNor.Public.Ajax
{
    public static class MultiPartFormDataExtension
    {
        public static void AppendLineCRLF(this StringBuilder builder, string s)
        {
            builder.Append(s);
            builder.AppendLineCRLF();
        }

        /// <summary>
        /// Static initializers run in text order, so CR and LF must stay above CRLF. If they were
        /// moved below it, CRLF would be built from two '\0' chars.
        /// </summary>
        public static readonly char CR = (char)0x0D;
        public static readonly char LF = (char)0x0A;
        public static readonly char[] CRLF = { CR, LF };
        public static readonly string STR_CRLF = new string(CRLF);

        /// <summary>
        /// Writes CR LF explicitly rather than Environment.NewLine, whose value differs by
        /// platform, because multipart header lines end in CR LF.
        /// </summary>
        public static void AppendLineCRLF(this StringBuilder builder)
        {
            builder.Append(CRLF);
        }
    }

    public class PostData : List<byte[]>
    {
        public void AddFile(string fileName)
        {
            AddFile(fileName, "file");
        }

        public void AddFile(string fileName, string contentDispositionName)
        {
            // Only the file-name part of the path is sent, URL-encoded as UTF-8, so the filename
            // stays ASCII for the ASCII header encoding below.
            String _encodedFilename = HttpUtility.UrlEncode(Path.GetFileName(fileName), Encoding.UTF8);

            StringBuilder _partHeader = new StringBuilder();
            _partHeader.AppendLineCRLF(string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"", contentDispositionName, _encodedFilename));
            _partHeader.AppendLineCRLF(string.Format("Content-Type: {0}", Tools.GetMimeType(fileName)));
            _partHeader.AppendLineCRLF();

            List<byte> _data = new List<byte>();
            _data.AddRange(Encoding.ASCII.GetBytes(_partHeader.ToString()));
            // The whole file is read into memory at once, and a missing or unreadable file throws
            // from File.ReadAllBytes.
            _data.AddRange(File.ReadAllBytes(fileName));
            _data.AddRange(Encoding.ASCII.GetBytes(MultiPartFormDataExtension.STR_CRLF));

            this.Add(_data.ToArray());
        }

        public void AddJSON(string json, string contentDispositionName)
        {
            StringBuilder _part = new StringBuilder();
            _part.AppendLineCRLF(string.Format("Content-Disposition: form-data; name=\"{0}\"", contentDispositionName));
            _part.AppendLineCRLF();
            // An extra CR LF follows the JSON line, so this part ends in two line breaks;
            // AddString writes only one.
            _part.AppendLineCRLF(json);
            _part.AppendLineCRLF();

            this.Add(Encoding.UTF8.GetBytes(_part.ToString()));
        }

        public void AddJSON(string json)
        {
            AddJSON(json, "json");
        }

        public void AddJSON(object value)
        {
            StringBuilder _data = new StringBuilder();
            _data.AppendLineCRLF("Content-Disposition: form-data; name=\"json\"");
            _data.AppendLineCRLF();
            // The writer appends straight into the same builder after the blank line, and this
            // overload always uses the part name json.
            JsonFx.Json.JsonWriter _writer = new JsonFx.Json.JsonWriter(_data);
            _writer.Write(value);
            _data.AppendLineCRLF();
            this.Add(Encoding.UTF8.GetBytes(_data.ToString()));
        }

        public void AddString(string value, string contentDispositionName)
        {
            StringBuilder _part = new StringBuilder();
            _part.AppendLineCRLF(string.Format("Content-Disposition: form-data; name=\"{0}\"", contentDispositionName));
            _part.AppendLineCRLF();
            _part.AppendLineCRLF(value);
            this.Add(Encoding.UTF8.GetBytes(_part.ToString()));
        }
    }
}
