/*
 * Lists JSON token kinds: literals, numbers, strings, brackets, delimiters and end of input.
 */
namespace JsonFx.Json
{
	internal enum JsonToken
	{
		End,

		Undefined,
		Null,
		False,
		True,
		NaN,
		PositiveInfinity,
		NegativeInfinity,
		Number,
		String,

		ArrayStart,
		ArrayEnd,
		ObjectStart,
		ObjectEnd,
		NameDelim,
		ValueDelim
	}
}
