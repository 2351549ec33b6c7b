using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace NetworkClasses
{
	/// <summary>
	/// Both ends must use these settings. Auto writes "$type" only where the runtime type differs
	/// from the declared one, and All adds "$id"/"$ref" so shared objects stay shared. A null
	/// MaxDepth sets no depth limit.
	/// </summary>
	public static class CommunicationInfo
	{
		public const int ConnectionPort = 20100;
		public const string NewLine = "\n";
		public static readonly JsonSerializerSettings JsonSettings =
			new JsonSerializerSettings {MaxDepth = null, TypeNameHandling = TypeNameHandling.Auto, PreserveReferencesHandling = PreserveReferencesHandling.All, SerializationBinder = new GameTypesBinder() };

		/// <summary>
		/// Lets the type names in received JSON name only the game's own types, so that a packet
		/// cannot make the deserializer create any other type.
		/// </summary>
		private class GameTypesBinder : DefaultSerializationBinder
		{
			private static readonly Assembly[] GameAssemblies = { typeof(GameModel.Drawing.Position).Assembly, typeof(CommunicationInfo).Assembly };

			public override Type BindToType(string? assemblyName, string typeName)
			{
				// The assembly is checked by name first, so that no other assembly is loaded.
				Type? type = GameAssemblies.Any(assembly => assembly.GetName().Name == assemblyName)
					? base.BindToType(assemblyName, typeName) : null;
				// A refused type throws, so the whole message fails to deserialize.
				if (type == null || !IsGameType(type))
					throw new JsonSerializationException($"Type '{typeName}' is not a game type.");
				return type;
			}

			/// <summary>
			/// Generic arguments are checked recursively, so a generic type from another assembly
			/// is refused even with game type arguments.
			/// </summary>
			private static bool IsGameType(Type type) =>
				GameAssemblies.Contains(type.Assembly) && type.GetGenericArguments().All(IsGameType);
		}
	}
}
