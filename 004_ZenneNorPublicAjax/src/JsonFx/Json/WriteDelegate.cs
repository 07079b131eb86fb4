namespace JsonFx.Json
{
	/// <summary>
	/// Delegate used to write out serialized objects.
	/// </summary>
	/// <param name="writer">JsonWriter used to serializing values as and when necessary</param>
	/// <param name="value">Object instance that needs to be serialized</param>
	public delegate void WriteDelegate<T>(JsonWriter writer, T value);
}
