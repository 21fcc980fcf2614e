/*
 * Enumerations of the states reported for a camera, an input and an output; the input and output
 * states pair activation with the NO/NC and NUC/UC variants.
 */
using System.Xml.Serialization;

using CymeNix.Framework;
using CymeNix.Supervisor;
using CymeNix.Supervisor.Objects;
using CymeNix.Supervisor.VS;
using CymeNix.Supervisor.VS.Xml;

namespace CymeNix.Supervisor.VS {
	public enum VSCameraState {
		none,
		deactivated,
		idle,
		lostsignal,
		continuous,
		@event,
		alarm
	}

	public enum VSInputState {
		none,
		deactivatedNO,
		activatedNO,
		deactivatedNC,
		activatedNC
	}

	public enum VSOutputState {
		none,
		deactivatedNUC,
		activatedNUC,
		deactivatedUC,
		activatedUC
	}
}
