using System;

namespace ZenneNor.CyleVel.Annotations
{
    /// <summary>
    ///   Marks a method that raises <see cref="System.ComponentModel.INotifyPropertyChanged.PropertyChanged"/>
    ///   for the property named by its (caller member name) parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        public NotifyPropertyChangedInvocatorAttribute()
        {
        }

        public NotifyPropertyChangedInvocatorAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        /// <summary>
        ///   The name of the parameter that holds the property name.
        /// </summary>
        public string ParameterName { get; private set; }
    }
}
