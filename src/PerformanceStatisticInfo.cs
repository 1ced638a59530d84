/*
 * Holds one snapshot of frame timing and network counters, and lets uLink BitStream carry it.
 * Serialize writes the 13 fields in a fixed order, and the BitStream constructor reads them back
 * in the same order. Adding, removing or reordering a field means changing both methods together,
 * or the reads shift and return wrong values. RegisterBitStreamCodecs registers the pair with
 * BitStreamCodec under this type.
 */
using uLink;

internal class PerformanceStatisticInfo
{
    /// <summary>
    /// In PerformanceStatisticsManager this is a count of frames over one sampling window, not a
    /// rate.
    /// </summary>
    public float FPS;
    public int WarnFramesCount;
    public int ErrorFramesCount;
    public int AvgPing;
    public int MinPing;
    public int MaxPing;
    /// <summary>
    /// The three loss fields hold ratios of resent to sent messages, not percentages; senders to
    /// StatsD scale them by 100.
    /// </summary>
    public float AvgMsgLoss;
    public float MinMsgLoss;
    public float MaxMsgLoss;
    public int MsgSentPerSec;
    public int MsgRecievePerSec;
    public int BytesSentPerSec;
    public int BytesRecivePerSec;

    /// <summary>
    /// Leaves every field at zero; the aggregator and the manager treat a zero ping as "not set
    /// yet".
    /// </summary>
    public PerformanceStatisticInfo()
	{
	}

    /// <summary>
    /// Field order and types must match Serialize exactly.
    /// </summary>
    public PerformanceStatisticInfo(BitStream stream)
    {
        FPS = stream.Read<float>();
        WarnFramesCount = stream.Read<int>();
        ErrorFramesCount = stream.Read<int>();
        AvgPing = stream.Read<int>();
        MinPing = stream.Read<int>();
        MaxPing = stream.Read<int>();
        AvgMsgLoss = stream.Read<float>();
        MinMsgLoss = stream.Read<float>();
        MaxMsgLoss = stream.Read<float>();        
        MsgSentPerSec = stream.Read<int>();
        MsgRecievePerSec = stream.Read<int>();
        BytesSentPerSec = stream.Read<int>();
        BytesRecivePerSec = stream.Read<int>();
    }

    public static void RegisterBitStreamCodecs()
    {
        BitStreamCodec.Add<PerformanceStatisticInfo>(DeSerialize, Serialize);
    }

    /// <summary>
    /// Casts value directly, so an object of another type throws InvalidCastException; codecOptions
    /// is not read.
    /// </summary>
    public static void Serialize(BitStream stream, object value, params object[] codecOptions)
    {
        PerformanceStatisticInfo vfInfo = (PerformanceStatisticInfo)value;

        stream.Write<float>(vfInfo.FPS);
        stream.Write<int>(vfInfo.WarnFramesCount);
        stream.Write<int>(vfInfo.ErrorFramesCount);
        stream.Write<int>(vfInfo.AvgPing);
        stream.Write<int>(vfInfo.MinPing);
        stream.Write<int>(vfInfo.MaxPing);
        stream.Write<float>(vfInfo.AvgMsgLoss);
        stream.Write<float>(vfInfo.MinMsgLoss);
        stream.Write<float>(vfInfo.MaxMsgLoss);
        stream.Write<int>(vfInfo.MsgSentPerSec);
        stream.Write<int>(vfInfo.MsgRecievePerSec);
        stream.Write<int>(vfInfo.BytesSentPerSec);
        stream.Write<int>(vfInfo.BytesRecivePerSec);
    }

    public static object DeSerialize(BitStream stream, params object[] codecOptions)
    {
        return new PerformanceStatisticInfo(stream);
    }
}
