/*
 * Stores one synchronization error as bindable properties and raises PropertyChanged when the
 * error is marked read, or when the translation manager reports a language change so that
 * CreatedOnString is read again. The constructor listens to that language event through the weak
 * LanguageChangedEventManager, so the manager does not keep the error alive, and the finalizer
 * stops listening. Times are kept in UTC.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Alphaleonis.Win32.Filesystem;
using ZenneNor.CyleVel.Annotations;
using ZenneNor.CyleVel.i18n;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.Error
{
	public class CyleVelSynchronizationErrorData : INotifyPropertyChanged, IWeakEventListener
	{
		public CyleVelSynchronizationErrorData()
		{
			Severity = DefaultSeverity;
			IsRead = false;
			AffectSyncState = true;

			LanguageChangedEventManager.AddListener(IocContainer.Get<ITranslationManager>(), this);
		}

		private void CurrentLanguageChanged(object sender, EventArgs e)
		{
			OnPropertyChanged("CreatedOnString");
		}

		public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			if (managerType == typeof(LanguageChangedEventManager))
			{
				CurrentLanguageChanged(sender, e);
				return true;
			}
			return false;
		}

		~CyleVelSynchronizationErrorData()
		{
			LanguageChangedEventManager.RemoveListener(IocContainer.Get<ITranslationManager>(), this);
		}

		public string CreatedBy { get; set; }

		private DateTime CreatedOnInternal { get; set; }

		public DateTime CreatedOn
		{
			get { return CreatedOnInternal.ToUniversalTime(); }
			// ToUniversalTime converts values of Local or Unspecified kind to UTC and leaves Utc
			// values as they are, so the stored time is always UTC.
			set { CreatedOnInternal = value.ToUniversalTime(); }
		}

		public string CreatedOnString
		{
			// Formats the stored UTC time with the current language's format, and is re-read after
			// each language change.
			get { return CreatedOnInternal.ToString(IocContainer.Get<ITranslationManager>().CurrentLanguage); }
		}

		public string ShortCreatedOnString
		{
			get { return CreatedOn.ToShortDateString(); }
		}

		public long Id{ get; set; }

		public string Directory { get; set; }

		public string FileName { get; set; }

		public string Message { get; set; }
		
		public string AccountId { get; set; }
		public string FolderMappingId { get; set; }

		public static readonly int DefaultSeverity = 9999;
		public int Severity { get; set; }

		public bool IsRead { get; set; }
		public bool AffectSyncState { get; set; }

		public string ErrorClass { get; set; }
		public string ErrorValue { get; set; }

		public string FullPath
		{
			get
			{
				string folderPath = Directory ?? string.Empty;
				// A separator is added only when one is missing, so "C:\docs" with "a.txt" gives
				// "C:\docs\a.txt", and "C:\docs\" gives the same result.
				if (!folderPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					folderPath += Path.DirectorySeparatorChar;
				}
				return folderPath + FileName;
			}
		}

		public string FullPathTemplate
		{
			get
			{
				// When the directory is a bare root or empty and there is no file name, the
				// error's local time is shown in place of a path.
				if ((Directory == "\\" || Directory == "/" || string.IsNullOrEmpty(Directory)) &&
				    string.IsNullOrEmpty(FileName))
					return CreatedOn.ToLocalTime().ToLongTimeString();

				var folderPath = Directory ?? string.Empty;
				if (!folderPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					folderPath += Path.DirectorySeparatorChar;
				}
				return folderPath + FileName;
			}
		}

		public void MarkAsRead()
		{
			IsRead = true;
			// Auto-properties raise no notification of their own, so the change is announced here
			// by name.
			OnPropertyChanged("IsRead");
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
