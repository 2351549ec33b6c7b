/*
 * Pairs an ID saying what a packet means with a string message, empty when the ID alone says
 * enough.
 */
using Newtonsoft.Json;

namespace NetworkClasses
{
	public struct Packet
	{
		public const int HeartBeatFrequency = 1000;
		public const int HearthBeatDelayTolerance = 8000;

		#region JSON properties

		[JsonProperty]
		public ID PacketID { get; set; }

		[JsonProperty]
		public string Message { get; set; }

		#endregion


		#region Constructors

		public Packet(ID packetID)
		{
			PacketID = packetID;
			Message = "";
		}

		public Packet(ID packetID, string message)
		{
			PacketID = packetID;
			Message = message;
		}

		#endregion


		/// <summary>
		/// The shared JSON settings add no string enum converter, so these IDs are written as
		/// numbers; reordering or inserting members changes what a packet means once serialized.
		/// </summary>
		public enum ID
		{
			#region connect/lobby stage
			Connected,
			Disconnecting,
			Heartbeat,
			GameRoomsList,
			RefreshRooms,
			CancelRoom,
			RoomCancelationSucceeded,
			RoomCancelationFailed,
			CreateRoom,
			RoomCreationSucceeded,
			RoomCreationFailed,
			JoinRoom,
			JoinSucceeded,
			JoinFailed,
			OpponentJoinedRoom,
			OpponentDisconnected,
			#endregion

			#region game stage
			YouStart,
			OpponentStarts,
			PlayersMove,
			RedrawPosition,
			GiveUp,
			PlayAgain,
			NotPlayAgain,
			#endregion
		}

		public override string ToString() => PacketID.ToString("g") + "   " + Message;
	}
}
