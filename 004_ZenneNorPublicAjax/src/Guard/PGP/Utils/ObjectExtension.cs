using System;

namespace ZenneNor.Public.Ajax.Guard.PGP.Utils 
{
public static class ObjectExtension {
	/// <summary>
	/// Returns the value, or throws an <see cref="ArgumentNullException"/> with the given message when it is null.
	/// </summary>
	public static T RequireNotNull<T>(this T value, string message) where T : class {
		if(value == null)
			throw new ArgumentNullException(message);
		return value;
	}
}
}
