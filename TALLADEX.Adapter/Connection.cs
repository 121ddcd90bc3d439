/*
 * Opens a session for one configured instance: the constructor loads the configuration, picks a
 * logger, parses the MIN and MAX second lists and authenticates with a REST POST to get a token.
 * It then builds the root node, whose constructor fetches the whole node tree. The token and its
 * timestamp are state shared with the nodes, which read them and can replace them after logging in
 * again. Each read or write call groups the caller's tags by their ITagIO and hands each group,
 * with the tags' original array indices, to that IO object. Logging calls made on the connection
 * are forwarded to the logger chosen at construction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using RestSharp;
using Newtonsoft.Json.Linq;
using TALLADEX.Base;

namespace TALLADEX.Adapter
{
    public class Connection : IConnection, IDisposable, ILogger
    {
        private readonly Configuration configuration;
        private ILogger logger;
        /// <summary>
        /// The token stays empty until authentication succeeds, and June5Node may replace it later.
        /// </summary>
        private string token = "";
        private DateTime token_Timestamp;
        /// <summary>
        /// MAX and MIN start empty, so a parse failure in the constructor leaves no aggregation
        /// seconds and therefore no MAX or MIN nodes.
        /// </summary>
        private readonly List<int> MAX = new List<int>();
        private readonly List<int> MIN = new List<int>();

        //Constructor
        public Connection(string configurationName)
        {
            // LoadOrCreate never returns null, so the default settings are used when no file
            // exists.
            configuration = Configuration.LoadOrCreate(configurationName);
            // The logger is created outside the try block so that initialization failures below
            // can still be logged.
            logger = CreateLogger(configuration);
            logger.LogMessage("Connection.Connection", String.Format("Configuration loaded\n{0}", configuration), LogLevel.Information);
            try
            {
                Stopwatch sw = Stopwatch.StartNew();
                try
                {
                    // Array.ConvertAll runs before the assignment, so one bad entry discards the
                    // whole list: "60;300" gives [60, 300], while "60;x" throws and leaves MAX
                    // empty.
                    MAX = new List<int>(Array.ConvertAll(configuration.Maximum.Split(';'), int.Parse));
                }
                catch (Exception err)
                {
                    logger.LogMessage("Connection.Connection", "Incorrect Maximum setting. No MAX nodes are created. " + err.Message, LogLevel.Warning);
                }
                try
                {
                    MIN = new List<int>(Array.ConvertAll(configuration.Minimum.Split(';'), int.Parse));
                }
                catch (Exception err)
                {
                    logger.LogMessage("Connection.Connection", "Incorrect Minimum setting. No MIN nodes are created. " + err.Message, LogLevel.Warning);
                }
                var client = new RestClient(configuration.ServerName);
                // The route includes the configured API version, so "v3.1" gives
                // "/api/v3.1/auth/authenticate/".
                var request = new RestRequest("/api/" + configuration.ApiVersion + "/auth/authenticate/", Method.POST);
                request.UseDefaultCredentials = false;
                request.AddParameter("Logon", configuration.UserName); //User
                request.AddParameter("Password", configuration.Password); //Password
                request.AddParameter("LoginType", 0); //ULoginType.lt_Windows == 0
                // ServicePointManager.SecurityProtocol is a process-wide setting, so this also
                // affects other HTTP connections in the same process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                IRestResponse response = client.Execute(request);
                // A failed status throws here, and the catch below logs it and rethrows, so the
                // constructor fails.
                if (!response.IsSuccessful)
                    throw new Exception($"Response status code: {response.StatusCode}. {response.ErrorMessage}");

                // A response without a "Token" property yields a null token.
                var jsonResponse = JObject.Parse(response.Content);
                string authenticationToken = (string)jsonResponse["Token"];
                SetCurrentToken(authenticationToken);
                SetTokenTimestamp(DateTime.UtcNow);
                //Set Root Node (Name, Token, RootViewModelItemUid can be set in the configurations)
                June5Node rootNode = new June5Node(this, logger, configuration.RootNodeName, configuration.RootViewModelItemUid, false);
                // By this point the June5Node constructor has already queried the server for the
                // whole subtree, including any MAX and MIN nodes.
                AddNode(rootNode);
                sw.Stop();
                logger.LogMessage("Connection.Connection", String.Format("Initialization complete, elapsed time {0} ms", sw.ElapsedMilliseconds), LogLevel.Information);
            }
            catch (Exception err)
            {
                logger.LogMessage("Connection.Connection", "Initialization failed\n" + err.Message, LogLevel.Error);
                // The bare throw keeps the original stack trace for the caller.
                throw;
            }            
        }

        public Configuration Configuration
        {
            get { return configuration; }
        }

        //List of nodes (Elements)
        private List<INode> nodes = new List<INode>();

        private bool isDisposed;
        /// <summary>
        /// Disposal only writes log entries: nothing is closed on the server. isDisposed makes
        /// repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    // Free managed ressources.
                    Stopwatch sw = Stopwatch.StartNew();
                    logger.LogMessage("Connection.Dispose", "Closing connection", LogLevel.Debug);
                    sw.Stop();
                    logger.LogMessage(
                        "Connection.Dispose",
                        String.Format("Connection closed, elapsed time {0} ms", (double)sw.ElapsedTicks / Stopwatch.Frequency * 1000),
                        LogLevel.Information);
                }
                isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public DateTime GetTokenTimestamp()
        {
            return token_Timestamp;
        }

        public void SetTokenTimestamp(DateTime new_Time)
        {
            token_Timestamp = new_Time;
        }

        /// <summary>
        /// This returns the live list, not a copy, so callers see and share the same instance.
        /// </summary>
        public List<int> GetMAX()
        {
            return MAX;
        }

        public List<int> GetMIN()
        {
            return MIN;
        }

        public string GetCurrentToken()
        {
            return token;
        }

        public void SetCurrentToken(string new_token)
        {
            token = new_token;
        }

        public DateTime GetCurrentTime()
        {
            return DateTime.UtcNow;
        }

        public int GetNumNodes()
        {
            return nodes.Count;
        }

        /// <summary>
        /// The constructor adds only the root node. An index outside the list throws from the List
        /// indexer.
        /// </summary>
        public INode GetNode(int nodeIndex)
        {
            return nodes[nodeIndex];
        }

        //Read current data
        public void ReadCurrentData(ITag[] tags, object[] data)
        {
            // Each ITagIO fills data at the array indices recorded by GetTagIOs. An exception is
            // logged and rethrown, and values already written by earlier groups stay in data.
            try
            {
                foreach (KeyValuePair<ITagIO, IList<KeyValuePair<ITag, int>>> tagUids in GetTagIOs(tags))
                {
                    tagUids.Key.ReadCurrentData(tagUids.Value, data, logger);
                }
            }
            catch (Exception err)
            {
                logger.LogMessage("Connection.ReadCurrentData", string.Format("Error: {0}", err.Message), LogLevel.Error);
                throw;
            }
        }

        //Read historical data
        public void ReadHistoricalData(ITag[] tags, object[][] data, DateTime begin, TimeSpan interval)
        {
            // This uses the same grouping as ReadCurrentData, so each IO object writes only the
            // rows at its own tags' indices.
            try
            {
                foreach (KeyValuePair<ITagIO, IList<KeyValuePair<ITag, int>>> tagUids in GetTagIOs(tags))
                {
                    tagUids.Key.ReadHistoricalData(tagUids.Value, data, begin, interval, logger);
                }
                return;
            }
            catch (Exception err)
            {
                logger.LogMessage("Connection.ReadHistoricalData", String.Format("Error: {0}", err.Message), LogLevel.Error);
                throw;
            }
        }

        //Read current batch data
        public void ReadBatchData(ITag[] tags, object[] data, string batchId, DateTime hint)
        {
            // Tags whose GetTagIO returns null are skipped, so their data entries are left
            // untouched.
            try
            {
                foreach (KeyValuePair<ITagIO, IList<KeyValuePair<ITag, int>>> tagUids in GetTagIOs(tags))
                {
                    tagUids.Key.ReadBatchData(tagUids.Value, data, batchId, hint, logger);
                }
            }
            catch (Exception err)
            {
                logger.LogMessage("Connection.ReadBatchData", String.Format("Error: {0}", err.Message), LogLevel.Error);
                throw;
            }
        }

        public void ReadDiscreteData(ITag[] tags, object[][] data, string batchId, DateTime hint)
        {
            try
            {
                foreach (KeyValuePair<ITagIO, IList<KeyValuePair<ITag, int>>> tagUids in GetTagIOs(tags))
                {
                    tagUids.Key.ReadDiscreteData(tagUids.Value, data, batchId, hint, logger);
                }
            }
            catch (Exception err)
            {
                logger.LogMessage("Connection.ReadDiscreteData", String.Format("Error: {0}", err.Message), LogLevel.Error);
                throw;
            }
        }

        //Write historical data
        public void WriteHistoricalData(ITag[] tags, object[][] data, DateTime begin, TimeSpan interval)
        {
            // Writes are dispatched group by group, so a failure partway through can leave earlier
            // groups already written.
            try
            {
                foreach (KeyValuePair<ITagIO, IList<KeyValuePair<ITag, int>>> tagUids in GetTagIOs(tags))
                {
                    tagUids.Key.WriteHistoricalData(tagUids.Value, data, begin, interval, logger);
                }
            }
            catch (Exception err)
            {
                logger.LogMessage("Connection.WriteHistoricalData", String.Format("Error: {0}", err.Message), LogLevel.Error);
                throw;
            }
        }

        //Write current batch data
        public void WriteBatchData(ITag[] tags, object[] data, string batchId, DateTime hint)
        {
            try
            {
                foreach (KeyValuePair<ITagIO, IList<KeyValuePair<ITag, int>>> tagUids in GetTagIOs(tags))
                {
                    tagUids.Key.WriteBatchData(tagUids.Value, data, batchId, hint, logger);
                }
            }
            catch (Exception err)
            {
                logger.LogMessage("Connection.WriteBatchData", String.Format("Error: {0}", err.Message), LogLevel.Error);
                throw;
            }
        }

        /// <summary>
        /// The connection acts as an ILogger by forwarding to the logger chosen in CreateLogger.
        /// </summary>
        public void LogMessage(string context, string message, LogLevel logLevel, LogOptions logOptions)
        {
            logger.LogMessage(context, message, logLevel, logOptions);
        }

        public void LogMessage(string context, string message, LogLevel logLevel)
        {
            logger.LogMessage(context, message, logLevel);
        }

        // Construct a dictionary that contains each unique tag IO with its corresponding
        // list of tag UIDs (along with their array index).
        private static IDictionary<ITagIO, IList<KeyValuePair<ITag, int>>> GetTagIOs(ITag[] tags)
        {
            // The groups keep array order. For tags [A(io1), B(io2), C(io1)] the result is io1:
            // [(A,0),(C,2)] and io2: [(B,1)]. Keys are matched by the ITagIO's equality.
            Dictionary<ITagIO, IList<KeyValuePair<ITag, int>>> tagIOs = new Dictionary<ITagIO, IList<KeyValuePair<ITag, int>>>();
            for (int ii = 0; ii < tags.Length; ++ii)
            {
                ITag tag = tags[ii];
                ITagIO tagIO = tag.GetTagIO();
                if (tagIO != null)
                {
                    IList<KeyValuePair<ITag, int>> tagList;
                    if (!tagIOs.TryGetValue(tagIO, out tagList))
                    {
                        tagList = new List<KeyValuePair<ITag, int>>();
                        tagIOs.Add(tagIO, tagList);
                    }

                    tagList.Add(new KeyValuePair<ITag, int>(tag, ii));
                }
            }
            return tagIOs;
        }

        protected void AddNode(INode node)
        {
            nodes.Add(node);
        }

        private static ILogger CreateLogger(Configuration configuration)
        {
            // Only the value "console", in any letter case, selects console output; an unset
            // variable or any other value logs to a file.
            string value = Environment.GetEnvironmentVariable("UM3_SIMAPI_LOGGER_TARGET");
            if (String.Equals(value, "console", StringComparison.OrdinalIgnoreCase))
                return new ConsoleLogger(configuration);//To console
            else
                return new FileLogger(configuration); //To file
        }
    }
}
