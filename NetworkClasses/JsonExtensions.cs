/*
 * Serializes any value with the shared settings that FromJson reads back.
 */
using Newtonsoft.Json;

namespace NetworkClasses
{
	public static class JsonExtensions
	{
		public static string ToJson<T>(this T t) => JsonConvert.SerializeObject(t, CommunicationInfo.JsonSettings);
	}
}
