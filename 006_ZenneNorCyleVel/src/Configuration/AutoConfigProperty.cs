namespace ZenneNor.CyleVel.Configuration
{
    using System;

    /// <summary>
    /// Marks a property of an authentication handler that the configuration stores and restores on its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoConfigProperty : Attribute
    {
        /// <summary>
        /// Creates the attribute.
        /// </summary>
        /// <param name="encrypt">True if the value is stored encrypted</param>
        public AutoConfigProperty(bool encrypt)
        {
            Encrypt = encrypt;
        }

        /// <summary>
        /// Gets if the value is stored encrypted.
        /// </summary>
        public bool Encrypt { get; private set; }
    }
}
