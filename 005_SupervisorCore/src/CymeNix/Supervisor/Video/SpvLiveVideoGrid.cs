/*
 * Grid of live video cells that assigns a video stream to the frame holder at a given column and
 * row and keeps a quad layout dimension.
 */
using System;
using CymeNix.Framework.UI;
using CymeNix.Supervisor.Objects;

namespace CymeNix.Supervisor.Video
{
	public class SpvLiveVideoGrid: FxGrid
	{
		private SpvQuadsValue dimension;

		public void SetVideoStream(ISpvVideoStream videoStream, int x, int y)
		{
			// Calls made while Items is null, or with x or y past the array bounds, are ignored.
			if (this.Items != null && (this.Items as Object[,]).GetLength(0) > x && (this.Items as Object[,]).GetLength(1) > y)
			{
				SpvVideoFrameHolder frame = (SpvVideoFrameHolder)(this.Items as Object[,])[x, y];
				frame.VideoStream = videoStream;
			}
		}

		public SpvQuadsValue Dimension
		{
			get
			{
				return dimension;
			}
			set
			{
				dimension = value;
			}
		}
    }
}
