using System;

namespace CymeNix.Supervisor.Video
{
	/// <summary>
	/// Velocidades de reproducción de un flujo de vídeo grabado (valores de ISpvVideoStream.Speed, 0 es parado).
	/// Las velocidades rápidas hacia delante son 4, 8 y 16.
	/// </summary>
	public enum SpvVideoStreamSpeed
	{
		/// <summary>
		/// Retroceso de un fotograma clave
		/// </summary>
		Backward = -1,
		/// <summary>
		/// Retroceso rápido
		/// </summary>
		FastBackward = -2,
		/// <summary>
		/// Retroceso fotograma a fotograma
		/// </summary>
		BackwardFrameByFrame = -3,
		/// <summary>
		/// Parado
		/// </summary>
		Stop = 0,
		/// <summary>
		/// Reproducción normal
		/// </summary>
		Forward = 1,
		/// <summary>
		/// Avance fotograma a fotograma
		/// </summary>
		ForwardFrameByFrame = 2
	}
}
