using CymeNix.Framework;

namespace CymeNix.Supervisor.VS
{
	[FxEnum(Localized=true)]
	public enum VSDiskFailValues {
		OK,
		Anomaly,
		Fail
	}
	[FxEnum(Localized=true)]
	public enum VSDiskFullValues {
		No,
		Yes
	}
	[FxEnum(Localized=true)]
	public enum VSTimeDifferenceValues {
		Ok,
		Bad
	}
	[FxEnum(Localized=true)]
	public enum VSCustodyKeyStateValues {
		No,
		Yes
	}
	[FxEnum(Localized=true)]
	public enum VSPasswordType {
		Administrator,
		Supervisor,
		Operator
	}
	public enum VSRecordingState {
		Unknown,
		NoRecording,
		Recording
	}
}
