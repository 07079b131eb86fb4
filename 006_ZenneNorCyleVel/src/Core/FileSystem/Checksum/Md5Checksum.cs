/*
 * Computes MD5 checksums as lowercase hex text for byte arrays, single files and whole folders. A
 * folder checksum covers its top-level files plus any caller-supplied additional files, minus
 * those the filter matches, sorted by the UTF-8 bytes of their normalized names. For each file in
 * that order, the digest takes the name bytes and then the UTF-8 bytes of that file's hex
 * checksum. That checksum comes from the description, the cache callback or a fresh read.
 * Unreadable files go to notAccessibleOut instead of stopping the pass, and a folder with nothing
 * to hash gets a fixed constant.
 */
using ZenneNor.CyleVel.DAL;
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using Alphaleonis.Win32.Filesystem;
using ZenneNor.Public.Ajax.Drive;
using ZenneNor.CyleVel.Logging.DotDriveLogging;

using Error = ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.Core.Error.Exceptions;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.FileSystem.Checksum
{
	public class Md5Checksum : IChecksum
	{
		#region Private Fields

		/// <summary>
		/// Returned unchanged whenever a folder has no file left to hash, and also by
		/// ChecksumForEmptyDirectory.
		/// </summary>
		private const string EmptyDirectoryMd5 = "d41d8cd98f00b204e9800998ecf8427e";

		#endregion Private Fields

		#region Private Methods

		/// <summary>
		/// Each call creates and disposes its own provider, so no hash state is shared between
		/// calls.
		/// </summary>
		private byte[] CreateChecksum(byte[] bytes)
		{
			using (var md5 = new MD5CryptoServiceProvider())
			{
				return md5.ComputeHash(bytes);
			}
		}

		private byte[] CreateChecksum(Stream stream)
		{
			using (var md5 = new MD5CryptoServiceProvider())
			{
				return md5.ComputeHash(stream);
			}
		}

		/// <summary>
		/// A non-empty cached value is used as is, so the digest sees the same hex text whether the
		/// checksum came from the cache or from disk. A read-only attribute forces Read access; if
		/// the attribute check fails, this is only logged and the given access is kept.
		/// </summary>
		private byte[] CreateChecksumFromFileOrCached(string file, Func<string, string> getCachedChecksum, FileAccess access = FileAccess.Read)
		{
			if (getCachedChecksum != null)
			{
				var cached = getCachedChecksum(file);
				if (!string.IsNullOrEmpty(cached))
				{
					return Encoding.UTF8.GetBytes(cached);
				}
			}
			try
			{
				if ((Alphaleonis.Win32.Filesystem.File.GetAttributes(file) & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
				{
					Logger.Verbose("{0} has read only attribute. Setting file access to read. (CreateChecksumFromFileOrCached)", file);
					access = FileAccess.Read;
				}
			}
			catch (Exception)
			{
				Logger.Error("Check read only fails for file: {0} (CreateChecksumFromFileOrCached)", file);
			}
			return Encoding.UTF8.GetBytes(ChecksumFromFile(file, access));
		}

		#endregion Private Methods

		#region Public Methods

		public string ChecksumFromBytes(byte[] bytes)
		{
			return Convert(CreateChecksum(bytes));
		}

		/// <summary>
		/// Opens with FileShare.ReadWrite so that files other programs hold open for writing can
		/// still be hashed; FileMode.Open throws if the file does not exist.
		/// </summary>
		public string ChecksumFromFile(string file, FileAccess access = FileAccess.Read)
		{
			using (var stream = new FileStream(NativeMethods.CheckAddLongPathPrefix(file), FileMode.Open, access, FileShare.ReadWrite))
			{
				return Convert(CreateChecksum(stream));
			}
		}

		public string ChecksumFromDirectory(FolderMapping rootFolderMapping, string path, IList<FileDescription> additionalFiles, IList<FileDescription> notAccessibleOut, IList<FilePattern> filteredFilesOut, Func<FolderMapping, string, FilePattern> fileFilter = null, Func<string, string> getCachedChecksum = null, FileAccess access = FileAccess.Read)
		{
			Logger.Verbose("Creating checksum for {0}", path);
			if (notAccessibleOut == null)
			{
				notAccessibleOut = new List<FileDescription>();
			}
			if (filteredFilesOut == null)
			{
				filteredFilesOut = new List<FilePattern>();
			}
			// A missing folder is not an error: only the additional files are then hashed.
			var directory = new Alphaleonis.Win32.Filesystem.DirectoryInfo(path);
			List<FileDescription> files = new List<FileDescription>();
			if (directory.Exists)
			{
				IEnumerable<Alphaleonis.Win32.Filesystem.FileInfo> fileInfos = new List<Alphaleonis.Win32.Filesystem.FileInfo>();
				// A failure to start the listing is logged and leaves the file list empty.
				try
				{
					fileInfos = directory.EnumerateFiles("*.*", SearchOption.TopDirectoryOnly);
				}
				catch (Exception e)
				{
					Logger.Error(e.Message);
					Logger.Verbose(e.StackTrace);
				}


				foreach (Alphaleonis.Win32.Filesystem.FileInfo fi in fileInfos)
				{
					FileDescription newFile = new FileDescription { Name = fi.Name, FullName = fi.FullName };
					if (fileFilter != null)
					{
						// Filtered files are left out of the hash and their pattern goes to
						// filteredFilesOut.
						FilePattern filtered = fileFilter(rootFolderMapping, fi.FullName);
						if (null != filtered)
						{
							filteredFilesOut.Add(filtered);
							continue;
						}
					}
					files.Add(newFile);
				}
			}

			if (additionalFiles != null)
			{
				// With a filter, copies of the additional files are added; without one, the
				// caller's descriptions go in directly.
				if (fileFilter != null)
				{
					foreach (FileDescription additionalFile in additionalFiles)
					{
						FileDescription addFile = new FileDescription { Name = additionalFile.Name, FullName = additionalFile.FullName, Checksum = additionalFile.Checksum };
						FilePattern filtered = fileFilter(rootFolderMapping, additionalFile.FullName);
						if (null != filtered)
						{
							filteredFilesOut.Add(filtered);
							continue;
						}
						files.Add(addFile);
					}
				}
				else
				{
					files.AddRange(additionalFiles);
				}
			}

			var orderedFiles = files.ToArray();
			// Compares the UTF-8 bytes of NFC-normalized names ordinally and case-sensitively.
			// "B.txt" (0x42) sorts before "a.txt" (0x61), and "a" sorts before "ab" because the
			// shorter prefix wins. Normalizing first gives a composed and a decomposed é the same
			// bytes.
			Array.Sort(orderedFiles, (x, y) =>
			{
				var a = Encoding.UTF8.GetBytes(x.Name.Normalize());
				var b = Encoding.UTF8.GetBytes(y.Name.Normalize());
				var min = Math.Min(a.Length, b.Length);
				for (var i = 0; i < min; ++i)
				{
					var dif = a[i] - b[i];
					if (dif != 0)
					{
						return dif;
					}
				}
				return a.Length - b.Length;
			});

			if (orderedFiles.Length > 0)
			{
				using (MD5 sum = new MD5Cng())
				{
				sum.Initialize();
				// Every file except the last goes through TransformBlock; the last is handled
				// below so that its checksum can form the final block.
				for (var i = 0; i < orderedFiles.Length - 1; i++)
				{
					var currentFile = orderedFiles[i];
					try
					{
                        var name = Encoding.UTF8.GetBytes(orderedFiles[i].Name.Normalize());
						byte[] file_sum = null;
						// A file that exists and has no supplied checksum is hashed via the cache
						// or disk; otherwise the supplied checksum is used, so an additional file
						// that is not on disk must carry one.
						if (Alphaleonis.Win32.Filesystem.File.Exists(currentFile.FullName) && string.IsNullOrEmpty(currentFile.Checksum))
						{
							file_sum = CreateChecksumFromFileOrCached(currentFile.FullName, getCachedChecksum, access);
							if (file_sum == null)
							{
								notAccessibleOut.Add(new FileDescription() { Name = currentFile.Name, FullName = currentFile.FullName });

								if (fileFilter != null)
								{
									FilePattern filtered = fileFilter(rootFolderMapping, currentFile.FullName);
									if (null != filtered)
									{
										filteredFilesOut.Add(filtered);
									}
								}
							}
						}
						else
						{
							file_sum = Encoding.UTF8.GetBytes(orderedFiles[i].Checksum);
						}
						// Name first, then checksum text: for files a and b the digest covers "a",
						// a's hex, "b", b's hex, so renaming a file changes the folder checksum
						// even when its content is unchanged.
						sum.TransformBlock(name, 0, name.Length, name, 0);
						sum.TransformBlock(file_sum, 0, file_sum.Length, file_sum, 0);
					}
					catch (Exception ex)
					{
						Logger.Error(ex.Message);
						Logger.Verbose(ex.StackTrace);
						notAccessibleOut.Add(currentFile);
						if (fileFilter != null)
						{
							FilePattern filtered = fileFilter(rootFolderMapping, currentFile.FullName);
							if (null != filtered)
							{
								filteredFilesOut.Add(filtered);
							}
						}
					}
				}

				byte[] lastFileChecksum = null;
				var lastFile = orderedFiles[orderedFiles.Length - 1];
				try
				{
					var parentDirectory = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(lastFile.FullName);
					var name = Encoding.UTF8.GetBytes(orderedFiles[orderedFiles.Length - 1].Name.Normalize());
					if (Alphaleonis.Win32.Filesystem.File.Exists(lastFile.FullName) && string.IsNullOrEmpty(lastFile.Checksum))
					{
						lastFileChecksum = CreateChecksumFromFileOrCached(orderedFiles[orderedFiles.Length - 1].FullName, getCachedChecksum, access);
						if (lastFileChecksum == null)
						{
							notAccessibleOut.Add(new FileDescription() { Name = lastFile.Name, FullName = lastFile.FullName });
							if (fileFilter != null)
							{
								FilePattern filtered = fileFilter(rootFolderMapping, lastFile.FullName);
								if (null != filtered)
								{
									filteredFilesOut.Add(filtered);
								}
							}
						}
					}
					else
					{
						// A last file that is absent from disk and has no checksum is rejected
						// here, and the catch below reports it.
						if (string.IsNullOrEmpty(lastFile.Checksum))
						{
							throw new ArgumentException("The checksum is required for a non existing additional file");
						}
						lastFileChecksum = Encoding.UTF8.GetBytes(orderedFiles[orderedFiles.Length - 1].Checksum);
					}
					sum.TransformBlock(name, 0, name.Length, name, 0);
				}
				catch (Exception ex)
				{
					Logger.Error(ex.Message);
					Logger.Verbose(ex.StackTrace);
					notAccessibleOut.Add(lastFile);
					if (fileFilter != null)
					{
						FilePattern filtered = fileFilter(rootFolderMapping, lastFile.FullName);
						if (null != filtered)
						{
							filteredFilesOut.Add(filtered);
						}
					}
                    if (ex.GetType() == typeof(PathTooLongException))
                    {
                      ex =  new OxPathTooLongException(path, lastFile.Name, rootFolderMapping.Account.RemoteServer, ex as PathTooLongException);
                    }

                    Error.LocalExceptionSynchronizationError error = new Error.LocalExceptionSynchronizationError(rootFolderMapping, ex, new Error.CyleVelSynchronizationErrorData()
					{
						CreatedBy = "Client",
						CreatedOn = DateTime.Now,
						Directory = path,
						FileName = lastFile.Name,
						Message = ex.Message,
						AccountId = rootFolderMapping.Account.Id,
						FolderMappingId = rootFolderMapping.Id
					});
					IocContainer.Get<Core.Error.IErrorManager>().AddError(error, true, false);
				}
				finally
				{
					if (lastFileChecksum != null)
					{
						sum.TransformFinalBlock(lastFileChecksum, 0, lastFileChecksum.Length);
					}
					else
					{
						sum.TransformFinalBlock(new byte[0], 0, 0);
					}
				}
				return Convert(sum.Hash);
				}
			}
			else
			{
				return EmptyDirectoryMd5;
			}
		}

		/// <summary>
		/// Writes two lowercase hex digits per byte, e.g. bytes 0x0A and 0xFF give "0aff"; a
		/// 16-byte MD5 hash yields 32 characters.
		/// </summary>
		public string Convert(byte[] hash)
		{
			var sb = new StringBuilder();
			for (var i = 0; i < hash.Length; i++)
			{
				sb.Append(hash[i].ToString("x2"));
			}
			return sb.ToString();
		}

		public string ChecksumForEmptyDirectory()
		{
			return EmptyDirectoryMd5;
		}

		/// <summary>
		/// Returns a new instance on each read, which the caller owns and must dispose.
		/// </summary>
		public HashAlgorithm Algorithm
		{
			get
			{
				return new MD5Cng();
			}
		}

		#endregion Public Methods
	}
}
