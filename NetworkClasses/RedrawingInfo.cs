/*
 * Holds a redrawn position and the transformation behind it; backing fields, not properties, are
 * serialized.
 */
using GameModel;
using GameModel.Drawing;
using Newtonsoft.Json;

namespace NetworkClasses
{
	[JsonObject(MemberSerialization.Fields)]
	public class RedrawingInfo
	{
		public Position RedrawnPosition { get; set; }
		public PositionTransformation Transformation { get; set; }

		public RedrawingInfo()
		{
		}
	}
}
