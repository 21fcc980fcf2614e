/*
 * Serializable holder for an array of recorded video time entries, exposed through a plain
 * property without copying or checks.
 */
using System;
using CymeNix.Supervisor.Video;

namespace CymeNix.Supervisor.RecordedVideo
{
	[Serializable]
	public class SpvVMDRecordedVideo
	{

		private SpvRecordedVideoTimes[] vmdRecordedVideoData;

		public SpvRecordedVideoTimes[] VMDRecordedVideoData
		{
			get
			{
				return this.vmdRecordedVideoData;
			}

			set
			{
				this.vmdRecordedVideoData = value;
			}
		}


	}
}
