/*
 * Supplies a fixed list of three feature names, building a new array on every read.
 */
namespace ZenneNor.CyleVel.Core.RemoteSettings
{
    internal class AdditionalAdditionalCapabilities : IAdditionalCapabilities
    {
        public string[] Capabilities =>
            new[]
            {
                "document_preview",
                "text",
                "spreadsheet"
            };
    }
}
