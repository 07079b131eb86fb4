namespace ZenneNor.CyleVel.UI.ViewModel.Wizard
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.IO;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Security.Permissions;
	using System.Windows;
	using System.Windows.Input;

	using ZenneNor.CyleVel.Configuration;
	using ZenneNor.CyleVel.Configuration.Favorites;
	using ZenneNor.CyleVel.Configuration.FolderMappingValidation;
	using ZenneNor.CyleVel.Core.Authentication;
	using ZenneNor.CyleVel.Core.FileSystem;
	using ZenneNor.CyleVel.IoC;
	using ZenneNor.PublicUI.WPF.MVVM;
	using ZenneNor.PublicUI.WPF.MVVM.Wizard;
	using ZenneNor.CyleVel.i18n;

	/// <summary>
	/// The model of a wizard page to link folders
	/// </summary>
	public class LinkFoldersPageViewModel : PageViewModel
	{
		private readonly IConfiguration configuration;

		private readonly ObservableCollection<FrameworkElement> controls;

		private readonly Func<bool> linkFoldersAction;

		private FolderMapping folderMapping;
		
		private List<FolderMapping> additionalFolderMappings;

		private string appendedLocalFolderPath;

		private ICommand nextCommand;

		private ICommand previousCommand;

		/// <summary>
		/// Initializes a new instance of the <see cref="LinkFoldersPageViewModel"/> class
		/// </summary>
		public LinkFoldersPageViewModel()
		{
			this.linkFoldersAction = this.LinkFolders;

			this.controls = new ObservableCollection<FrameworkElement> { CreateViewService.CreateElement<LinkFoldersControlViewModel>() };

			this.configuration = IocContainer.Get<IConfiguration>();
		}

		/// <summary>
		/// Gets the folder WPF controls
		/// </summary>
		public ObservableCollection<FrameworkElement> LinkControls
		{
			get
			{
				return this.controls;
			}
		}

		/// <summary>
		/// Gets the application name
		/// </summary>
		public string ApplicationName
		{
			get
			{
				return this.configuration.ApplicationName;
			}
		}

		/// <summary>
		/// Gets the command to go to the next wizard page
		/// </summary>
		public ICommand NextCommand
		{
			get
			{
				if (this.nextCommand == null)
				{
					this.nextCommand = new RelayCommand(
						x => this.NextInternal(),
						x => this.CanNextInternal());
				}

				return this.nextCommand;
			}
		}

		/// <summary>
		/// Gets the command to go to the previous wizard page
		/// </summary>
		public ICommand PreviousCommand
		{
			get
			{
				if (this.previousCommand == null)
				{
					this.previousCommand = new RelayCommand(x => this.PreviousInternal());
				}

				return this.previousCommand;
			}
		}

		private void PreviousInternal()
		{
			// raise the previous event
			this.OnPreviousPage(
				new PageViewModelEventArgs
					{
						Actions = new List<Func<bool>>
							{
								this.linkFoldersAction
							}.ToArray(),
						NavigationParameter = new Dictionary<string, NavigationParameter>
							{
								{
									"DefaultFolderMapping",
									new NavigationParameter()
										{
											Value = this.folderMapping
										}
								},
								{
									"AdditionalFolderMappings",
									new NavigationParameter()
										{
											Value = this.additionalFolderMappings
										}
								}
							}
					});
		}

		private void NextInternal()
		{
			// raise the next event
			this.OnNextPage(
				new PageViewModelEventArgs
					{
						// pass the new account to the event handling method if there is any.
						Actions = new List<Func<bool>>
							{
								this.linkFoldersAction
							}.ToArray(),

						// pass the selected folders to the next page
						NavigationParameter = new Dictionary<string, NavigationParameter>
							{
								{
									"DefaultFolderMapping",
									new NavigationParameter()
										{
											Value = this.folderMapping
										}
								},
								{
									"AdditionalFolderMappings",
									new NavigationParameter()
										{
											Value = this.additionalFolderMappings
										}
								}
							}
					});
		}

		private bool CanNextInternal()
		{
			LinkFoldersControlViewModel datacontext = (LinkFoldersControlViewModel)this.controls[0].DataContext;

			return datacontext.FolderMapping != null  // Standort on Drive and Client
				   && datacontext.FolderMapping.LocalFolderPath != null // Standort on Drive and Client
				   && datacontext.FolderMapping.RemoteFolderId != null  // Standort on Drive and Client
				   && datacontext.IsFolderMappingIsValid // Standort on Drive and Client
				   && !datacontext.LoadingFoldersInProgress; // CyleVel Ordner on Drive
		}

		private bool LinkFolders()
		{
			try
			{
				LinkFoldersControlViewModel ordMapping = (LinkFoldersControlViewModel)this.controls[0].DataContext;

				string message;
				bool isValid = IocContainer.Get<IFolderMappingValidationSet>().ValidateFolderMappings(this.folderMapping, out message);

				if (!isValid)
				{
					throw new Exception(message);
				}

				// remove all folder mapping that are already pointing to the same local and remote position.
				if (this.configuration.FolderMappingExists(this.folderMapping))
				{
					this.configuration.RemoveFolderMappings(this.folderMapping);
				}

				if (this.folderMapping.LocalFolderPath != this.appendedLocalFolderPath)
				{
					this.folderMapping.LocalFolderPath += this.folderMapping.LocalFolderPath.EndsWith("\\")
						                                     ? string.Format("{0}{1}", Globals.MyFilesString, "\\")
						                                     : string.Format("{0}{1}{0}", @"\", Globals.MyFilesString);
					this.appendedLocalFolderPath = this.folderMapping.LocalFolderPath;
				}

				// if localFolderPath doesn't exist, create it!
				if (!Directory.Exists(this.folderMapping.LocalFolderPath))
				{
					Directory.CreateDirectory(this.folderMapping.LocalFolderPath);
				}

				// add the folder mapping to the configuration
				this.configuration.AddFolderMappings(this.folderMapping);

				foreach (FolderMapping additionalFolder in this.additionalFolderMappings)
				{
					Logger.Verbose("Adding {0}", additionalFolder.ShortDescription);
					IocContainer.Get<IConfiguration>().AddFolderMappings(additionalFolder);

					if (!Directory.Exists(additionalFolder.LocalFolderPath))
					{
						Logger.Verbose("Creating directory: {0}", additionalFolder.LocalFolderPath);
						Directory.CreateDirectory(additionalFolder.LocalFolderPath);
					}
					else
					{
						Logger.Verbose("{0} already exists.", additionalFolder.LocalFolderPath);
					}
				}

				DirectoryManager.Instance.ConsolidateFolders();

				// Create Windows Explorer Link:
				IFavorites favorites = IocContainer.Get<IFavorites>();
				DirectoryInfo directoryInfo = new DirectoryInfo(this.folderMapping.MainFolderPath);

				favorites.AddToWindowsExplorerFavorites(directoryInfo.Name, directoryInfo.FullName, this.folderMapping.Account);

				return true;
			}
			catch (Exception error)
			{
				MessageBox.Show(
					error.Message,
					IocContainer.Get<IConfiguration>().ApplicationName,
					MessageBoxButton.OK,
					MessageBoxImage.Hand);

				Logger.Error(error.Message);
				Logger.Verbose(error.StackTrace);

				return false;
			}
		}

		private void DefaultFolderLoaded()
		{
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.Invoke(new Action(this.DefaultFolderLoaded));
				return;
			}

			// refresh the NextCommand
			((RelayCommand)this.NextCommand).RaiseExecuteChanged();
		}

		/// <summary>
		/// Called when the page is triggered
		/// </summary>
		/// <param name="navigationParameter">
		/// The navigation parameter.
		/// </param>
		/// <param name="direction">
		/// gets the navigation direction
		/// </param>
		protected override void ActivateInternal(Dictionary<string, NavigationParameter> navigationParameter, NavigationDirection direction)
		{
			LinkFoldersControlViewModel datacontext = (LinkFoldersControlViewModel)this.controls[0].DataContext;
			this.folderMapping = (FolderMapping)navigationParameter["DefaultFolderMapping"].Value;
			datacontext.FolderMapping = (FolderMapping) navigationParameter["DefaultFolderMapping"].Value;

			this.additionalFolderMappings = (List<FolderMapping>)navigationParameter["AdditionalFolderMappings"].Value;
			datacontext.AdditionalFolderMappings = (List<FolderMapping>)navigationParameter["AdditionalFolderMappings"].Value;

		    datacontext.LoadDefaultFoldersAsync(this.DefaultFolderLoaded);
		}

		/// <summary>
		/// Called when the page is disabled
		/// </summary>
		/// <param name="navigationParameter">
		/// The navigation parameter.
		/// </param>
		protected override void DeActivateInternal(Dictionary<string, NavigationParameter> navigationParameter)
		{
		}
	}
}
