namespace ZenneNor.CyleVel.UI.View
{
	using System.Windows;

	/// <summary>
	/// Interaction logic for FileFiltersView.xaml
	/// </summary>
	public partial class FileFiltersView : Window
	{
		public FileFiltersView()
		{
			this.InitializeComponent();
		}
	}
}
