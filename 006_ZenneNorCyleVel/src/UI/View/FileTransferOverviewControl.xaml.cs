namespace ZenneNor.CyleVel.UI.View
{
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for FileTransferOverviewControl.xaml
	/// </summary>
	public partial class FileTransferOverviewControl : UserControl
	{
		public FileTransferOverviewControl()
		{
			InitializeComponent();
		}
	}
}
