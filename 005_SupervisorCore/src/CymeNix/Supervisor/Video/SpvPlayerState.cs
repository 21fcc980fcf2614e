/*
 * Player state flags that can be combined and tested bitwise.
 */
using System;

namespace CymeNix.Supervisor.Video
{
	[Flags]
	public enum SpvPlayerState
	{
		Play			= 0x0002,
		Stop			= 0x0004,
		Pause			= 0x0008,
		Rewind			= 0x0010,
		Fastplay		= 0x0020,
		Empty			= 0x0040,
		/// <summary>
		/// Combines Stop, Pause and Empty so one AND test matches any of them.
		/// </summary>
		NoMove			= Stop | Pause | Empty
	}
}
