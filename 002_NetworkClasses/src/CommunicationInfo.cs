using Newtonsoft.Json;

namespace NetworkClasses
{
	public static class CommunicationInfo
	{
		public const int ConnectionPort = 20100;
		public const string NewLine = "\n";
		public static readonly JsonSerializerSettings JsonSettings =
			new JsonSerializerSettings {MaxDepth = null, TypeNameHandling = TypeNameHandling.Auto, PreserveReferencesHandling = PreserveReferencesHandling.All };
	}
}
