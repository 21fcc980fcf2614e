/*
 * Localized enumerations for disk failure, disk full, time difference, custody key and password
 * type, plus an unlocalized recording state; several members are aliases of others.
 */
using CymeNix.Framework;

namespace CymeNix.Supervisor.VS
{
	[FxEnum(Localized=true)]
	public enum VSDiskFailValues {
		OK,
		Anomaly,
		Fail,
		/// <summary>
		/// No and NoFail both equal OK, so formatting that value may print any of the three names.
		/// </summary>
		No = OK,
		NoFail = OK,
		Failed = Fail,
		Writing = Anomaly
	}
	[FxEnum(Localized=true)]
	public enum VSDiskFullValues {
		No,
		Yes,
		Empty = Yes
	}
	[FxEnum(Localized=true)]
	public enum VSTimeDifferenceValues {
		Ok,
		Bad
	}
	[FxEnum(Localized=true)]
	public enum VSCustodyKeyStateValues {
		No,
		Yes,
		SentAlarm = Yes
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
		Recording,
		NoRec = NoRecording,
		Rec = Recording
	}
}
