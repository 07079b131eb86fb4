/*
 * Reports whether automatic updates are on; the property is fixed to true, and a separate private
 * check asks Windows Installer whether any product is registered under a fixed upgrade code.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace ZenneNor.CyleVel.Update
{
    public class AutoUpdateEnabled : IAutoUpdateEnabled
    {
        private const string OxUpdaterUpgradeCode = "{7951C72C-CFD9-487F-B810-BB1A787F0538}";

        [DllImport("msi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint MsiEnumRelatedProducts(string strUpgradeCode, int reserved, int iIndex, StringBuilder sbProductCode);

        private bool IsOXUpdaterInstalled()
        {
            var productCodeBuilder = new StringBuilder(39);
            // MsiEnumRelatedProducts returns 0 when a related product exists at index 0.
            var installResult = MsiEnumRelatedProducts(OxUpdaterUpgradeCode, 0, 0, productCodeBuilder);
            if (installResult == 0)
            {
                return true;
            }
            return false;
        }

        public bool IsAutoUpdateEnabled
        {
            get { return true; }
        }
    }
}
