// Stands in for the SimApi host: it stores the settings as the host's settings dialog would, then loads
// the bridge and runs each of its jobs the way a host does, and prints what comes back.
using System;
using System.Collections.Generic;
using System.Text;
using TALLADEX.Adapter;
using TALLADEX.Base;

unsafe class SimApiHost
{
    /// <summary>
    /// Filled by PrintNodes in tree order. tagHandles[i] and tagPaths[i] describe the same tag, and
    /// every later read uses this order for its values.
    /// </summary>
    static readonly List<IntPtr> tagHandles = new List<IntPtr>();
    static readonly List<string> tagPaths = new List<string>();

    static int Main(string[] args)
    {
        // Accepts NAME alone, which reuses the stored settings, or NAME with 3 to 6 more
        // arguments. Two, three or more than seven arguments give exit code 2.
        if (args.Length != 1 && (args.Length < 4 || args.Length > 7))
        {
            Console.Error.WriteLine("usage: SimApiHost NAME [SERVER-URL USER PASSWORD [TIME-ZONE [MAX [MIN]]]]");
            return 2;
        }
        if (args.Length > 1)
        {
            // Settings are overwritten field by field, and an optional argument that is left out
            // resets its field rather than keeping the stored one. For example, "p url u pw 2"
            // stores time zone 2 with empty Maximum and Minimum.
            Configuration configuration = Configuration.LoadOrCreate(args[0]);
            configuration.ServerName = args[1];
            configuration.UserName = args[2];
            configuration.Password = args[3];
            configuration.ServerTimeZone = args.Length > 4 ? int.Parse(args[4]) : 0;
            configuration.Maximum = args.Length > 5 ? args[5] : "";
            configuration.Minimum = args.Length > 6 ? args[6] : "";
            try
            {
                configuration.Save();
            }
            catch (Exception err)
            {
                Console.Error.WriteLine(err.Message);
                return 1;
            }
        }

        // Initialization comes before any connection call, and each return after this point calls
        // simapi2_uninitialize.
        SimApiModule.simapi2_initialize();
        simapi2_connection_struct* hConnection;
        simapi2_status_enum status;
        // The name is passed as NUL-terminated UTF-8 and serves as the configuration string that
        // connectionOpen hands to the adapter.
        fixed (byte* szName = Encoding.UTF8.GetBytes(args[0] + "\0"))
            status = SimApiModule.simapi2_connectionOpen((sbyte*)szName, &hConnection);
        if (status != simapi2_status_enum.Success)
        {
            Console.Error.WriteLine("simapi2_connectionOpen: {0}", status);
            SimApiModule.simapi2_uninitialize();
            return 1;
        }

        Console.WriteLine("Tree:");
        // Besides printing the tree, this fills tagHandles and tagPaths, so it has to run before
        // the reads below.
        PrintNodes(&SimApiModule.GetConnection(hConnection)->nodes, "  ", "");

        Console.WriteLine("Current data:");
        var tags = new ITag[tagHandles.Count];
        for (int i = 0; i < tags.Length; i++)
            tags[i] = SimApiModule.TagRootGet(&((SimApiModule.Tag*)tagHandles[i])->root);
        var data = new object[tags.Length];
        // Current data is read straight from the adapter Connection behind the handle, not through
        // a simapi2 function; a null value prints as "missing".
        SimApiModule.ConnectionRootGet(&SimApiModule.GetConnection(hConnection)->root).ReadCurrentData(tags, data);
        for (int i = 0; i < tags.Length; i++)
            Console.WriteLine("  {0} = {1}", tagPaths[i], data[i] ?? "missing");

        // The handle array is pinned once for both reads, so each call gets the same pointers in
        // the same order.
        var phTags = new simapi2_tag_struct*[tagHandles.Count];
        for (int i = 0; i < phTags.Length; i++)
            phTags[i] = (simapi2_tag_struct*)tagHandles[i];
        simapi2_vector_struct* hVector;
        fixed (simapi2_tag_struct** pphTags = phTags)
        {
            // Unix seconds, narrowed to int.
            int oneMinuteAgo = (int)SimApiModule.ManagedTimeToUnixTime(DateTime.UtcNow.AddMinutes(-1));
            status = SimApiModule.simapi2_connectionReadHistoricalData(hConnection, pphTags, (uint)phTags.Length, oneMinuteAgo, &hVector);
            // PrintVector frees hVector, so reusing the variable for the batch read leaves nothing
            // behind.
            PrintVector("Historical data one minute ago", status, hVector);
            fixed (byte* szBatch = Encoding.UTF8.GetBytes("Filling\0"))
                status = SimApiModule.simapi2_connectionReadBatchData(hConnection, pphTags, (uint)phTags.Length, (sbyte*)szBatch, &hVector);
            PrintVector("Batch data of batch Filling", status, hVector);
        }

        SimApiModule.simapi2_connectionClose(hConnection);
        SimApiModule.simapi2_uninitialize();
        return 0;
    }

    /// <summary>
    /// Walks each vector by pointer difference and recurses depth-first. Paths join names with "/",
    /// so tag T1 under node Line under Plant becomes Plant/Line/T1. Each level indents two more
    /// spaces, and tags are indented two spaces beyond their node.
    /// </summary>
    static void PrintNodes(std.NodePtrVector* nodes, string indent, string parent)
    {
        for (ulong i = 0; i < (ulong)(nodes->_Mylast - nodes->_Myfirst); i++)
        {
            SimApiModule.Node* node = SimApiModule.NodePtrGet(SimApiModule.NodePtrVectorAt(nodes, i));
            string nodeName = SimApiModule.NodeRootGet(&node->root).GetName();
            Console.WriteLine("{0}{1}", indent, nodeName);
            string path = parent + nodeName;
            for (ulong j = 0; j < (ulong)(node->tags._Mylast - node->tags._Myfirst); j++)
            {
                SimApiModule.Tag* tag = SimApiModule.TagPtrGet(SimApiModule.TagPtrVectorAt(&node->tags, j));
                string name = SimApiModule.TagRootGet(&tag->root).GetName();
                Console.WriteLine("{0}  #{1}", indent, name);
                tagHandles.Add((IntPtr)tag);
                tagPaths.Add(path + "/" + name);
            }
            PrintNodes(&node->nodes, indent + "  ", path + "/");
        }
    }

    /// <summary>
    /// Expects one Item for each entry of tagPaths, in the same order. A failed read prints only
    /// its status and frees nothing. A missing value prints as an empty value.
    /// </summary>
    static void PrintVector(string title, simapi2_status_enum status, simapi2_vector_struct* hVector)
    {
        Console.WriteLine("{0}: {1}", title, status);
        if (status != simapi2_status_enum.Success)
            return;
        for (int i = 0; i < tagPaths.Count; i++)
        {
            SimApiModule.Item* item = SimApiModule.ItemVectorAt(&SimApiModule.GetVector(hVector)->items, (ulong)i);
            simapi2_value_type_enum type = SimApiModule.simapi2_getValueType(item);
            object value = type == simapi2_value_type_enum.Double ? item->value : type == simapi2_value_type_enum.String ? new string(item->text._Ptr) : "";
            Console.WriteLine("  {0}: {1} {2}", tagPaths[i], type, value);
        }
        SimApiModule.simapi2_vectorFree(hVector);
    }
}
