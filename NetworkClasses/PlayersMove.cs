/*
 * Carries one move: the small edges drawn, their edge type and any redrawing, serialized by
 * backing fields.
 */
using GameModel.Drawing;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NetworkClasses
{
	[JsonObject(MemberSerialization.Fields)]
	public class PlayersMove
	{
		public List<SmallEdge> DrawnEdgeSmallEdges { get; set; }
		public Edge.EdgeType EdgeType { get; set; }
		public RedrawingInfo RedrawingInfo { get; set; }

		public PlayersMove()
		{
		}
	}
}
