// Stand-in for the Wwise sound engine (absent here): AkActionOnEventType, actions on a playing event.
public enum AkActionOnEventType { AkActionOnEventType_Stop = 0, AkActionOnEventType_Pause = 1, AkActionOnEventType_Resume = 2, AkActionOnEventType_Break = 3, AkActionOnEventType_ReleaseEnvelope = 4 }
