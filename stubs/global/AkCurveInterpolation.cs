// Stand-in for the Wwise sound engine (absent here): AkCurveInterpolation, fade curve shapes.
public enum AkCurveInterpolation { AkCurveInterpolation_Log3 = 0, AkCurveInterpolation_Sine = 1, AkCurveInterpolation_Log1 = 2, AkCurveInterpolation_InvSCurve = 3, AkCurveInterpolation_Linear = 4 }
