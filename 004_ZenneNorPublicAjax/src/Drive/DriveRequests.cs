/*
 * Describes the drive synchronization calls: file-version sync, folder-version sync, upload and
 * download, with the objects their replies are read into. Each request fixes its HTTP method and
 * endpoint action and builds its query parameters fresh on every read. Sync and download requests
 * send their JSON body through a private struct whose JsonName attributes give the lowercase wire
 * names; upload sends its content through InputStream instead. Both sync replies and the upload
 * reply carry an array of DriveAction<T>, where T is FileVersion for files and DirectoryVersion
 * for folders. Constructors chain to the longest overload, passing null for what they lack; the
 * sync and download overloads also default apiVersion to 1.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;

using ZenneNor.Public.Ajax.Common;

using JsonFx.Json;

namespace ZenneNor.Public.Ajax.Drive  {
	/// <summary>
	///
	/// </summary>
	public class DriveSyncFilesRequest : BaseRequest<DriveSyncFilesResponse> {
		/// <summary>
		/// Required when PutData is read, because ToArray is called on it without a null check; an
		/// empty list is fine and serializes as an empty array.
		/// </summary>
		public List<FileVersion> OriginalVersions { get; set; }

		/// <summary>
		/// Same rule as OriginalVersions: it must be non-null before PutData is read.
		/// </summary>
		public List<FileVersion> ClientVersions { get; set; }

		public String RootFolderID { get; set; }

		public string Path { get; set; }

		public String Device { get; set; }

		/// <summary>
		/// No constructor sets this, so it stays false unless assigned. bool.ToString then sends
		/// the text "False", capitalized.
		/// </summary>
		public bool Diagnostics { get; set; }

		/// <summary>
		/// Sent on every call. Overloads that take no apiVersion pass 1, so a request built with
		/// four arguments sends apiVersion=1.
		/// </summary>
		public int ApiVersion { get; set; }

		/// <summary>
		/// Set only through the property; it is left out of the URL while null or empty.
		/// </summary>
		public String Columns { get; set; }

		public String PushToken { get; set; }

		/// <summary>
		/// The exclusion lists are optional: PutData passes a null list on as null instead of
		/// calling ToArray on it.
		/// </summary>
		public List<FilePattern> FileExclusions { get; set; }

		public List<DirectoryPattern> DirectoryExclusions { get; set; }

		/// <summary>
		/// Optional, and like Columns it is sent only when non-empty.
		/// </summary>
		public String DriveMeta { get; set; }

		/// <summary>
		///
		/// </summary>
		/// <param name="rootFolderID"></param>
		/// <param name="path"></param>
		/// <param name="originalVersions"></param>
		/// <param name="clientVersions"></param>
		public DriveSyncFilesRequest(String rootFolderID, string path, List<FileVersion> originalVersions, List<FileVersion> clientVersions)
			: this(rootFolderID, path, originalVersions, clientVersions, null)
		{
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="rootFolderID"></param>
		/// <param name="path"></param> 
		/// <param name="originalVersions"></param>
		/// <param name="clientVersions"></param> 
		/// <param name="device"></param>
		public DriveSyncFilesRequest(String rootFolderID, string path, List<FileVersion> originalVersions, List<FileVersion> clientVersions, string device)
			: this(rootFolderID, path, originalVersions, clientVersions, device, null)
		{
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="rootFolderID"></param>
		/// <param name="path"></param> 
		/// <param name="originalVersions"></param>
		/// <param name="clientVersions"></param> 
		/// <param name="device"></param>
		/// <param name="pushToken"></param>
		public DriveSyncFilesRequest(String rootFolderID, string path, List<FileVersion> originalVersions, List<FileVersion> clientVersions, string device, string pushToken) : this(rootFolderID, path, originalVersions, clientVersions, device, pushToken, 1)
		{
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="rootFolderID"></param>
		/// <param name="path"></param> 
		/// <param name="originalVersions"></param>
		/// <param name="clientVersions"></param> 
		/// <param name="device"></param>
		/// <param name="pushToken"></param>
		/// <param name="apiVersion"></param>
		public DriveSyncFilesRequest(String rootFolderID, string path, List<FileVersion> originalVersions, List<FileVersion> clientVersions, string device, string pushToken, int apiVersion)
		{
			// Every shorter overload ends here. Columns, Diagnostics, DriveMeta and both exclusion
			// lists keep their defaults and have to be assigned afterwards.
			Path = path;
			RootFolderID = rootFolderID;
			OriginalVersions = originalVersions;
			ClientVersions = clientVersions;
			Device = device;
			PushToken = pushToken;
			ApiVersion = apiVersion;
		}

		/// <summary>
		///
		/// </summary>
		public override RequestMethod Method {
			get { return RequestMethod.Put; }
		}

		/// <summary>
		///
		/// </summary>
		public override string RelativeURL {
			get { return "/ajax/drive?action=syncfiles"; }
		}

		/// <summary>
		///
		/// </summary>
		public override List<Parameter> URLParameters {
			get {
				// root, path, diagnostics and apiVersion are always added, in that order. The
				// optional ones after them are skipped when null or empty, so an empty string
				// behaves exactly like null.
				List<Parameter> result = new List<Parameter>();
				result.Add(new Parameter("root", RootFolderID));
				result.Add(new Parameter("path", Path));
				result.Add(new Parameter("diagnostics", Diagnostics.ToString()));
				result.Add(new Parameter("apiVersion", ApiVersion.ToString()));
				if (!String.IsNullOrEmpty(Device)) {
					result.Add(new Parameter("device", Device));
				}
				if (!String.IsNullOrEmpty(PushToken)) {
					result.Add(new Parameter("pushToken", PushToken));
				}
				if (!String.IsNullOrEmpty(Columns)) {
					result.Add(new Parameter("columns", Columns));
				}
				if (!String.IsNullOrEmpty(DriveMeta)) {
					result.Add(new Parameter("driveMeta", DriveMeta));
				}
				return result;
			}
		}

		/// <summary>
		///
		/// </summary>
		public override string PutData {
			get {
				// The struct gives the body exactly four members. An object with two client
				// versions, one original version and no exclusions serializes its arrays and
				// passes the two exclusion fields as null.
				return JsonFx.Json.JsonWriter.Serialize(new SyncFolderData() { ClientVersions = ClientVersions.ToArray(), OriginalVersions = OriginalVersions.ToArray(), FileExclusions = FileExclusions != null ? FileExclusions.ToArray() : null, DirectoryExclusions = DirectoryExclusions != null ? DirectoryExclusions.ToArray() : null });
			}
		}

		/// <summary>
		/// A private type whose only job is to shape the JSON body; it is never exposed to callers.
		/// </summary>
		private struct SyncFolderData {
			[JsonName("clientVersions")]
			public FileVersion[] ClientVersions { get; set; }

			[JsonName("originalVersions")]
			public FileVersion[] OriginalVersions { get; set; }

			[JsonName("fileExclusions")]
			public FilePattern[] FileExclusions { get; set; }

			[JsonName("directoryExclusions")]
			public DirectoryPattern[] DirectoryExclusions { get; set; }
		}
	}

	/// <summary>
	///
	/// </summary>
	public class DriveSyncFilesResponse : BaseResponse {
		/// <summary>
		///
		/// </summary>
		[JsonName("data")]
		public SyncFilesResult Result { get; set; }
	}

	/// <summary>
	///
	/// </summary>
	public class SyncFilesResult {
		/// <summary>
		///
		/// </summary>
		[JsonName("diagnostics")]
		public string DiagnosticsLog { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("actions")]
		public DriveAction<FileVersion>[] Actions { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("pathToRoot")]
		[DefaultValue(null)]
		public string PathToRoot { get; set; }
	}

	/// <summary>
	///
	/// </summary>
	public class DriveUploadRequest : BaseRequest<DriveUploadResponse> {
		/// <summary>
		/// Returned by the InputStream override. The class keeps no other copy of the content.
		/// </summary>
		public Stream Data { get; set; }

		/// <summary>
		/// Required: URLParameters reads its Name and Checksum without a null check.
		/// </summary>
		public FileVersion NewFileVersion { get; set; }

		/// <summary>
		/// Optional. When null, the name and checksum parameters are left out, while newName and
		/// newChecksum are still sent.
		/// </summary>
		public FileVersion FileVersion { get; set; }

		public String RootFolderID { get; set; }

		public string Path { get; set; }

		public string ContentType { get; set; }

		public long TotalLength { get; set; }

		/// <summary>
		/// Sent together with TotalLength as plain decimal text, so an offset of 4096 into a
		/// 10000-byte total gives offset=4096 and totalLength=10000.
		/// </summary>
		public long Offset { get; set; }

		/// <summary>
		/// Created and Modified are not set by any constructor. When present they are formatted
		/// with "0", which rounds to a whole number, so 1234.6 is sent as "1235".
		/// </summary>
		public double? Created { get; set; }

		public double? Modified { get; set; }

		public String Device { get; set; }

		public bool Diagnostics { get; set; }

		public String PushToken { get; set; }

		/// <summary>
		/// Nullable, and no upload constructor assigns it. apiVersion therefore reaches the URL
		/// only if the property is set after construction.
		/// </summary>
		public int? ApiVersion { get; set; }

		/// <summary>
		///
		/// </summary>
		/// <param name="data"></param>
		/// <param name="rootFolderID"></param>
		/// <param name="path"></param> 
		/// <param name="fileVersion"></param>
		/// <param name="newFileVersion"></param>
		/// <param name="offset"></param>
		/// <param name="totalLength"></param>
		public DriveUploadRequest(Stream data, String rootFolderID, string path, FileVersion fileVersion, FileVersion newFileVersion, long offset, long totalLength) : this(data, rootFolderID, path, fileVersion, newFileVersion, null, offset, totalLength)
		{
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="data"></param>
		/// <param name="rootFolderID"></param>  
		/// <param name="path"></param> 
		/// <param name="fileVersion"></param>
		/// <param name="newFileVersion"></param>
		/// <param name="offset"></param>
		/// <param name="totalLength"></param>
		/// <param name="device"></param>
		public DriveUploadRequest(Stream data, String rootFolderID, string path, FileVersion fileVersion, FileVersion newFileVersion, long offset, long totalLength, string device) : this(data, rootFolderID, path, fileVersion, newFileVersion, null, offset, totalLength, device)
		{
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="data"></param>
		/// <param name="rootFolderID"></param>  
		/// <param name="path"></param> 
		/// <param name="fileVersion"></param>
		/// <param name="newFileVersion"></param>
		/// <param name="offset"></param>
		/// <param name="totalLength"></param>
		/// <param name="device"></param>
		/// <param name="pushToken"></param>
		public DriveUploadRequest(Stream data, String rootFolderID, string path, FileVersion fileVersion, FileVersion newFileVersion, long offset, long totalLength, string device, string pushToken) : this(data, rootFolderID, path, fileVersion, newFileVersion, null, offset, totalLength, device, pushToken)
		{
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="data"></param>
		/// <param name="rootFolderID"></param>
		/// <param name="path"></param>
		/// <param name="fileVersion"></param>
		/// <param name="newFileVersion"></param>
		/// <param name="contentType"></param>
		/// <param name="offset"></param>
		/// <param name="totalLength"></param>
		public DriveUploadRequest(Stream data, String rootFolderID, string path, FileVersion fileVersion, FileVersion newFileVersion, string contentType, long offset, long totalLength) : this(data, rootFolderID, path, fileVersion, newFileVersion, contentType, offset, totalLength, null)
		{
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="data"></param>
		/// <param name="rootFolderID"></param>  
		/// <param name="path"></param> 
		/// <param name="fileVersion"></param>
		/// <param name="newFileVersion"></param>
		/// <param name="contentType"></param>
		/// <param name="offset"></param>
		/// <param name="totalLength"></param>
		/// <param name="device"></param>
		public DriveUploadRequest(Stream data, String rootFolderID, string path, FileVersion fileVersion, FileVersion newFileVersion, string contentType, long offset, long totalLength, string device) : this(data, rootFolderID, path, fileVersion, newFileVersion, contentType, offset, totalLength, device, null)
		{
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="data"></param>
		/// <param name="rootFolderID"></param>
		/// <param name="path"></param> 
		/// <param name="fileVersion"></param>
		/// <param name="newFileVersion"></param>
		/// <param name="contentType"></param>
		/// <param name="offset"></param>
		/// <param name="totalLength"></param>
		/// <param name="device"></param>
		/// <param name="pushToken"></param>
		public DriveUploadRequest(Stream data, String rootFolderID, string path, FileVersion fileVersion, FileVersion newFileVersion, string contentType, long offset, long totalLength, string device, string pushToken)
		{
			// Every other upload overload ends here, passing null for whichever of contentType,
			// device and pushToken it does not take.
			Data = data;
			RootFolderID = rootFolderID;
			Path = path;
			FileVersion = fileVersion;
			NewFileVersion = newFileVersion;
			ContentType = contentType;
			Offset = offset;
			TotalLength = totalLength;
			Device = device;
			PushToken = pushToken;
		}

		/// <summary>
		///
		/// </summary>
		public override RequestMethod Method {
			get { return RequestMethod.Put; }
		}

		/// <summary>
		///
		/// </summary>
		public override string RelativeURL {
			get { return "/ajax/drive?action=upload"; }
		}

		/// <summary>
		///
		/// </summary>
		public override List<Parameter> URLParameters {
			get {
				List<Parameter> result = new List<Parameter>();
				result.Add(new Parameter("root", RootFolderID));
				result.Add(new Parameter("path", Path));
				// newName and newChecksum are always sent, so NewFileVersion has to be set before
				// the parameters are read.
				result.Add(new Parameter("newName", NewFileVersion.Name));
				result.Add(new Parameter("newChecksum", NewFileVersion.Checksum));
				if (FileVersion != null) {
					result.Add(new Parameter("name", FileVersion.Name));
					result.Add(new Parameter("checksum", FileVersion.Checksum));
				}
				// This test uses != null, not IsNullOrEmpty as Device and PushToken do, so an
				// empty content type is still sent as an empty value.
				if (ContentType != null) {
					result.Add(new Parameter("contentType", ContentType));
				}
				result.Add(new Parameter("offset", Offset.ToString()));
				result.Add(new Parameter("totalLength", TotalLength.ToString()));
				// Always added with the value "true"; no property controls it.
				result.Add(new Parameter("binary", "true"));
				if (!String.IsNullOrEmpty(Device)) {
					result.Add(new Parameter("device", Device));
				}
				if (!String.IsNullOrEmpty(PushToken)) {
					result.Add(new Parameter("pushToken", PushToken));
				}
				// The double? is cast to double before formatting; the null check just before it
				// keeps that cast from throwing.
				if (Created != null) result.Add(new Parameter("created", ((double)Created).ToString("0")));
				if (Modified != null) result.Add(new Parameter("modified", ((double)Modified).ToString("0")));
				result.Add(new Parameter("diagnostics", Diagnostics.ToString()));

				// ApiVersion.Value is read only after the null check; read without it, Value would
				// throw InvalidOperationException.
				if (ApiVersion != null) {
					result.Add(new Parameter("apiVersion", ApiVersion.Value.ToString()));
				}

				return result;
			}
		}

		/// <summary>
		///
		/// </summary>
		public override Stream InputStream {
			// The upload class overrides InputStream rather than PutData and supplies the caller's
			// stream as given.
			get { return Data; }
		}
	}

	/// <summary>
	///
	/// </summary>
	public class DriveUploadResponse : BaseResponse {

		/// <summary>
		///
		/// </summary>
		[JsonName("data")]
		public UploadResult Result { get; set; }
	}

	/// <summary>
	///
	/// </summary>
	public class UploadResult {
		/// <summary>
		///
		/// </summary>
		[JsonName("diagnostics")]
		public string DiagnosticsLog { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("actions")]
		public DriveAction<FileVersion>[] Actions { get; set; }
	}

	/// <summary>
	///
	/// </summary>
	public class DriveDownloadRequest : BaseRequest<DriveDownloadResponse> {

		/// <summary>
		/// Shorter form that fixes apiVersion at 1.
		/// </summary>
		public DriveDownloadRequest(Stream targetStream, String rootFolderID, string path, FileVersion fileVersion, long offset, long length) : this(targetStream, rootFolderID, path, fileVersion, offset, length, 1)
		{
		}

		/// <summary>
		/// FileName and the exclusion lists are not set here and keep their defaults until
		/// assigned.
		/// </summary>
		public DriveDownloadRequest(Stream targetStream, String rootFolderID, string path, FileVersion fileVersion, long offset, long length, int apiVersion) {
			TargetStream = targetStream;
			FileVersion = fileVersion;
			RootFolderID = rootFolderID;
			Path = path;
			Offset = offset;
			Length = length;
			ApiVersion = apiVersion;
		}

		public Stream TargetStream { get; set; }

		public string FileName { get; set; }

		public FileVersion FileVersion { get; set; }

		public string Path { get; set; }

		public String RootFolderID { get; set; }

		public long Length { get; set; }

		public long Offset { get; set; }

		public int? ApiVersion { get; set; }

		public List<FilePattern> FileExclusions { get; set; }

		public List<DirectoryPattern> DirectoryExclusions { get; set; }

		public override Stream OutputStream {
			// The caller owns the target stream; this class only hands it out through
			// OutputStream.
			get { return TargetStream; }
		}

		public override RequestMethod Method {
			// The only request here that uses PutStream. The others in the file use Put.
			get { return RequestMethod.PutStream; }
		}

		public override string RelativeURL {
			get { return "/ajax/drive?action=download"; }
		}

		public override string PutData {
			get {
				// The body holds only the two exclusion lists, and either may be null. A download
				// with no exclusions still sends a body, with both fields null.
				return JsonFx.Json.JsonWriter.Serialize(new DownloadData() { FileExclusions = FileExclusions != null ? FileExclusions.ToArray() : null, DirectoryExclusions = DirectoryExclusions != null ? DirectoryExclusions.ToArray() : null });
			}
		}

		public override List<Parameter> URLParameters {
			get {
				List<Parameter> result = new List<Parameter>();
				result.Add(new Parameter("root", RootFolderID));
				result.Add(new Parameter("path", Path));
				// FileVersion is required: its Name and Checksum are read without a null check.
				result.Add(new Parameter("name", FileVersion.Name));
				result.Add(new Parameter("checksum", FileVersion.Checksum));
				result.Add(new Parameter("offset", Offset.ToString()));
				// offset and length choose the byte range asked for; for example, offset 0 with
				// length 65536 asks for the first 65536 bytes.
				result.Add(new Parameter("length", Length.ToString()));
				// Both constructors assign an int, so this check fails only if the property is
				// later set to null.
				if (ApiVersion != null) {
					result.Add(new Parameter("apiVersion", ApiVersion.Value.ToString()));
				}
				return result;

			}
		}

		/// <summary>
		/// The shape of the download body, mapped to lowercase names in the same way as the sync
		/// structs.
		/// </summary>
		private struct DownloadData {
			[JsonName("fileExclusions")]
			public FilePattern[] FileExclusions { get; set; }

			[JsonName("directoryExclusions")]
			public DirectoryPattern[] DirectoryExclusions { get; set; }
		}
	}

	/// <summary>
	///
	/// </summary>
	public class DriveDownloadResponse : BaseResponse {
	}

	/// <summary>
	///
	/// </summary>
	public class DirectoryVersion {
		/// <summary>
		///
		/// </summary>
		public DirectoryVersion() {
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="path"></param>
		/// <param name="checksum"></param>
		public DirectoryVersion(string path, string checksum) : this() {
			// Chains to the parameterless constructor, which does nothing, and then fills in both
			// members.
			Path = path;
			Checksum = checksum;
		}

		/// <summary>
		///
		/// </summary>
		[JsonName("path")]
		[DefaultValue(null)]
		public string Path { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("checksum")]
		[DefaultValue(null)]
		public string Checksum { get; set; }

		/// <summary>
		///
		/// </summary>
		/// <returns></returns>
		public override string ToString() {
			// Returns the JSON form of this object, so logging it shows the same text that goes
			// over the wire.
			return JsonFx.Json.JsonWriter.Serialize(this);
		}
	}

	/// <summary>
	///
	/// </summary>
	public class DriveSyncFoldersRequest : BaseRequest<DriveSyncFoldersResponse> {
		/// <summary>
		/// Required when PutData is read, because ToArray is called on it without a null check.
		/// </summary>
		public List<DirectoryVersion> OriginalVersions { get; set; }

		/// <summary>
		/// Required for the same reason as OriginalVersions.
		/// </summary>
		public List<DirectoryVersion> ClientVersions { get; set; }

		public String RootFolderID { get; set; }

		public bool Diagnostics { get; set; }

		public int ApiVersion { get; set; }

		public String PushToken { get; set; }

		/// <summary>
		/// Only assignable through the property, and sent only when non-empty.
		/// </summary>
		public String Version { get; set; }

		public List<FilePattern> FileExclusions { get; set; }

		public List<DirectoryPattern> DirectoryExclusions { get; set; }

		/// <summary>
		///
		/// </summary>
		/// <param name="rootFolderID"></param> 
		/// <param name="originalVersions"></param>
		/// <param name="clientVersions"></param>  
		public DriveSyncFoldersRequest(String rootFolderID, List<DirectoryVersion> originalVersions, List<DirectoryVersion> clientVersions) : this(rootFolderID, originalVersions, clientVersions, 1)
		{
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="rootFolderID"></param> 
		/// <param name="originalVersions"></param>
		/// <param name="clientVersions"></param> 
		/// <param name="apiVersion"></param>
		public DriveSyncFoldersRequest(String rootFolderID, List<DirectoryVersion> originalVersions, List<DirectoryVersion> clientVersions, int apiVersion) : this(rootFolderID, originalVersions, clientVersions, apiVersion, null)
		{
		}

		/// <summary>
		///
		/// </summary>
		/// <param name="rootFolderID"></param> 
		/// <param name="originalVersions"></param>
		/// <param name="clientVersions"></param>
		/// <param name="apiVersion"></param>
		/// <param name="pushToken"></param>
		public DriveSyncFoldersRequest(String rootFolderID, List<DirectoryVersion> originalVersions, List<DirectoryVersion> clientVersions, int apiVersion, string pushToken)
		{
			// Every shorter overload ends here, with apiVersion 1 and a null pushToken as
			// defaults. Diagnostics, Version and the exclusion lists are left for the caller to
			// set.
			RootFolderID = rootFolderID;
			OriginalVersions = originalVersions;
			ClientVersions = clientVersions;
			ApiVersion = apiVersion;
			PushToken = pushToken;
		}

		/// <summary>
		///
		/// </summary>
		public override RequestMethod Method {
			get { return RequestMethod.Put; }
		}

		/// <summary>
		///
		/// </summary>
		public override string RelativeURL {
			get { return "/ajax/drive?action=syncfolders"; }
		}

		/// <summary>
		///
		/// </summary>
		public override List<Parameter> URLParameters {
			get {
				List<Parameter> result = new List<Parameter>();
				// root, apiVersion and diagnostics are always sent. Unlike the file sync, this
				// request has no path, device, columns or driveMeta.
				result.Add(new Parameter("root", RootFolderID));
				result.Add(new Parameter("apiVersion", ApiVersion.ToString()));
				result.Add(new Parameter("diagnostics", Diagnostics.ToString()));
				if (!String.IsNullOrEmpty(PushToken)) {
					result.Add(new Parameter("pushToken", PushToken));
				}
				if (!String.IsNullOrEmpty(Version)) {
					result.Add(new Parameter("version", Version));
				}
				return result;
			}
		}

		/// <summary>
		///
		/// </summary>
		public override string PutData {
			get {
				// Built the same way as the file-sync body, with DirectoryVersion arrays in place
				// of FileVersion arrays.
				return JsonFx.Json.JsonWriter.Serialize(new SyncFoldersData() { ClientVersions = ClientVersions.ToArray(), OriginalVersions = OriginalVersions.ToArray(), FileExclusions = FileExclusions != null ? FileExclusions.ToArray() : null, DirectoryExclusions = DirectoryExclusions != null ? DirectoryExclusions.ToArray() : null });
			}
		}

		/// <summary>
		/// Same four members as the file-sync body, but typed for directories.
		/// </summary>
		private struct SyncFoldersData {
			[JsonName("clientVersions")]
			public DirectoryVersion[] ClientVersions { get; set; }

			[JsonName("originalVersions")]
			public DirectoryVersion[] OriginalVersions { get; set; }

			[JsonName("fileExclusions")]
			public FilePattern[] FileExclusions { get; set; }

			[JsonName("directoryExclusions")]
			public DirectoryPattern[] DirectoryExclusions { get; set; }
		}
	}

	/// <summary>
	///
	/// </summary>
	public class DriveSyncFoldersResponse : BaseResponse {
		/// <summary>
		///
		/// </summary>
		[JsonName("data")]
		public SyncFoldersResult Result { get; set; }
	}

	/// <summary>
	///
	/// </summary>
	public class SyncFoldersResult {
		/// <summary>
		///
		/// </summary>
		[JsonName("diagnostics")]
		public string DiagnosticsLog { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("actions")]
		public DriveAction<DirectoryVersion>[] Actions { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("pathToRoot")]
		[DefaultValue(null)]
		public string PathToRoot { get; set; }
	}

	/// <summary>
	///
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class DriveAction<T> {
		/// <summary>
		///
		/// </summary>
		[JsonName("action")]
		[DefaultValue(null)]
		public Action Action { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("version")]
		[DefaultValue(null)]
		public T Version { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("newVersion")]
		[DefaultValue(null)]
		public T NewVersion { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("offset")]
		[DefaultValue(null)]
		public long? Offset { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("totalLength")]
		[DefaultValue(null)]
		public long? TotalLength { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("path")]
		[DefaultValue(null)]
		public string Path { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("contentType")]
		[DefaultValue(null)]
		public string ContentType { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("error")]
		[DefaultValue(null)]
		public OXError Error { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("quarantine")]
		[DefaultValue(null)]
		public bool? Quarantine { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("reset")]
		[DefaultValue(null)]
		public bool? Reset { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("stop")]
		[DefaultValue(null)]
		public bool? Stop { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("noChunks")]
		[DefaultValue(null)]
		public bool? NoChunks { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("acknowledge")]
		[DefaultValue(null)]
		public bool? Acknowledge { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("created")]
		[DefaultValue(null)]
		public double? JsonCreated { get; set; }

		/// <summary>
		///
		/// </summary>
		public DateTime? Created {
			get {
				// JsonCreated holds the raw number from the reply, and this property is the typed
				// view of it. A missing value stays null.
				if (JsonCreated == null) return null;
				try {
					return Tools.JsonDateToDateTime((double)JsonCreated);
				} catch (Exception) {
					// If the conversion throws, the getter returns the current local time and does
					// not pass the exception on.
					return DateTime.Now;
				}
			}
			set {
				// Converts back through Tools.DateTimeToJsonDate so that reading and writing share
				// the same stored number; assigning null clears it.
				if (value == null) JsonCreated = null; else JsonCreated = Tools.DateTimeToJsonDate((DateTime)value);
			}
		}

		/// <summary>
		///
		/// </summary>
		[JsonName("modified")]
		[DefaultValue(null)]
		public double? JsonModified { get; set; }

		/// <summary>
		///
		/// </summary>
		public DateTime? Modified {
			get {
				// Same pattern as Created: null stays null, and a failed conversion yields the
				// current local time.
				if (JsonModified == null) return null;
				try {
					return Tools.JsonDateToDateTime((double)JsonModified);
				} catch (Exception) {
					return DateTime.Now;
				}
			}
			set {
				// Writes back into JsonModified, which is the member that gets serialized under
				// the name "modified".
				if (value == null) JsonModified = null; else JsonModified = Tools.DateTimeToJsonDate((DateTime)value);
			}
		}

		/// <summary>
		///
		/// </summary>
		[JsonName("directLink")]
		[DefaultValue(null)]
		public string DirectLink { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("directLinkFragments")]
		[DefaultValue(null)]
		public string DirectLinkFragments { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("previewLink")]
		[DefaultValue(null)]
		public string PreviewLink { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("thumbnailLink")]
		[DefaultValue(null)]
		public string ThumbnailLink { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("root")]
		[DefaultValue(null)]
		public string Root { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("data")]
		[DefaultValue(null)]
		public object Data { get; set; }
	}

	/// <summary>
	///
	/// </summary>
	public class Quota {
		/// <summary>
		///
		/// </summary>
		[JsonName("quota")]
		public QuotaRestriction[] Restrictions { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("manageLink")]
		public string ManageLink { get; set; }
	}

	/// <summary>
	///
	/// </summary>
	public class QuotaRestriction	{
		/// <summary>
		///
		/// </summary>
		[JsonName("limit")]
		public long Limit { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("use")]
		public long Use { get; set; }

		/// <summary>
		///
		/// </summary>
		[JsonName("type")]
		public QuotaType Type { get; set; }
	}
}
