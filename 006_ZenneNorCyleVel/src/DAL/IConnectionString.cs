/*
 * Contract that holds a settable database name and connection string.
 */
using ZenneNor.CyleVel.Core;

namespace ZenneNor.CyleVel.DAL
{
    public interface IConnectionString
    {
        string DatabaseName { get; set; }

        string ConnectionString { get; set; }
    }
}
