/*
 * Lets a type control its own JSON form, reading itself from a JsonReader and writing itself to a
 * JsonWriter.
 */
namespace JsonFx.Json
{
	/// <summary>
	/// Used to indicate a type supports DataContractJsonSerializer-style manual serialization
	/// </summary>
	/// <remarks>
	/// http://msdn2.microsoft.com/en-us/library/system.runtime.serialization.json.idatacontractjsonserializer.aspx
	/// </remarks>
	public interface IJsonSerializable
	{
		void ReadJson(JsonReader reader);
		void WriteJson(JsonWriter writer);
	}
}
