/*
 * Gives the calibration system int aliases for MessageComponent's message ids. Each alias is cast
 * from a MessageTypes entry, so both sides share one numbering, and the int can be passed straight
 * to MessageComponent.MessageRecieved. No alias exists here for NoDevicesConnected (0) or the
 * finish errors 18 to 20.
 */
namespace CydeRel
{
	/// <summary>
	/// The calibration system's names for entries of MessageComponent's message table.
	/// </summary>
	internal static class MessageType
	{
		public const int FailedToConnectDevice = (int)MessageComponent.MessageTypes.ErrorConnectDevice;
		public const int FailedToSetCenterLine = (int)MessageComponent.MessageTypes.ErrorCenterLine;
		public const int VerifiedCenterLine = (int)MessageComponent.MessageTypes.VerifiedCenterLine;
		/// <summary>
		/// Maps to ErrorLineOutOfRange (4), whose text says the wand is turned too far from the
		/// line.
		/// </summary>
		public const int FailedToVerifyLine = (int)MessageComponent.MessageTypes.ErrorLineOutOfRange;
		public const int FailedToSetGroundPlane = (int)MessageComponent.MessageTypes.ErrorGroundPlane;
		public const int VerifiedGroundPlane = (int)MessageComponent.MessageTypes.VerifiedGroundPlane;
		/// <summary>
		/// The eight move-wand aliases keep MessageTypes' order, 7 to 14: right, left, up and down
		/// for the center line, then the same four for the ground plane.
		/// </summary>
		public const int FailedSetCenterLineMoveWandRight = (int)MessageComponent.MessageTypes.ErrorSetCenterLineMoveWandRight;
		public const int FailedSetCenterLineMoveWandLeft = (int)MessageComponent.MessageTypes.ErrorSetCenterLineMoveWandLeft;
		public const int FailedSetCenterLineMoveWandUp = (int)MessageComponent.MessageTypes.ErrorSetCenterLineMoveWandUp;
		public const int FailedSetCenterLineMoveWandDown = (int)MessageComponent.MessageTypes.ErrorSetCenterLineMoveWandDown;
		public const int FailedSetGroundPlaneMoveWandRight = (int)MessageComponent.MessageTypes.ErrorSetGroundPlaneMoveWandRight;
		public const int FailedSetGroundPlaneMoveWandLeft = (int)MessageComponent.MessageTypes.ErrorSetGroundPlaneMoveWandLeft;
		public const int FailedSetGroundPlaneMoveWandUp = (int)MessageComponent.MessageTypes.ErrorSetGroundPlaneMoveWandUp;
		public const int FailedSetGroundPlaneMoveWandDown = (int)MessageComponent.MessageTypes.ErrorSetGroundPlaneMoveWandDown;
	}
}
