using System.Drawing;
using CymeNix.Framework;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Video;

namespace CymeNix.Supervisor.UI
{
	/// <summary>
	/// Carries a point, a node and a connected unit together; all three are fixed at construction.
	/// </summary>
	public class SpvGetVideoStreamInfo
	{
		/// <summary>
		/// The Point.Empty start value is always replaced by the constructor.
		/// </summary>
		private Point point = Point.Empty;
		private IFxNode node;
		private FxReference connectedUnit;

		/// <summary>
		/// Initializes a new instance of the <see cref="SpvGetVideoStreamInfo"/> class.
		/// </summary>
		/// <param name="point">The point.</param>
		/// <param name="node">The node.</param>
		/// <param name="connectedUnit">The connected unit.</param>
		public SpvGetVideoStreamInfo(Point point, IFxNode node, FxReference connectedUnit)
		{
			this.point = point;
			this.node = node;
			this.connectedUnit = connectedUnit;
		}
		/// <summary>
		/// Gets the node.
		/// </summary>
		/// <value>The node.</value>
		public IFxNode Node
		{
			get{return node;}
		}
		/// <summary>
		/// Gets the point.
		/// </summary>
		/// <value>The point.</value>
		public Point Point
		{
			get{return this.point;}
		}
		/// <summary>
		/// Gets the stream generator.
		/// </summary>
		/// <value>The stream generator.</value>
		public ISpvVideoStreamGenerator StreamGenerator
		{
			// Null when the node is null or does not implement ISpvVideoStreamGenerator.
			get{return this.node as ISpvVideoStreamGenerator;}
		}
		/// <summary>
		/// Gets the connected unit.
		/// </summary>
		/// <value>The connected unit.</value>
		public FxReference ConnectedUnit
		{
			get
			{
				return connectedUnit;
			}
		}
	}
}
