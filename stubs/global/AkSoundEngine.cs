// Stand-in for the Wwise sound engine (absent here): AkSoundEngine, which posts events and returns increasing playing ids, and keeps a record of the events posted; nothing is heard.
using System.Collections.Generic;
using UnityEngine;

public static partial class AkSoundEngine
{
    private static uint nextPlayingId;
    private static readonly Dictionary<uint, string> playing = new Dictionary<uint, string>();
    private static readonly Dictionary<string, float> rtpcs = new Dictionary<string, float>();
    private static readonly List<(uint eventId, string eventName)> posted = new List<(uint, string)>();

    public static IReadOnlyDictionary<uint, string> StandInPlaying => playing;
    // Every event posted so far, in order: its Wwise id, and its name when it was posted by name (null when by id).
    public static IReadOnlyList<(uint eventId, string eventName)> StandInPosted => posted;
    public static bool IsInitialized() => true;

    public static uint GetIDFromString(string name)
    {
        uint hash = 2166136261;
        foreach (char c in (name ?? "").ToLowerInvariant()) { hash *= 16777619; hash ^= (byte)c; }
        return hash;
    }

    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        if (string.IsNullOrEmpty(eventName)) return 0u;
        uint id = ++nextPlayingId;
        playing[id] = eventName;
        posted.Add((GetIDFromString(eventName), eventName));
        return id;
    }

    public static uint PostEvent(uint eventId, GameObject gameObject)
    {
        if (eventId == 0u) return 0u;
        uint id = ++nextPlayingId;
        playing[id] = eventId.ToString();
        posted.Add((eventId, null));
        return id;
    }

    public static void StopPlayingID(uint playingId) => playing.Remove(playingId);
    /// <summary>
    /// The transition duration is ignored here and the id is dropped at once, where Wwise fades the
    /// sound out over that time first.
    /// </summary>
    public static void StopPlayingID(uint playingId, int transitionDuration) => playing.Remove(playingId);
    public static void StopPlayingID(uint playingId, int transitionDuration, AkCurveInterpolation fadeCurve) => playing.Remove(playingId);

    public static AKRESULT ExecuteActionOnPlayingID(AkActionOnEventType actionType, uint playingId, int transitionDuration)
    {
        if (!playing.ContainsKey(playingId)) return AKRESULT.AK_IDNotFound;
        if (actionType == AkActionOnEventType.AkActionOnEventType_Stop) playing.Remove(playingId);
        return AKRESULT.AK_Success;
    }

    public static AKRESULT ExecuteActionOnPlayingID(AkActionOnEventType actionType, uint playingId)
        => ExecuteActionOnPlayingID(actionType, playingId, 0);

    public static AKRESULT SetRTPCValue(string rtpcName, float value) { rtpcs[rtpcName] = value; return AKRESULT.AK_Success; }
    /// <summary>
    /// The game object is ignored, so the value lands in one global table, unlike Wwise, where it
    /// sets the parameter on that object only.
    /// </summary>
    public static AKRESULT SetRTPCValue(string rtpcName, float value, GameObject gameObject) { rtpcs[rtpcName] = value; return AKRESULT.AK_Success; }
    public static AKRESULT SetRTPCValue(uint rtpcId, float value) { rtpcs[rtpcId.ToString()] = value; return AKRESULT.AK_Success; }
    public static float StandInGetRTPCValue(string rtpcName) => rtpcs.TryGetValue(rtpcName, out var v) ? v : 0f;
    public static AKRESULT SetState(string stateGroup, string state) => AKRESULT.AK_Success;
}
