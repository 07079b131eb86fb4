namespace ZenneNor.CyleVel.Core.IPC.Commands
{
    using System;

    /// <summary>
    /// Base message handler class.
    /// </summary>
    public abstract class AbstractIPCCommand
    {
        /// <summary>
        /// Executes message based on content.
        /// </summary>
        /// <param name="parameters">Content separated into pieces.</param>
        /// <returns>Result of execution.</returns>
        public abstract string Execute(string[] parameters);

        /// <summary>
        /// Gets caption for menu.
        /// </summary>
        public abstract string Caption { get; }

        public abstract bool IsEnabled(string[] parameters);

        public abstract bool IsVisible(string[] parameters);

        public virtual string Name
        {
            get
            {
                return this.GetType().Name;
            }
        }

        public virtual object[] GetConstructorParameters()
        {
            return null;
        }

        protected string[] SplitParameter(string parameter, char separator)
        {
            if (parameter.Contains(separator.ToString()))
            {
                return parameter.Split(separator);
            }

            return new[] { parameter };
        }
    }
}
