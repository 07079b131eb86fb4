using System.Windows.Markup;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public;

namespace ZenneNor.CyleVel.Configuration
{
    /// <summary>
    /// Interface to get the group name of an OX6
    /// </summary>
    public interface IClientGroupName
    {
        /// <summary>
        /// Gets the group name of an OX6
        /// </summary>
        /// <returns>The group name for the OX6</returns>
        string GetGroupName();
    }
}
