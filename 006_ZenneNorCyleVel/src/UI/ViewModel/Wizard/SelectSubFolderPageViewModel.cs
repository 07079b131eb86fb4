namespace ZenneNor.CyleVel.UI.ViewModel.Wizard
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.IO;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;

	using ZenneNor.PublicUI.WPF.MVVM;
	using ZenneNor.PublicUI.WPF.MVVM.Wizard;

	/// <summary>
	/// The model of a wizard page to select subfolder to synchhronize
	/// </summary>
	public class SelectSubFolderPageViewModel : PageViewModel
	{
		private readonly Func<bool> selectSubfoldersAction;

		private ICommand finishCommand;

		private ICommand previousPageCommand;

		/// <summary>
		/// Initializes a new instance of the <see cref="SelectSubFolderPageViewModel"/> class
		/// </summary>
		public SelectSubFolderPageViewModel()
		{
			this.selectSubfoldersAction = this.SelectSubfolders;

			this.TreeElements = new ObservableCollection<TreeElement>();
		}

		/// <summary>
		/// Gets the finish command
		/// </summary>
		public ICommand FinishCommand
		{
			get
			{
				if (this.finishCommand == null)
				{
					this.finishCommand = new RelayCommand(this.FinishInternal);
				}

				return this.finishCommand;
			}
		}

		/// <summary>
		/// Gets the command to go to the previous wizard page
		/// </summary>
		public ICommand PreviousPageCommand
		{
			get
			{
				if (this.previousPageCommand == null)
				{
					this.previousPageCommand = new RelayCommand(x => this.PreviousPageInternal());
				}

				return this.previousPageCommand;
			}
		}

		/// <summary>
		/// Gets or sets the tree elements.
		/// </summary>
		public ObservableCollection<TreeElement> TreeElements { get; set; }

		private void PreviousPageInternal()
		{
			// raise the previous event
			this.OnPreviousPage(new PageViewModelEventArgs { Actions = new List<Func<bool>> { this.selectSubfoldersAction }.ToArray() });
		}

		private void FinishInternal(object obj)
		{
			// raise the finished event
			this.OnFinished(new PageViewModelEventArgs { Actions = new List<Func<bool>> { this.selectSubfoldersAction }.ToArray() });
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

		/// <summary>
		/// Creates the tree.
		/// </summary>
		/// <param name="rootPath">The root path.</param>
		private void CreateTree(string rootPath)
		{
			this.TreeElements.Clear();

			TreeElement rootElement = new TreeElement(rootPath);
			rootElement.Children.AddRange(this.CreateSubTree(rootPath));

			this.TreeElements.Add(rootElement);
			rootElement.IsChecked = true;
		}

		/// <summary>
		/// Creates the sub tree.
		/// </summary>
		/// <param name="parentPath">The parent path.</param>
		/// <returns>
		/// a list of tree elements
		/// </returns>
		private List<TreeElement> CreateSubTree(string parentPath)
		{
			List<TreeElement> treeElements = new List<TreeElement>();
			DirectoryInfo directoryInfo = new DirectoryInfo(parentPath);

			DirectoryInfo[] directories = directoryInfo.GetDirectories("*.*");

			foreach (DirectoryInfo directory in directories)
			{
				var rootElement = new TreeElement(directory.Name);
				rootElement.IsChecked = true;
				rootElement.Children.AddRange(this.CreateSubTree(directory.FullName));
				treeElements.Add(rootElement);
			}

			return treeElements;
		}

		private bool SelectSubfolders()
		{
			MessageBox.Show("SetSubfolder");
			return true;
		}
	}
}
