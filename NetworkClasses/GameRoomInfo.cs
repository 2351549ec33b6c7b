/*
 * Names a game room and its starting position; field serialization lets the get-only properties
 * round-trip through JSON.
 */
using GameModel.Drawing;
using Newtonsoft.Json;

namespace NetworkClasses
{
	[JsonObject(MemberSerialization.Fields)]
	public struct GameRoomInfo
	{
		public GameRoomInfo(string name, Position startingPosition)
		{
			Name = name;
			StartingPosition = startingPosition;
		}

		public string Name { get; }
		public Position StartingPosition { get; }

		public override string ToString() => Name;
	}
}
