using System;
using System.Collections.Generic;

namespace TALLADEX.Base
{
    sealed class Constants
    {
        /// <summary>
        /// Zero ticks with UTC kind is 0001-01-01T00:00:00Z, well before the 1900 lower bound the
        /// BatchInfo remarks set, so no valid begin or end can equal it. DateTime equality compares
        /// ticks only and ignores Kind, so this equals DateTime.MinValue and an all-zero DateTime
        /// of any kind.
        /// </summary>
        public static readonly DateTime EmptyDateTime = new DateTime(0, DateTimeKind.Utc);
    }


    /// <summary>
    /// Identification object for a batch execution.
    /// </summary>
    /// <remarks>
    /// Each execution of a recipe or process control logic is a record or
    /// log entry for the name of the process (for which class of
    /// operation is it an instance). Each execution is a record or log entry uniquely identified with the
    /// moment/period it was active (considering any number of tags
    /// used).
    /// The name is the identifier for the node Process (Process is the
    /// class or type of operations; a Batch is a specific instance of a
    /// Process).
    /// </remarks>
    /// <remarks>
    /// For the begin and end properties: must be Coordinated Universal
    /// Time (UTC), now or in the past, not prior to 1900-01-01T00:00:00 and
    /// the time span between batch start and stop time must not be
    /// negative.
    /// </remarks>
    public struct BatchInfo
    {
        /// <summary>
        /// For a name. The name is the identifier (Id) on the tag (TagNodeInfo.Id) for batch identification:
        /// the second part, in between the slash characters ("/").
        /// For example,
        /// Id "Tortill/Filling/Temperature.C" for Filling,
        /// Id "Tortill/Baking/Temperature.C" for Baking
        /// Id: "Bowl/Toppings/Efficiency.gr_m2" for Toppings
        /// </summary>
        public string name;

        /// <summary>
        /// For a Time Stamp. Must be a time stamp.
        /// </summary>
        public DateTime begin;

        /// <summary>
        /// For a Time Stamp. Must be a time stamp.
        /// </summary>
        public DateTime end;

        /// <summary>
        /// Stores the values as given and checks none of the UTC, range or ordering rules in the
        /// remarks.
        /// </summary>
        public BatchInfo(string name, DateTime begin, DateTime end)
        {
            this.name = name;
            this.begin = begin;
            this.end = end;
        }

        /// <summary>
        /// Leaves end at the empty sentinel, marking a batch with a begin but no end.
        /// </summary>
        public BatchInfo(string name, DateTime begin) :
            this(name, begin, Constants.EmptyDateTime)
        {
        }

        /// <summary>
        /// Both begin and end hold the empty sentinel here. A default(BatchInfo) differs only in
        /// having a null name, because its zero-tick times compare equal to the sentinel.
        /// </summary>
        public static readonly BatchInfo Empty = new BatchInfo("", Constants.EmptyDateTime);
    }

    public interface IConnection: IDisposable
    {
        DateTime GetCurrentTime();

        int GetNumNodes();

        INode GetNode(int nodeIndex);

        string GetCurrentToken();

        void SetCurrentToken(string new_token);

        List<int> GetMAX();

        List<int> GetMIN();

        DateTime GetTokenTimestamp();

        void SetTokenTimestamp(DateTime new_Time);

        void ReadCurrentData(ITag[] tags, object[] data);

        void ReadHistoricalData(ITag[] tags, object[][] data, DateTime begin, TimeSpan interval);

        void ReadBatchData(ITag[] tags, object[] data, string batchId, DateTime hint);

        void ReadDiscreteData(ITag[] tags, object[][] data, string batchId, DateTime hint);

        void WriteHistoricalData(ITag[] tags, object[][] data, DateTime begin, TimeSpan interval);

        void WriteBatchData(ITag[] tags, object[] data, string batchId, DateTime hint);
    }

    public interface ILogger
    {
        void LogMessage(string context, string message, LogLevel logLevel, LogOptions logOptions);

        void LogMessage(string context, string message, LogLevel logLevel);
    }

    public interface INode
    {
        string GetName();

        Guid GetUid();

        int GetNumNodes();

        INode GetNode(int nodeIndex);

        int GetNumTags();

        ITag GetTag(int tagIndex);

        bool GetMaxNode();

        void SetMaxNode(bool max);

        bool GetMinNode();

        void SetMinNode(bool min);

        bool GetisExtremValue();

        void SetisExtremValue(bool set);

        BatchInfo[] GetActiveBatches(DateTime begin, DateTime end);

        BatchInfo GetBatchInfo(string batchId, DateTime hint);
    }

    public interface ITag
    {
        string GetName();

        string GetUid();

        void Set_Last_Current_Value(double curr_value);

        double Get_Last_Current_Value();

        DateTime GetTimeBuff();

        void SetDateTime(DateTime newTime);

        DateTime GetUpdateTime();

        ITagIO GetTagIO();
    }

    public interface ITagIO
    {
        void ReadCurrentData(IList<KeyValuePair<ITag, int>> tags, object[] data, ILogger logger);

        void ReadHistoricalData(IList<KeyValuePair<ITag, int>> tags, object[][] data, DateTime begin, TimeSpan interval, ILogger logger);

        void ReadBatchData(IList<KeyValuePair<ITag, int>> tags, object[] data, string batchId, DateTime hint, ILogger logger);

        void ReadDiscreteData(IList<KeyValuePair<ITag, int>> tags, object[][] data, string batchId, DateTime hint, ILogger logger);

        void WriteHistoricalData(IList<KeyValuePair<ITag, int>> tags, object[][] data, DateTime begin, TimeSpan interval, ILogger logger);

        void WriteBatchData(IList<KeyValuePair<ITag, int>> tags, object[] data, string batchId, DateTime hint, ILogger logger);
    }

    /// <summary>
    /// Values are combined bitwise, so any new option needs its own power of two (2, 4, 8 and so
    /// on). None is 0, so HasFlag(None) is always true.
    /// </summary>
    [Flags]
    public enum LogOptions
    {
        None = 0,
        Force = 1,
    }

    public enum LogLevel
    {
        /// <summary>
        /// Lower values are more severe. Inserting a level in the middle renumbers every level
        /// after it.
        /// </summary>
        Critical = 0,
        Error,
        Warning,
        Information,
        Debug,
    }
}
