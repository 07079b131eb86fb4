/*
 * Plain holder for a legal URL version, a legal file name and a do-not-show flag.
 */
namespace ZenneNor.CyleVel.Legal
{
    public class LegalRegistryData
    {
        public int LegalUrlVersion { get; set; }

        public string LegalFile { get; set; }

        public bool DoNotShow { get; set; }
    }
}
