/*
 * Records every property assignment made through Set in a name-to-value dictionary, so that only
 * the touched properties can later be copied onto another instance of T. Derived classes send
 * their property setters through Set, which stores the value in the backing field, records it
 * under the caller's member name and raises PropertyChanged. GetChanges builds a fresh T and hands
 * it to ApplyChanges, which writes each recorded value onto it by reflection. Reset empties the
 * record, so Changed turns false again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ZenneNor.Public
{
	/// <summary>
	/// Generic class that tracks changes between a class and its default value.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public abstract class ChangeTracker<T> : INotifyPropertyChanged where T : class, new()
	{
		#region Private fields

		/// <summary>
		/// The property changes array.
		/// </summary>
		private readonly Dictionary<string, object> PropertyChanges = new Dictionary<string, object>();
		#endregion

		#region public fields

		/// <summary>
		/// Event that indicates that the property has been changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region Public properties

		/// <summary>
		/// Indicates that this change tracker has pending changes.
		/// </summary>
		public bool Changed
		{
			get
			{
				// True as soon as any property has gone through Set, even when the new value
				// equals the old one, because Set never compares values.
				return (0 < PropertyChanges.Count);
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Resets all the pending changes for this tracker.
		/// </summary>
		public void Reset()
		{
			// Only the record is emptied: backing fields keep their current values and no
			// PropertyChanged event is raised.
			PropertyChanges.Clear();
		}

		/// <summary>
		/// Gets the changes made to this class.
		/// </summary>
		/// <returns>Class with changed values.</returns>
		public T GetChanges()
		{
			// Every property not in the record keeps the default given by T's parameterless
			// constructor, so the result holds only the changed values.
			var obj = new T();
			ApplyChanges(ref obj);
			return obj;
		}

		/// <summary>
		/// Applies the changes to the provided object.
		/// </summary>
		/// <param name="obj">Object to update.</param>
		public void ApplyChanges(ref T obj)
		{
			// Because obj is passed by ref, a null target is replaced with a new T and the caller
			// receives that new instance.
			if (obj == null) obj = new T();
			var objType = obj.GetType();

			foreach (var pair in PropertyChanges)
			{
				// Names are looked up on the runtime type of obj; a name with no public property
				// there, or with no setter, is skipped without error.
				var property = objType.GetProperty(pair.Key);
				if (null != property && property.CanWrite)
				{
					property.SetValue(obj, pair.Value, null);
				}
			}
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Sets the property value for this class and keeps track of the changed properties.
		/// </summary>
		/// <typeparam name="TProperty">The type of the property.</typeparam>
		/// <param name="propertyHolder">Reference to the property value holder.</param>
		/// <param name="value">The new value.</param>
		/// <param name="memberName">Name of the property.</param>
		protected void Set<TProperty>(ref TProperty propertyHolder, TProperty value, [CallerMemberName]string memberName = "")
		{
			propertyHolder = value;
			// Indexer assignment overwrites an earlier entry, so the record holds only the latest
			// value for each property name.
			PropertyChanges[memberName] = value;
			if (null != PropertyChanged)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(memberName));
			}
		}
		#endregion
	}
}
