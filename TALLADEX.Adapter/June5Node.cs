/*
 * Builds one tree node by querying the server for the view-model items below a uid. Items whose
 * ObjectModelType is 16, 32 or 64 become tags, and every other item becomes a child node, which is
 * built recursively, so the whole subtree is fetched inside the constructor. When the response
 * carries ServerResponseCode 300, the code logs in again, stores the new token on the Connection
 * and retries, up to five times. A node that is not an extreme-value node and finds tags also gets
 * MAXs and MINs children, built with the same uid. Errors are logged and swallowed, so a node can
 * end up partly filled.
 */
using System;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using TALLADEX.Base;

namespace TALLADEX.Adapter
{
    //Different type that represent a node on the GetNodes response
    //Structure of the tree: Nodes can contain other nodes (n number of nodes inside) and tags.
    ////////////////////////////////////////////
    //           [Node]    [Node]              //
    //               [Node]                   //
    //               /    \                    //
    //             Tag    Tag                 //
    ////////////////////////////////////////////

    internal class June5Node : Node
    {
        private readonly ILogger logger;

        public June5Node(Connection connection, ILogger logger, string name, Guid uid, bool isExtremValue) : base(connection, name, uid, isExtremValue)
        {
            this.logger = logger;
            // One TagIO instance is shared by all tags of this node, which puts them into one
            // group in Connection.GetTagIOs.
            June5TagIO tagIO = new June5TagIO(this);
            try
            {
                Stopwatch sw = Stopwatch.StartNew();
                //getting the view model items below this node
                string token = connection.GetCurrentToken();
                var client = new RestClient(connection.Configuration.ServerName);
                var request = new RestRequest("/api/" + connection.Configuration.ApiVersion + "/viewModel/GetViewModelPaged", Method.GET);
                request.UseDefaultCredentials = false;
                request.AddHeader("Talladex-Token",token);
                // The "D" format gives the hyphenated 36-character form of the GUID.
                request.AddParameter("viewModelItemUid", uid.ToString("D"));
                request.AddParameter("filterExpression", "{'ContainerOperand':2,'FilterExpressionType':1,'FilterExpressions':[{'RelationalOperator1':9,'RelationalOperator11':3,'RelationalOperator21':4,'FilterExpressionType':2,'PropertyName':'LongAndShortName','Filter1':'','Filter2':''}]}");
                var response = client.Execute(request);
                var jsonResponse = JObject.Parse(response.Content);
                var count = 0;
                // count goes from 0 to 4, allowing five re-logins. A sixth 300 response logs an
                // error and returns with no tags or children added.
                while (jsonResponse.ContainsKey("ServerResponseCode") && (int)jsonResponse["ServerResponseCode"] == 300)
                {
                    if(count >4)
                    {
                        logger.LogMessage("June5Node.June5Node", "Get Nodes from Talladex Failed for User:'" + connection.Configuration.UserName + "'!\nThe server still asks to log in again after 5 log-ins", LogLevel.Error);
                        return;
                    }
                    request = new RestRequest("/api/" + connection.Configuration.ApiVersion + "/auth/authenticate/", Method.POST);
                    request.UseDefaultCredentials = false;
                    request.AddParameter("Logon", connection.Configuration.UserName); //User
                    request.AddParameter("Password", connection.Configuration.Password); //Password
                    request.AddParameter("LoginType", 0); //ULoginType.lt_Windows == 0
                    response = client.Execute(request);
                    jsonResponse = JObject.Parse(response.Content);

                    token = (string)jsonResponse["Token"];
                    // Storing the new token on the connection makes later nodes and requests use
                    // it.
                    connection.SetCurrentToken(token);
                    connection.SetTokenTimestamp(DateTime.UtcNow);
                    request = new RestRequest("/api/" + connection.Configuration.ApiVersion + "/viewModel/GetViewModelPaged", Method.GET);
                    request.UseDefaultCredentials = false;
                    request.AddHeader("Talladex-Token",token);
                    request.AddParameter("viewModelItemUid", uid.ToString("D"));
                    request.AddParameter("filterExpression", "{'ContainerOperand':2,'FilterExpressionType':1,'FilterExpressions':[{'RelationalOperator1':9,'RelationalOperator11':3,'RelationalOperator21':4,'FilterExpressionType':2,'PropertyName':'LongAndShortName','Filter1':'','Filter2':''}]}");
                    response = client.Execute(request);
                    jsonResponse = JObject.Parse(response.Content);
                    count++;
                }
                // If the nested "Items" object is missing, an exception is thrown and caught
                // below, leaving the node empty.
                foreach (var element in jsonResponse["Items"]["Items"])
                {
                    //Elements of these types are tags, all others are nodes
                    //ObjectModelType:
                    ////////////////////
                    //PPrimitiveValue32 = 16,
                    //PPrimitiveValue64 = 32,
                    //PPrimitiveValueString = 64
                    if ((int)(element["ObjectModelType"]) == 16 || (int)(element["ObjectModelType"]) == 32 || (int)(element["ObjectModelType"]) == 64)
                    {
                        // Extreme-value nodes skip aggregation so that their own children don't
                        // create MAX or MIN levels again. The flags create the aggregation
                        // children only once per node, however many tags it has: with MAX "60;300"
                        // and three tags, MAX60 and MAX300 are each added once.
                        if (!GetisExtremValue())
                        {//Avoid creation of Max and Min if it is an extreme Value
                            if (!GetMaxNode())
                            {
                                foreach (var time in connection.GetMAX())
                                {
                                    var nodeName = "MAX" + time.ToString();
                                    // The child is built with the parent's uid, so it queries the
                                    // same items and gets the same tags; the true flag stops it
                                    // from creating further aggregation nodes.
                                    June5Node newNode = new June5Node(connection, logger, nodeName, uid, true);
                                    newNode.SetisExtremValue(true);
                                    AddNode(newNode);
                                }
                                SetMaxNode(true);
                            }
                            if (!GetMinNode())
                            {
                                foreach (var time in connection.GetMIN())
                                {
                                    var nodeName = "MIN" + time.ToString();
                                    June5Node newNode = new June5Node(connection, logger, nodeName, uid, true);
                                    newNode.SetisExtremValue(true);
                                    AddNode(newNode);
                                }
                                SetMinNode(true);
                            }
                        }
                        // The tag's uid is the item's ObjectModelItemUid string, and its name
                        // comes from "Name".
                        June5Tag tag = new June5Tag((string)(element["Name"]), tagIO, (string)(element["ObjectModelItemUid"]));
                        AddTag(tag);
                    }
                    else
                    {
                        // A "Uid" that cannot be parsed as a GUID throws, which ends the loop and
                        // leaves the remaining items unprocessed.
                        June5Node node = new June5Node(connection, logger, (string)(element["Name"]), new Guid((string)(element["Uid"])), false);
                        AddNode(node);
                    }
                }
                sw.Stop();
                logger.LogMessage("June5Node.June5Node",
                    String.Format("Node '{0}' initialized with {1} tags, elapsed time {2} ms", GetName(), GetNumTags(), sw.ElapsedMilliseconds),
                    LogLevel.Information);
            }
            catch(Exception err)
            {
                // The exception is not rethrown, so the Connection constructor goes on with
                // whatever part of the tree was built.
                logger.LogMessage("June5Node.June5Node","Get Nodes from Talladex Failed for User:'"+ connection.Configuration.UserName + "'!\n" + err.Message, LogLevel.Error);
            }
        }

        /// <summary>
        /// This node type reports no batches for any time range.
        /// </summary>
        public override BatchInfo[] GetActiveBatches(DateTime begin, DateTime end)
        {
            return Array.Empty<BatchInfo>();
        }

        public override BatchInfo GetBatchInfo(string batchId, DateTime hint)
        {
            return BatchInfo.Empty;
        }
    }
}
