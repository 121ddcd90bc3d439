/*
 * Reads current and historical tag values from a REST server through its
 * GetProcessVariableListValues call and writes them into arrays supplied by the caller, at the
 * slot given by each tag's int value. Both read methods build one JSON entry per tag with
 * Json_Request_Builder and post the whole list with the connection's current token. They then map
 * the reply's ObjectList back to the tags by position, so the reply must keep request order. A
 * reply carrying ServerResponseCode 300 makes Re_login fetch a new token, store it on the shared
 * connection and resend the request, at most four times. Gaps before the first returned sample are
 * filled by Back_In_Time_First_Value, which searches further into the past. The node's
 * extreme-value flag switches both reads from plain values to minimum or maximum aggregation.
 */
using TALLADEX.Base;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace TALLADEX.Adapter
{
    /// <summary>
    /// Reads tags for one node over HTTP. The node supplies the server address, API version, time
    /// zone offset, credentials, token and the extreme-value mode, and every call reads them from
    /// it.
    /// </summary>
    internal class June5TagIO : ITagIO
    {
        /// <summary>
        /// The only state held between calls. Its connection carries the token that Re_login
        /// replaces, so later requests that read the token use the new one.
        /// </summary>
        private readonly June5Node node;
        /// <summary>
        /// Each read builds its own client and request list, so nothing besides the node is kept
        /// between calls.
        /// </summary>
        public June5TagIO(June5Node node) 
        {
            this.node = node;
        }

        /// <summary>
        /// Converts with the invariant culture, so the decimal separator is a point whatever the
        /// machine locale. Text that does not parse, or a number outside double range, gives NaN
        /// instead of an exception. The extreme-value code checks for NaN to tell a missing number
        /// from a real one.
        /// </summary>
        private double ToDouble(object value)
        {
          
            try
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (FormatException) { }
            catch (OverflowException) { }
            return double.NaN;
        }
        /// <summary>
        /// Writes to data[tag.Value] either the newest value of each tag or, in extreme-value mode,
        /// the minimum or maximum over a short look-back window. For non-extreme nodes, a slot the
        /// reply left null is then filled by a search further back. Any exception is logged and
        /// ends the call, and slots written before it keep their values.
        /// </summary>
        public void ReadCurrentData(IList<KeyValuePair<ITag, int>> tags, object[] data, ILogger logger)
        {
            try
            { 
            Stopwatch watch = Stopwatch.StartNew();
            // DataKind and Resolution go into every entry and stay 0 for every request in this
            // class.
            string DATA_KIND = "0";
            int RESOLUTION = 0;

            // Names and uids are copied in list order, so entry i of the request, and entry i of
            // ObjectList in the reply, belong to tags[i].
            string[] names = new string[tags.Count];
            string[] uids = new string[tags.Count];
            int i = 0;

            foreach (var tag in tags)
            {
                uids[i] = tag.Key.GetUid();
                names[i] = tag.Key.GetName();
                i++;
            }
            DateTime dt_now = DateTime.UtcNow;
            // Server-local time is UTC plus ServerTimeZone hours: 10:00 UTC with ServerTimeZone 2
            // gives a To time of 12:00:00.000. The milliseconds are always written as the literal
            // 000.
            dt_now = dt_now.AddHours(node.Connection.Configuration.ServerTimeZone);     //UTC + ServerTimeZone
            string CURRENT_TIME = dt_now.ToString("yyyy-MM-ddTHH:mm:ss.000");
            // Default look-back of ten minutes, used by tags that have no buffered time.
            TimeSpan BACK_IN_TIME_TIMESPAN = new TimeSpan(0, 10, 0);

            // In extreme-value mode the window length in seconds comes from the node name after
            // its first three characters, so a node named MAX30 looks back 30 seconds. If that
            // tail is not an integer, the call throws and is logged as a failed read.
            if (node.GetisExtremValue())
            {
                int extr_span = Convert.ToInt32(node.GetName().Substring(3));
                BACK_IN_TIME_TIMESPAN = new TimeSpan(0, 0, extr_span);
            }


            // BACK_IN_TIME is the server-local start of the look-back window: 12:00 minus ten
            // minutes gives 11:50:00.000.
            dt_now = DateTime.UtcNow;
                dt_now = dt_now.AddHours(node.Connection.Configuration.ServerTimeZone);     //UTC + ServerTimeZone
                dt_now = dt_now.Subtract(BACK_IN_TIME_TIMESPAN);
                string BACK_IN_TIME = dt_now.ToString("yyyy-MM-ddTHH:mm:ss.000");

            // A buffered start time is moved one second earlier, so From lies just before it. A
            // buffer of 11:59:40 UTC with ServerTimeZone 2 gives From 13:59:39.000.
            TimeSpan SUBTRACT_TIME = new TimeSpan(0, 0, 1);

            JArray jArray = new JArray();


            // The first tag is handled here and the loop below starts at index 1, so together they
            // add one entry per tag in list order. An empty tag list throws at index 0 and is
            // logged as a failed read.
            if(node.GetisExtremValue())
            {
                jArray.Add(Json_Request_Builder(DATA_KIND, names[0], BACK_IN_TIME, uids[0], RESOLUTION, CURRENT_TIME));
            }
            else
            {
                    // Year 1 is the year of DateTime's default value, taken here to mean the tag
                    // has no buffered time yet. Such a tag uses the fixed look-back start instead.
                    if (tags[0].Key.GetTimeBuff().Year != 1)
                    {
                        jArray.Add(Json_Request_Builder(DATA_KIND, names[0], tags[0].Key.GetTimeBuff().AddHours(node.Connection.Configuration.ServerTimeZone).Subtract(SUBTRACT_TIME).ToString("yyyy-MM-ddTHH:mm:ss.000"), uids[0], RESOLUTION, CURRENT_TIME));
                    }
                    else
                    {
                        jArray.Add(Json_Request_Builder(DATA_KIND, names[0], BACK_IN_TIME, uids[0], RESOLUTION, CURRENT_TIME));
                    }
            }

            // The loop variable is not used; j supplies the index. Because of the break, the body
            // runs Count minus 1 times, for indexes 1 to Count minus 1.
            int j = 1;
            foreach (var tag in tags)
            {
                if (j >= names.Length)
                    break;
                if (node.GetisExtremValue())
                {
                    jArray.Add(Json_Request_Builder(DATA_KIND, names[j], BACK_IN_TIME, uids[j], RESOLUTION, CURRENT_TIME));
                }
                else
                {
                        if (tags[j].Key.GetTimeBuff().Year != 1)
                        {
                            jArray.Add(Json_Request_Builder(DATA_KIND, names[j], tags[j].Key.GetTimeBuff().AddHours(node.Connection.Configuration.ServerTimeZone).Subtract(SUBTRACT_TIME).ToString("yyyy-MM-ddTHH:mm:ss.000"), uids[j], RESOLUTION, CURRENT_TIME));
                        }
                        else
                        {
                            jArray.Add(Json_Request_Builder(DATA_KIND, names[j], BACK_IN_TIME, uids[j], RESOLUTION, CURRENT_TIME));
                        }
                }
                j++;
            }
            // A new client is made per call. UseNewtonsoftJson makes RestSharp serialize the
            // JArray body with Json.NET.
            var client = new RestClient(node.Connection.Configuration.ServerName);
            client.UseNewtonsoftJson();

            var request = new RestRequest("/api/" + node.Connection.Configuration.ApiVersion + "/ViewModel/GetProcessVariableListValues", Method.POST);
            request.UseDefaultCredentials = false;
            // The stored token may no longer be accepted; a 300 reply below triggers a new login.
            request.AddHeader("Talladex-Token", node.Connection.GetCurrentToken());
            request.AddJsonBody(jArray);
            var Json_res = client.Execute(request);
            // The body is parsed without checking the HTTP status, so an empty or non-JSON body
            // throws and the read is logged as failed.
            JObject jsonResponse = JObject.Parse(Json_res.Content);
         
            int relogin_counter = 0;

            // Code 300 is taken as a request to log in again. Re_login gets a new token and
            // resends the same jArray, up to four times. A fifth 300 logs an error and returns
            // with data untouched, since nothing has been written yet.
            while(jsonResponse.ContainsKey("ServerResponseCode") && (int)jsonResponse["ServerResponseCode"] == 300)
            {
                if (relogin_counter < 4)
                {
                    jsonResponse = Re_login(client, jArray);
                    relogin_counter++;
                }
                else
                {
                    logger.LogMessage("TagIO.ReadCurrentData", "Read current data failed" + '\n' + "The server still asks to log in again after 4 log-ins", LogLevel.Error);
                    return;
                }
            }

            // value_counter walks ObjectList in step with tags, relying on the reply keeping
            // request order.
            int value_counter = 0;

            foreach (var tag in tags)
            {
                // The node name decides the aggregate: a name containing MAX gives the maximum and
                // any other name the minimum. A slot is written only when the tag has values and
                // its newest value has ValueType 2 or less, the range this class converts to
                // double.
                if (node.GetisExtremValue() == true)
                {
                    if (node.GetName().Contains("MAX"))
                    {
                            // Starts from the newest value and scans every value in the window:
                            // values 4, 9, 3 give 9.
                            if (jsonResponse["ObjectList"][value_counter]["Values"].HasValues && (int)jsonResponse["ObjectList"][value_counter]["Values"].Last["ValueType"] <= 2)
                            {
                                string str_value = (string)jsonResponse["ObjectList"][value_counter]["Values"].Last["Value"];
                                double max = ToDouble(str_value);
                                foreach (var Json_val in jsonResponse["ObjectList"][value_counter]["Values"])
                                {
                                    string str_value2 = (string)Json_val["Value"];
                                    double compare_value = ToDouble(str_value2);
                                    if (compare_value > max)
                                    {
                                        max = compare_value;
                                    }
                                }
                                data[tag.Value] = max;
                            }
                    }
                    else
                    {
                            // Same scan as the maximum branch with the comparison reversed: values
                            // 4, 9, 3 give 3.
                            if (jsonResponse["ObjectList"][value_counter]["Values"].HasValues && (int)jsonResponse["ObjectList"][value_counter]["Values"].Last["ValueType"] <= 2)
                            {
                                string str_value = (string)jsonResponse["ObjectList"][value_counter]["Values"].Last["Value"];
                                double min = ToDouble(str_value);
                                foreach (var Json_val in jsonResponse["ObjectList"][value_counter]["Values"])
                                {
                                    string str_value2 = (string)Json_val["Value"];
                                    double compare_value = ToDouble(str_value2);
                                    if (compare_value < min)
                                    {
                                        min = compare_value;
                                    }
                                }
                                data[tag.Value] = min;
                            }
                    }
                }
                else
                {
                        // Only the newest value in the reply is used. A tag with no values leaves
                        // its slot as it was, for the fallback pass below.
                        if (jsonResponse["ObjectList"][value_counter]["Values"].HasValues)
                        {
                            // Reply timestamps come back as MM/dd/yyyy HH:mm:ss in server-local
                            // time.
                            DateTime sampleTimestamp = DateTime.ParseExact((string)jsonResponse["ObjectList"][value_counter]["Values"].Last["Timestamp"], "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            // Shifted back by ServerTimeZone hours before being stored on the tag:
                            // 13:59:50 with ServerTimeZone 2 is stored as 11:59:50.
                            tag.Key.SetDateTime(sampleTimestamp.Subtract(new TimeSpan(node.Connection.Configuration.ServerTimeZone,0,0)));
                            string str_value = (string)jsonResponse["ObjectList"][value_counter]["Values"].Last["Value"];
                            if((int)jsonResponse["ObjectList"][value_counter]["Values"].Last["ValueType"] <= 2)
                            {
                                // A numeric value is cached on the tag with
                                // Set_Last_Current_Value, and the slot takes the value read back
                                // from the tag. Any other ValueType is written as the raw string.
                                tag.Key.Set_Last_Current_Value(this.ToDouble(str_value));
                                data[tag.Value] = tag.Key.Get_Last_Current_Value();
                            }
                            else
                            {
                                data[tag.Value] = str_value;
                            }
                        }
                }
                value_counter++;
            }

            // Second pass, for non-extreme nodes only. Any slot still null, meaning the reply gave
            // no value for that tag, is filled by searching further back. A slot that already held
            // a value from the caller is not refilled.
            value_counter = 0;
            foreach (var tag in tags)
            {
                if ( data[tag.Value] == null && !node.GetisExtremValue())
                {
                    DateTime one_tag_begin = DateTime.UtcNow;
                    one_tag_begin = one_tag_begin.AddHours(node.Connection.Configuration.ServerTimeZone);
                    // The search begins at server now minus the look-back span, and its To is
                    // fixed at BACK_IN_TIME. At 12:00 with a ten-minute look-back, the first try
                    // asks for 10:50 to 11:50.
                    string[] one_tag_value = Back_In_Time_First_Value(names[value_counter], uids[value_counter], 0, one_tag_begin.Subtract(BACK_IN_TIME_TIMESPAN), BACK_IN_TIME, DATA_KIND, RESOLUTION);
                        string tag_val = one_tag_value[1];
                        string t = one_tag_value[0];
                        if (t == "double")
                        {
                            data[tag.Value] = this.ToDouble(tag_val);
                        }
                        else if(t == "string")
                        {
                            data[tag.Value] = tag_val;
                        }
                        else
                        {
                            // no value in the look-back: the tag stays missing
                        }
                }
                value_counter++;
            }
            // Elapsed time covers every request, including the fallback searches, and is logged at
            // Debug level.
            watch.Stop();
                logger.LogMessage("TagIO.ReadCurrentData", string.Format("Read current data complete, elapsed time {0} ms", watch.ElapsedMilliseconds), LogLevel.Debug);
            }
            catch (Exception ex)
            {
                // JSON parse errors, missing ObjectList entries and bad timestamps all land here.
                // Each is logged and swallowed, so the caller only sees the slots filled before
                // the failure.
                logger.LogMessage("TagIO.ReadCurrentData", "Read current data failed" + '\n' + ex.Message, LogLevel.Error);
            }
        }

        /// <summary>
        /// Fills a grid with one row per interval step from begin and one column per tag at
        /// tag.Value. For ordinary nodes each row holds the value in force at the row time. In
        /// extreme-value mode each row holds the maximum or minimum over the interval that starts
        /// at the row time, weighed against a value carried over from earlier samples. begin is
        /// shifted by ServerTimeZone hours before it is compared with reply timestamps.
        /// </summary>
        public void ReadHistoricalData(IList<KeyValuePair<ITag, int>> tags, object[][] data, DateTime begin, TimeSpan interval, ILogger logger)
        {
            try { 
                Stopwatch watch = Stopwatch.StartNew();
                string DATA_KIND = "0";
                int RESOLUTION = 0;
                // The number of rows fixes where the query ends.
                int lines = data.Length;
                List<double> last_step_value = new List<double>();

                // Adds interval once per row, so the end is begin plus rows times interval: begin
                // 10:00 with 60 one-minute rows gives 11:00.
                DateTime dt_TimeStamp = begin;
                for (int step = 0; step < lines; step++)
                {
                    dt_TimeStamp = dt_TimeStamp.Add(interval);
                }

                //Client to server
                var client = new RestClient(node.Connection.Configuration.ServerName);
                client.UseNewtonsoftJson();

                //JSON Builder
                DateTime begin_TALLADEX = begin.AddHours(node.Connection.Configuration.ServerTimeZone);
                // From is moved StartTimeQueryPadding seconds before begin, so samples shortly
                // before the first row are returned too: a padding of 30 with begin 12:00 server
                // time gives From 11:59:30.000. To gets no padding.
                begin_TALLADEX = begin_TALLADEX.Subtract(new TimeSpan(0, 0, node.Connection.Configuration.StartTimeQueryPadding));
                string begin_time = begin_TALLADEX.ToString("yyyy-MM-ddTHH:mm:ss.000");
                string end_time = dt_TimeStamp.AddHours(node.Connection.Configuration.ServerTimeZone).ToString("yyyy-MM-ddTHH:mm:ss.000");
                string[] names = new string[tags.Count];
                string[] uids = new string[tags.Count];
                int i = 0;
                foreach (var tag in tags)
                {
                    uids[i] = tag.Key.GetUid();
                    names[i] = tag.Key.GetName();
                    i++;
                }
                // One entry per tag in list order, all with the same From and To, so ObjectList
                // index j belongs to tags[j].
                JArray jArray = new JArray();
                jArray.Add(Json_Request_Builder(DATA_KIND, names[0], begin_time, uids[0], RESOLUTION, end_time));
                for (int counter2 = 1; counter2 < names.Length; counter2++)
                {
                    jArray.Add(Json_Request_Builder(DATA_KIND, names[counter2], begin_time, uids[counter2], RESOLUTION, end_time));
                }
                // Extreme mode first requests, per tag, the padded span that ends at begin. This
                // seeds last_step_value with the value in force when the range starts: the newest
                // value if numeric, NaN if not, and 0 when the span has no values. Entries are
                // added in tag order, so last_step_value[j] belongs to tags[j].
                if (node.GetisExtremValue() == true)
                {
                    var jArray2 = new JArray();
                    jArray2.Add(Json_Request_Builder(DATA_KIND, names[0], begin_time, uids[0], RESOLUTION, begin.AddHours(node.Connection.Configuration.ServerTimeZone).ToString("yyyy-MM-ddTHH:mm:ss.000")));
                    for (int counter3 = 1; counter3 < names.Length; counter3++)
                    {
                        jArray2.Add(Json_Request_Builder(DATA_KIND, names[counter3], begin_time, uids[counter3], RESOLUTION, begin.AddHours(node.Connection.Configuration.ServerTimeZone).ToString("yyyy-MM-ddTHH:mm:ss.000")));
                    }

                    var request2 = new RestRequest("/api/" + node.Connection.Configuration.ApiVersion + "/ViewModel/GetProcessVariableListValues", Method.POST);
                    request2.UseDefaultCredentials = false;
                    request2.AddHeader("Talladex-Token", node.Connection.GetCurrentToken());
                    request2.AddJsonBody(jArray2);
                    var response2 = client.Execute(request2);
                    JObject jsonResponse2 = JObject.Parse(response2.Content);

                    for (int counter3 = 0; counter3 < names.Length; counter3++)
                    {
                        if (jsonResponse2["ObjectList"][counter3]["Values"].HasValues)
                        {
                            if ((int)jsonResponse2["ObjectList"][counter3]["Values"].Last["ValueType"] <= 2)
                            {
                                last_step_value.Add(this.ToDouble(jsonResponse2["ObjectList"][counter3]["Values"].Last["Value"]));
                            }
                            else
                            {
                                last_step_value.Add(double.NaN);
                            }
                        }
                        else
                        {
                            last_step_value.Add(0);
                        }
                    }
                }

                // The main request for the whole range. Its reply drives the row filling below.
                var request = new RestRequest("/api/" + node.Connection.Configuration.ApiVersion + "/ViewModel/GetProcessVariableListValues", Method.POST);
                request.UseDefaultCredentials = false;
                request.AddHeader("Talladex-Token", node.Connection.GetCurrentToken());
                request.AddJsonBody(jArray);
                var response = client.Execute(request);
                JObject jsonResponse = JObject.Parse(response.Content);

                int relogin_counter = 0;

                // Same re-login handling as ReadCurrentData, applied to the main request. A fifth
                // 300 reply ends the call before any row is written.
                while (jsonResponse.ContainsKey("ServerResponseCode") && (int)jsonResponse["ServerResponseCode"] == 300)
                {
                    if (relogin_counter < 4)
                    {
                        jsonResponse = Re_login(client, jArray);
                        relogin_counter++;
                    }
                    else
                    {
                        logger.LogMessage("TagIO.ReadHistoricalData", "Read historical data failed" + '\n' + "The server still asks to log in again after 4 log-ins", LogLevel.Error);
                        return;
                    }
                }
                // j indexes both tags and ObjectList entries. It is advanced once per tag,
                // including tags with no values, to keep the two aligned.
                int j = 0;      //current name
                // Step fill: each row gets the last sample at or before its time. k lives across
                // the rows of a tag, so the walk through the samples only moves forward. This
                // needs the reply's samples in ascending time order.
                if (node.GetisExtremValue() == false)
                {
                    foreach (var tag in tags)
                    {
                        // Row times start at begin in server time, without the padding. Padded
                        // samples from before begin can therefore serve the first row.
                        DateTime dt_TimeStamp3 = begin.AddHours(node.Connection.Configuration.ServerTimeZone);
                        int k = 0;  //current row
                        //Count the amount of values in name[j]
                        int counter4 = 0;
                        string first_value = "";
                        string first_value_type = "";

                        // A tag with no values in the range leaves all its rows as passed in, with
                        // no back-in-time search.
                        if (jsonResponse["ObjectList"][j]["Values"].HasValues)
                        {

                            foreach (var jsonVal in jsonResponse["ObjectList"][j]["Values"])
                            {
                                counter4++;
                            }

                            // counter4 is the sample count of this tag and is fixed for all its
                            // rows.
                            foreach (var row in data)
                            {
                                //JSON empty
                                if (counter4 <= 0)
                                {
                                    break;
                                }
                                // Cases are checked in order. First: the current sample is the
                                // last one and not after the row time, so it holds for the row.
                                // Second: the current sample is after the row time, which at this
                                // point means no earlier sample covers the row, so the
                                // back-in-time value is used. Third: the row time lies between
                                // samples k and k plus 1, so sample k is used. Otherwise k
                                // advances.
                                while (true)
                                {
                                    DateTime sampleTimestamp1 = DateTime.ParseExact((string)jsonResponse["ObjectList"][j]["Values"][k]["Timestamp"], "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                    if (k == counter4 - 1 && DateTime.Compare(sampleTimestamp1, dt_TimeStamp3) <= 0)
                                    {
                                        string str_value = (string)jsonResponse["ObjectList"][j]["Values"][k]["Value"];
                                        row[tag.Value] = (int)jsonResponse["ObjectList"][j]["Values"][k]["ValueType"] <= 2 ? (object)this.ToDouble(str_value) : str_value;
                                        dt_TimeStamp3.Add(interval);
                                        break;
                                    }

                                    //No values before this time
                                    if (DateTime.Compare(sampleTimestamp1, dt_TimeStamp3) > 0)
                                    {
                                        // Once the search finds a value, it is cached in
                                        // first_value and first_value_type and reused for later
                                        // rows that also come before the first sample. An empty
                                        // result leaves first_value empty, so the next such row
                                        // searches again.
                                        if (first_value == "")
                                        {

                                            // The search looks back from begin in server time,
                                            // with To at the padded start: begin 12:00 and padding
                                            // 30 give a first try of 11:00 to 11:59:30.
                                            string[] one_tag_value = Back_In_Time_First_Value(names[j], uids[j], 0, begin.AddHours(node.Connection.Configuration.ServerTimeZone), begin_time, DATA_KIND, RESOLUTION);
                                            first_value = one_tag_value[1];
                                            first_value_type = one_tag_value[0];
                                            if (first_value_type == "double")
                                            {
                                                row[tag.Value] = this.ToDouble(first_value);
                                            }
                                            else if (first_value_type == "string")
                                            {
                                                row[tag.Value] = first_value;
                                            }
                                            else
                                            {
                                                // no value before the range: the row stays missing
                                            }
                                        }
                                        else
                                        {
                                            if (first_value_type == "double")
                                            {
                                                row[tag.Value] = this.ToDouble(first_value);
                                            }
                                            else if (first_value_type == "string")
                                            {
                                                row[tag.Value] = first_value;
                                            }
                                            else
                                            {
                                                return;
                                            }
                                        }
                                        // After the row is filled, the row time moves on one
                                        // interval and break passes to the next row, keeping k.
                                        dt_TimeStamp3 = dt_TimeStamp3.Add(interval);
                                        break;
                                    }
                                    //Step value step span
                                    DateTime sampleTimestamp2 = DateTime.ParseExact((string)jsonResponse["ObjectList"][j]["Values"][k + 1]["Timestamp"], "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                    // Samples 10:00:30 = 5 and 10:02:10 = 7 with rows at 10:00,
                                    // 10:01, 10:02 and 10:03 give the back-in-time value, 5, 5 and
                                    // 7. For the 10:03 row k moves from 0 to 1, and the
                                    // last-sample case applies.
                                    if (DateTime.Compare(sampleTimestamp1, dt_TimeStamp3) <= 0 && DateTime.Compare(sampleTimestamp2, dt_TimeStamp3) > 0)
                                    {
                                        string str_value = (string)jsonResponse["ObjectList"][j]["Values"][k]["Value"];
                                        if ((int)jsonResponse["ObjectList"][j]["Values"][k]["ValueType"] <= 2)
                                        {
                                            row[tag.Value] = this.ToDouble(str_value);
                                        }
                                        else
                                        {
                                            row[tag.Value] = str_value;
                                        }
                                        dt_TimeStamp3 = dt_TimeStamp3.Add(interval);
                                        break;
                                    }
                                    k++;
                                }
                                //end of data
                            }
                        }
                        j++;
                    }
                }
                else
                {
                    // Extreme mode fills each row from its window, from the row time up to but not
                    // including the row time plus interval, scanning from the first sample again
                    // for every row. A tag whose newest value is not numeric is skipped and keeps
                    // its rows as passed in.
                    foreach (var tag in tags)
                    {
                        DateTime dt_TimeStamp3 = begin.AddHours(node.Connection.Configuration.ServerTimeZone);
                        string first_value = "";
                        string first_value_type = "";

                        if (jsonResponse["ObjectList"][j]["Values"].HasValues && (int)jsonResponse["ObjectList"][j]["Values"].Last["ValueType"] <= 2)
                        {
                            foreach (var row in data)
                            {
                                //Extremcase
                                if (node.GetName().Contains("MAX"))
                                {
                                    // max starts as NaN, so the first sample inside the window
                                    // always replaces it. counter_max is recounted for every row.
                                    double max = double.NaN; int counter_max = 0;
                                    foreach (var jsonVal in jsonResponse["ObjectList"][j]["Values"])
                                    {
                                        counter_max++;
                                    }
                                    int k = 0;  //current row
                                    // Samples inside the window update max, and samples before it
                                    // are skipped. The first sample at or after the window end
                                    // stops the scan and sets last_step_value[j] to the sample
                                    // before it, the value in force at the window end. If the scan
                                    // runs out of samples, last_step_value[j] keeps its earlier
                                    // value.
                                    while (true)
                                    {
                                        if (k >= counter_max)
                                        {
                                            break;
                                        }

                                        DateTime sampleTimestamp1 = DateTime.ParseExact((string)jsonResponse["ObjectList"][j]["Values"][k]["Timestamp"], "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                        if (DateTime.Compare(dt_TimeStamp3, sampleTimestamp1) <= 0 && DateTime.Compare(dt_TimeStamp3.Add(interval), sampleTimestamp1) > 0)
                                        {
                                            string str_value = (string)jsonResponse["ObjectList"][j]["Values"][k]["Value"];
                                            double compare_value = this.ToDouble(str_value);
                                            if (max < compare_value || double.IsNaN(max))
                                                max = compare_value;
                                            k++;
                                        }
                                        else if (DateTime.Compare(dt_TimeStamp3, sampleTimestamp1) < 0)
                                        {
                                            // The first later sample is also the very first
                                            // sample, so no sample gives the value in force. It
                                            // comes from the back-in-time search instead, cached
                                            // as in the step fill.
                                            if (k <= 0)
                                            {
                                                if (first_value == "")
                                                {

                                                    // Searches back from the current row time, with To
                                                    // at the padded start of the range.
                                                    string[] one_tag_value = Back_In_Time_First_Value(names[j], uids[j], 0, dt_TimeStamp3, begin.AddHours(node.Connection.Configuration.ServerTimeZone).Subtract(new TimeSpan(0, 0, node.Connection.Configuration.StartTimeQueryPadding)).ToString("yyyy-MM-ddTHH:mm:ss.000"), DATA_KIND, RESOLUTION);
                                                    first_value = one_tag_value[1];
                                                    first_value_type = one_tag_value[0];
                                                    if (first_value_type == "double")
                                                    {
                                                        // A non-numeric or empty search result sets the
                                                        // carried value to NaN and ends the scan.
                                                        last_step_value[j] = this.ToDouble(first_value);
                                                    }
                                                    else
                                                    {
                                                        last_step_value[j] = double.NaN;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    if (first_value_type == "double")
                                                    {
                                                        last_step_value[j] = this.ToDouble(first_value);
                                                    }
                                                    else
                                                    {
                                                        last_step_value[j] = double.NaN;
                                                        break;
                                                    }
                                                }
                                                break;
                                            }
                                            // Window 10:00 to 10:01 with samples 10:00:20 = 4,
                                            // 10:00:50 = 9 and 10:01:30 = 3: max becomes 9, the
                                            // third sample stops the scan, and last_step_value[j]
                                            // becomes 9.
                                            string str_value = (string)jsonResponse["ObjectList"][j]["Values"][k - 1]["Value"];
                                            last_step_value[j] = this.ToDouble(str_value);
                                            break;
                                        }
                                        else
                                        {
                                            k++;
                                        }
                                    }
                                    //data found in timespan
                                    if (counter_max > 0)
                                    {
                                        // The row takes max when it exceeds the carried value or
                                        // the carried value is NaN. It takes the carried value
                                        // when max is NaN or not larger. When both are NaN the row
                                        // stays as passed in. In the example above, 9 is not below
                                        // 9, so the row gets the carried 9.
                                        if ((last_step_value[j] < max || double.IsNaN(last_step_value[j])) && !double.IsNaN(max))
                                        {
                                            row[tag.Value] = max;
                                        }
                                        else if (!double.IsNaN(last_step_value[j]))
                                        {
                                            row[tag.Value] = last_step_value[j];
                                        }
                                    }
                                    //No data found in timespan
                                    else
                                    {
                                        if (!double.IsNaN(last_step_value[j]))
                                        {
                                            if (last_step_value[j] > max)
                                            {
                                                row[tag.Value] = last_step_value[j];
                                            }
                                            else
                                            {
                                                row[tag.Value] = max;
                                            }
                                        }
                                        //else nothing happens
                                    }
                                }
                                else
                                {
                                    // Minimum mirror of the maximum branch, with every comparison
                                    // reversed. min starts as NaN, so the first sample inside the
                                    // window replaces it.
                                    double min = double.NaN; int counter_max = 0;
                                    foreach (var jsonVal in jsonResponse["ObjectList"][j]["Values"])
                                    {
                                        counter_max++;
                                    }
                                    int k = 0;  //current row
                                    while (true)
                                    {
                                        if (k >= counter_max)
                                        {
                                            break;
                                        }

                                        DateTime sampleTimestamp1 = DateTime.ParseExact((string)jsonResponse["ObjectList"][j]["Values"][k]["Timestamp"], "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                        if (DateTime.Compare(dt_TimeStamp3, sampleTimestamp1) <= 0 && DateTime.Compare(dt_TimeStamp3.Add(interval), sampleTimestamp1) > 0)
                                        {
                                            string str_value = (string)jsonResponse["ObjectList"][j]["Values"][k]["Value"];
                                            double compare_value = this.ToDouble(str_value);
                                            if (min > compare_value || double.IsNaN(min))
                                                min = compare_value;
                                            k++;
                                        }
                                        else if (DateTime.Compare(dt_TimeStamp3, sampleTimestamp1) < 0)
                                        {
                                            if (k <= 0)
                                            {
                                                if (first_value == "")
                                                {

                                                    string[] one_tag_value = Back_In_Time_First_Value(names[j], uids[j], 0, dt_TimeStamp3, begin.AddHours(node.Connection.Configuration.ServerTimeZone).Subtract(new TimeSpan(0, 0, node.Connection.Configuration.StartTimeQueryPadding)).ToString("yyyy-MM-ddTHH:mm:ss.000"), DATA_KIND, RESOLUTION);
                                                    first_value = one_tag_value[1];
                                                    first_value_type = one_tag_value[0];
                                                    if (first_value_type == "double")
                                                    {
                                                        last_step_value[j] = this.ToDouble(first_value);
                                                    }
                                                    else
                                                    {
                                                        last_step_value[j] = double.NaN;
                                                        break;
                                                    }
                                                }
                                                else
                                                {
                                                    if (first_value_type == "double")
                                                    {
                                                        last_step_value[j] = this.ToDouble(first_value);
                                                    }
                                                    else
                                                    {
                                                        last_step_value[j] = double.NaN;
                                                        break;
                                                    }
                                                }
                                                break;
                                            }
                                            string str_value = (string)jsonResponse["ObjectList"][j]["Values"][k - 1]["Value"];
                                            last_step_value[j] = this.ToDouble(str_value);
                                            break;
                                        }
                                        else
                                        {
                                            k++;
                                        }
                                    }
                                    //data found in timespan
                                    if (counter_max > 0)
                                    {
                                        // The row takes min when it is below the carried value or
                                        // the carried value is NaN, and otherwise the carried
                                        // value if it is a number. With samples 4 and 9 in the
                                        // 10:00 window and 3 after it, min is 4 and the carried
                                        // value is 9, so the row gets 4.
                                        if ((last_step_value[j] > min || double.IsNaN(last_step_value[j])) && !double.IsNaN(min))
                                        {
                                            row[tag.Value] = min;
                                        }
                                        else if (!double.IsNaN(last_step_value[j]))
                                        {
                                            row[tag.Value] = last_step_value[j];
                                        }
                                    }
                                    //No data found in timespan
                                    else
                                    {
                                        if (!double.IsNaN(last_step_value[j]))
                                        {
                                            if (last_step_value[j] < min)
                                            {
                                                row[tag.Value] = last_step_value[j];
                                            }
                                            else
                                            {
                                                row[tag.Value] = min;
                                            }
                                        }
                                        //else nothing happens
                                    }
                                }
                                // Advances once per row whatever the scan found, so row r covers
                                // begin plus r times interval in server time.
                                dt_TimeStamp3 = dt_TimeStamp3.Add(interval);
                            }
                        }
                        j++;
                    }
                }
                watch.Stop();
                logger.LogMessage("TagIO.ReadHistoricalData", string.Format("Read historical data complete, elapsed time {0} ms", watch.ElapsedMilliseconds), LogLevel.Debug);
            }
            catch (Exception ex)
            {
                // Any exception ends the call after logging. Rows filled before it keep their
                // values, and later tags are not read.
                logger.LogMessage("TagIO.ReadHistoricalData", "Read historical data failed" + '\n' + ex.Message, LogLevel.Error);
            }
        }

        /// <summary>
        /// Authenticates with the configured user name and password, then stores the returned Token
        /// and the current UTC time on the shared connection. It then resends array with the new
        /// token and returns the parsed reply. Callers loop on that reply, so a reply still
        /// carrying code 300 leads to another login. A reply without Token stores a null token, and
        /// a non-JSON body throws to the caller.
        /// </summary>
        private JObject Re_login( RestClient client, JArray array)
        {
           
                var auth_request = new RestRequest("/api/" + node.Connection.Configuration.ApiVersion + "/auth/authenticate/", Method.POST);

                auth_request.UseDefaultCredentials = false;
                auth_request.AddParameter("Logon", node.Connection.Configuration.UserName);
                auth_request.AddParameter("Password", node.Connection.Configuration.Password);
                auth_request.AddParameter("LoginType", 0);

                var response = client.Execute(auth_request);
                JObject obj = JObject.Parse(response.Content);

                string temp_token = (string)obj["Token"];
                node.Connection.SetCurrentToken(temp_token);
                node.Connection.SetTokenTimestamp(DateTime.UtcNow);

                var request = new RestRequest("/api/" + node.Connection.Configuration.ApiVersion + "/ViewModel/GetProcessVariableListValues", Method.POST);
                request.UseDefaultCredentials = false;
                request.AddHeader("Talladex-Token", temp_token);
                request.AddJsonBody(array);
                var response2 = client.Execute(request);
                JObject jsonReply = JObject.Parse(response2.Content);

                return jsonReply;
            
        }

        //Utility function
        private JObject Json_Request_Builder(string datakind, string name, string begin, string uid, int resolution, string end)
        {
            JObject jObject = new JObject();
            jObject.Add("DataKind", datakind);
            jObject.Add("DataSourceKey", name);
            jObject.Add("From", begin);
            jObject.Add("Handle", Guid.NewGuid().ToString("D"));
            jObject.Add("IgnoreNullValues", true);
            jObject.Add("ObjectModelItemUid", uid);
            jObject.Add("Resolution", resolution);
            jObject.Add("To", end);
            jObject.Add("ValueKind", 0);

            return jObject;
        }

        /// <summary>
        ///Looks back in time from begin, by one hour, four hours, one day and then seven days,
        ///to find the last available value of the tag.
        /// </summary>
        private string[] Back_In_Time_First_Value(string name, string uid, int back_in_time_interval, DateTime begin, string end, string datakind, int resolution)
        {
            // back_in_time_interval picks the span: 0 gives one hour, 1 four hours, 2 a day, and
            // any other value seven days. Callers pass 0, and each retry raises it by one.
            TimeSpan first_step_timespan;
            if (back_in_time_interval == 0)
                first_step_timespan = new TimeSpan(1, 0, 0);
            else if (back_in_time_interval == 1)
                first_step_timespan = new TimeSpan(4, 0, 0);
            else if (back_in_time_interval == 2)
                first_step_timespan = new TimeSpan(24, 0, 0);
            else
                first_step_timespan = new TimeSpan(24 * 7, 0, 0);

            // The result is a pair. Element 0 is "double", "string" or empty; element 1 is the
            // newest value's text, or empty.
            string[] return_array = new string[2];
            string begin2 = begin.Subtract(first_step_timespan).ToString("yyyy-MM-ddTHH:mm:ss.000");

            JArray jArray = new JArray();
            jArray.Add(Json_Request_Builder(datakind, name, begin2, uid, resolution, end));

            //Client to server
            var request = new RestRequest("/api/" + node.Connection.Configuration.ApiVersion + "/ViewModel/GetProcessVariableListValues", Method.POST);
            request.UseDefaultCredentials = false;
            request.AddHeader("Talladex-Token", node.Connection.GetCurrentToken());
            // The list is sent as a JSON string built here, through a client that is set up
            // without UseNewtonsoftJson.
            request.AddJsonBody(jArray.ToString(Formatting.None));
            var client = new RestClient(node.Connection.Configuration.ServerName);

            JObject jsonResponse = JObject.Parse(client.Execute(request).Content);

            int relogin_counter = 0;

            // Re-login works as in the read methods. If every login still gets 300, the empty pair
            // is returned, which callers treat as no value.
            while (jsonResponse.ContainsKey("ServerResponseCode") && (int)jsonResponse["ServerResponseCode"] == 300)
            {
                if (relogin_counter < 4)
                {
                    jsonResponse = Re_login(client, jArray);
                    relogin_counter++;
                }
                else
                {
                    return_array[0] = "";
                    return_array[1] = "";
                    return return_array;
                }
            }

            // Only the newest value in the span is returned. ValueType 2 or less is reported as
            // double and anything else as string.
            if (jsonResponse["ObjectList"][0]["Values"].HasValues)
            {
                string Value = (string)jsonResponse["ObjectList"][0]["Values"].Last["Value"];
                if ((int)jsonResponse["ObjectList"][0]["Values"].Last["ValueType"] <= 2)
                {
                    return_array[0] = "double";
                    return_array[1] = Value;
                    return return_array;
                }
                else
                {
                    return_array[0] = "string";
                    return_array[1] = Value;
                    return return_array;
                }
            }
            else
            {
                // Widens the span and retries while the index is 2 or less, so at most four
                // requests are made, the last covering seven days. With begin 11:50 the From times
                // are 10:50, 07:50, 11:50 a day earlier and 11:50 a week earlier, all with the
                // same To. If the widest span is also empty, the empty pair is returned.
                if (back_in_time_interval <= 2)
                {
                    back_in_time_interval++;
                    return Back_In_Time_First_Value(name, uid, back_in_time_interval, begin, end, datakind, resolution);
                }
                return_array[0] = "";
                return_array[1] = "";
                return return_array;
            }
        }

        public void ReadBatchData(IList<KeyValuePair<ITag, int>> tags, object[] data, string batchId, DateTime hint, ILogger logger)
        {
           
        }

        public void ReadDiscreteData(IList<KeyValuePair<ITag, int>> tags, object[][] data, string batchId, DateTime hint, ILogger logger)
        {

        }

        public void WriteHistoricalData(IList<KeyValuePair<ITag, int>> tags, object[][] data, DateTime begin, TimeSpan interval, ILogger logger)
        {
           
        }

        public void WriteBatchData(IList<KeyValuePair<ITag, int>> tags, object[] data, string batchId, DateTime hint, ILogger logger)
        {
         
        }
    }
}
