using System;

namespace CymeNix.Supervisor.UI
{
	/// <summary>
	/// Valores de los estados de los botones de SpvVideoPlaybackControls y SpvVideoEventControls (GoBackwardsState, GoForwardState, NextEventState, PlayPauseState...).
	/// </summary>
	public sealed class VideoCommandStates
	{
		/// <summary>
		/// Private constructor: the states are plain int constants, not an enum, so the properties
		/// that use them can hold any int.
		/// </summary>
		private VideoCommandStates()
		{
		}

		/// <summary>
		/// Estado normal: el botón depende del flujo de vídeo
		/// </summary>
		public const int Default = 0;
		/// <summary>
		/// Botón pulsado
		/// </summary>
		public const int Pressed = 1;
		/// <summary>
		/// Botón habilitado aunque el flujo de vídeo no lo permita
		/// </summary>
		public const int Enabled = 2;
	}
}
