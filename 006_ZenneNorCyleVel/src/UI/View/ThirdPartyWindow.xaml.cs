/*
 * Lists the third-party libraries bundled with the app. At construction it reads licenses.json
 * from the Policies folder under the install directory, deserialises it into ThirdPartyJsonList
 * and binds the Libraries list to the ListBox. Each entry's hyperlink opens in the system's
 * default handler.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;
using Newtonsoft.Json;
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.IoC;
using ZenneNor.CyleVel.UI.View.Controls;

namespace ZenneNor.CyleVel.UI.View
{
    public partial class ThirdPartyWindow
    {
        public ThirdPartyWindow()
        {
            InitializeComponent();
            LoadLibraries();
        }

        private void LoadLibraries()
        {
            // Runs synchronously in the constructor, so a missing or malformed file throws there
            // and the window is never created.
            var policiesJson = JsonConvert.DeserializeObject<ThirdPartyJsonList>(File.ReadAllText(Path.Combine(GetPolicyDirectory(), "licenses.json")));
            ThirdPartyList.ItemsSource = policiesJson.Libraries;
        }

        private string GetPolicyDirectory()
        {
            var path = IocContainer.Get<IConfiguration>().InstallDir;
            path = Path.Combine(path, "Policies");
            // Ensures a trailing separator, so an install directory of C:\App yields
            // C:\App\Policies\.
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                path = path + Path.DirectorySeparatorChar;
            }
            return path;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(((Hyperlink)sender).NavigateUri.ToString());
            // Marking the event handled stops WPF from also trying to navigate inside the window.
            e.Handled = true;
        }
    }

    /// <summary>
    /// Shape of licenses.json: an object with a Libraries array. Only Name and Url are bound in the
    /// list template.
    /// </summary>
    public class ThirdPartyJsonList
    {
        public List<ThirdPartyItem> Libraries { get; set; }
    }

    public class ThirdPartyItem
    {
        public string Name { get; set; }
        public string License { get; set; }
        public string LicenseUrl { get; set; }
        public string Copyright { get; set; }
        public string Url { get; set; }
    }
}
