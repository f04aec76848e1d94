// Stand-in for the Wwise sound engine (absent here): AKRESULT, the engine's result codes.
public enum AKRESULT { AK_NotImplemented = 0, AK_Success = 1, AK_Fail = 2, AK_PartialSuccess = 3, AK_NotCompatible = 4, AK_AlreadyConnected = 5, AK_IDNotFound = 15, AK_BankAlreadyLoaded = 36, AK_FileNotFound = 66 }
