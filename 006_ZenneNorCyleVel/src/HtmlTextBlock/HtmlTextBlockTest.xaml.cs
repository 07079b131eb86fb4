/*
 * Code-behind for a test window that only loads its markup, a grid holding one text box.
 */
namespace HtmlTextBlock
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for HtmlTextBlockTest.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            this.InitializeComponent();
        }
    }
}
