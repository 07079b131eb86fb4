/*
 * Maps a file name to a MIME type by the part after its last dot, looked up in a fixed static
 * table that ignores case, and falls back to application/octet-stream for empty names, names
 * without an extension and extensions missing from the table.
 */
using System;
using System.Collections.Generic;

namespace ZenneNor.CyleVel.Core.FileTransfer.MimeType
{
    /// <summary>
    /// Finds the MIME type of a file from its extension in a fixed table; unknown extensions give
    /// "application/octet-stream".
    /// </summary>
    public class StaticFileExtensionMimeTypeFactory : IMimeTypeFactory
    {
        /// <summary>
        /// Returned on every path that finds no entry, so callers always get a non-null type.
        /// </summary>
        private const string DefaultMimeType = "application/octet-stream";

        /// <summary>
        /// OrdinalIgnoreCase lets ".PDF" and ".pdf" hit the same entry; keys include the leading
        /// dot because the lookup passes the dot as well.
        /// </summary>
        private static readonly Dictionary<string, string> mimeTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".txt", "text/plain" },
            { ".log", "text/plain" },
            { ".csv", "text/csv" },
            { ".htm", "text/html" },
            { ".html", "text/html" },
            { ".css", "text/css" },
            { ".xml", "application/xml" },
            { ".js", "application/javascript" },
            { ".json", "application/json" },
            { ".rtf", "application/rtf" },
            { ".vcf", "text/vcard" },
            { ".ics", "text/calendar" },
            { ".eml", "message/rfc822" },
            { ".pdf", "application/pdf" },
            { ".doc", "application/msword" },
            { ".dot", "application/msword" },
            { ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { ".xls", "application/vnd.ms-excel" },
            { ".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { ".ppt", "application/vnd.ms-powerpoint" },
            { ".pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
            { ".odt", "application/vnd.oasis.opendocument.text" },
            { ".ods", "application/vnd.oasis.opendocument.spreadsheet" },
            { ".odp", "application/vnd.oasis.opendocument.presentation" },
            { ".zip", "application/zip" },
            { ".gz", "application/gzip" },
            { ".tar", "application/x-tar" },
            { ".7z", "application/x-7z-compressed" },
            { ".rar", "application/vnd.rar" },
            { ".exe", "application/octet-stream" },
            { ".msi", "application/x-msdownload" },
            { ".png", "image/png" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".gif", "image/gif" },
            { ".bmp", "image/bmp" },
            { ".tif", "image/tiff" },
            { ".tiff", "image/tiff" },
            { ".ico", "image/x-icon" },
            { ".svg", "image/svg+xml" },
            { ".webp", "image/webp" },
            { ".mp3", "audio/mpeg" },
            { ".wav", "audio/wav" },
            { ".ogg", "audio/ogg" },
            { ".m4a", "audio/mp4" },
            { ".mp4", "video/mp4" },
            { ".m4v", "video/mp4" },
            { ".mov", "video/quicktime" },
            { ".avi", "video/x-msvideo" },
            { ".wmv", "video/x-ms-wmv" },
            { ".mpg", "video/mpeg" },
            { ".mpeg", "video/mpeg" },
            { ".webm", "video/webm" }
        };

        /// <summary>
        /// Returns the MIME type for the extension of the file name (case-insensitive).
        /// </summary>
        /// <param name="fullFileName">The file name, with or without its path.</param>
        public string GetMimeTypeForFile(string fullFileName)
        {
            // Null or empty input returns the default at once, before any Substring call could act
            // on it.
            if (string.IsNullOrEmpty(fullFileName))
            {
                return DefaultMimeType;
            }

            // Cuts off any directory part at the last backslash or slash; with neither,
            // LastIndexOfAny gives -1 and the +1 keeps the whole string, so a dot in a folder name
            // such as "C:\v1.2\README" never counts as an extension.
            var fileName = fullFileName.Substring(fullFileName.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            // Only the last dot counts, so "report.tar.gz" looks up ".gz" and gets
            // application/gzip.
            var dot = fileName.LastIndexOf('.');
            if (dot < 0)
            {
                return DefaultMimeType;
            }

            string mimeType;
            // The looked-up key runs from the dot to the end, so "notes." looks up "." and
            // ".bashrc" looks up ".bashrc", and neither is in the table, so both get the default.
            return mimeTypes.TryGetValue(fileName.Substring(dot), out mimeType) ? mimeType : DefaultMimeType;
        }
    }
}
