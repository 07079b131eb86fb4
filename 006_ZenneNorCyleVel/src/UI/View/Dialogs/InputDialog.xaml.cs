/*
 * Handles a modal text-input window: OK and Cancel buttons, or Return and Escape in the Input box,
 * set DialogResult to true or false and close it, and on load Input is focused with its text
 * selected.
 */
namespace ZenneNor.CyleVel.UI.View.Dialogs
{
	using System.Windows;
	using System.Windows.Input;



	/// <summary>
	/// Interaction logic for InputDialog.xaml
	/// </summary>
	public partial class InputDialog : Window
	{
		public InputDialog()
		{
			this.InitializeComponent();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
			this.Close();
		}

		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		private void Grid_Loaded(object sender, RoutedEventArgs e)
		{
			this.Input.Focus();
			this.Input.SelectAll();
		}

		private void Input_KeyDown(object sender, KeyEventArgs e)
		{
			// Any key other than Return or Escape is left to the text box unchanged.
			if (e.Key == Key.Return)
			{
				this.DialogResult = true;
				this.Close();
			}
			else if (e.Key == Key.Escape)
			{
				this.DialogResult = false;
				this.Close();
			}
		}
	}
}
