/*
 * Parses JSON into T with the shared settings, whose binder rejects non-game types.
 */
using Newtonsoft.Json;

namespace NetworkClasses
{
	public static class StringExtensions
	{
		public static T FromJson<T>(this string s) => JsonConvert.DeserializeObject<T>(s, CommunicationInfo.JsonSettings);
	}
}
