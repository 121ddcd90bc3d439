/*
 * Bridges a native simapi2-style API onto the managed TALLADEX adapter. Opening a connection
 * builds a native Connection whose root holds a handle to the adapter's Connection, plus a tree of
 * native Node and Tag structs that mirrors the adapter's nodes and tags. The read functions turn
 * the caller's Tag pointers back into adapter ITags and let the adapter fill an object array per
 * row. Each array is then copied into a newly allocated native Vector of typed Items. Exceptions
 * from the adapter's constructor and read calls become a ConnectionError status, and the
 * destructors take the native tree apart again.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using CppConnection = simapi2_connection_struct;
using CppTag = simapi2_tag_struct;
using CppVector = simapi2_vector_struct;
using TimeObservation = System.Int32;

#region Handles

/// <summary>
/// Empty structs that only give the opaque handles distinct pointer types; the functions cast a
/// handle to the matching SimApiModule struct, as connectionOpen casts Connection* to
/// CppConnection*.
/// </summary>
internal struct simapi2_connection_struct { }
internal struct simapi2_node_struct { }
internal struct simapi2_tag_struct { }
internal struct simapi2_vector_struct { }
internal struct simapi2_string_struct { }

internal enum simapi2_status_enum
{
    Success,
    InvalidArgumentError,
    NotImplementedError,
    ConnectionError,
}

/// <summary>
/// Stored as an int in Item.type; Missing is 0, so an Item left zero-filled reads as missing.
/// </summary>
internal enum simapi2_value_type_enum
{
    Missing,
    Double,
    String,
}

#endregion
#region Native objects

unsafe partial class SimApiModule
{
    // The GCHandle of the adapter's Connection, of an INode and of an ITag.
    internal struct ConnectionRoot { internal void* _Handle; }
    internal struct NodeRoot { internal void* _Handle; }
    internal struct TagRoot { internal void* _Handle; }

    /// <summary>
    /// Size fixes each struct's byte count, which can exceed its fields: Connection's 8-byte root
    /// and 24-byte vector fill its 32 bytes exactly, while Node's fields take 8 + 24 + 24 = 56 of
    /// 128 and Tag's take 8 of 88.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct Connection
    {
        internal ConnectionRoot root;
        internal std.NodePtrVector nodes;
    }

    [StructLayout(LayoutKind.Sequential, Size = 128)]
    internal struct Node
    {
        internal NodeRoot root;
        internal std.NodePtrVector nodes;
        internal std.TagPtrVector tags;
    }

    [StructLayout(LayoutKind.Sequential, Size = 88)]
    internal struct Tag
    {
        internal TagRoot root;
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct Vector
    {
        internal std.ItemVector items;
    }

    [StructLayout(LayoutKind.Sequential, Size = 48)]
    internal struct Item
    {
        /// <summary>
        /// Only the member that matches type is meaningful: value for Double, text for String.
        /// </summary>
        internal int type;
        internal double value;
        internal std.basic_string text;
    }

    /// <summary>
    /// vectors points to an array of unique_ptr&lt;Vector&gt; whose element count is stored just
    /// before it (see VectorPtrArrayDelete).
    /// </summary>
    internal struct Matrix
    {
        internal std.VectorArray vectors;
    }

    #region Destructors

    /// <summary>
    /// The adapter connection is disposed through its handle before the handle is freed, because a
    /// freed handle can no longer be resolved; the node tree is destroyed last.
    /// </summary>
    internal static void ConnectionDestruct(Connection* t)
    {
        ConnectionRootGet(&t->root).Dispose();
        ConnectionRootFree(&t->root);
        NodePtrVectorDestroy(&t->nodes);
    }

    /// <summary>
    /// Tears down in reverse of NodeCreate: tags, then sub-nodes, then the handle to the INode,
    /// which is freed but not disposed.
    /// </summary>
    internal static void NodeDestruct(Node* t)
    {
        TagPtrVectorDestroy(&t->tags);
        NodePtrVectorDestroy(&t->nodes);
        NodeRootFree(&t->root);
    }

    /// <summary>
    /// Only the handle is freed; the ITag is not disposed.
    /// </summary>
    internal static void TagDestruct(Tag* t)
    {
        TagRootFree(&t->root);
    }

    /// <summary>
    /// Follows the deleting-destructor convention: the vector array is always destroyed, the Matrix
    /// block is freed only when bit 0 of __exflag is set, and t is returned either way.
    /// </summary>
    internal static void* MatrixScalarDelete(Matrix* t, uint __exflag)
    {
        VectorArrayDestroy(&t->vectors);
        if ((__exflag & 1u) != 0u)
            delete(t, (ulong)sizeof(Matrix));
        return t;
    }

    #endregion
    #region simapi2 API functions

    /// <summary>
    /// Both pointers must be non-null. If the adapter Connection cannot be built from the
    /// configuration string, no native memory is allocated and *phConnection is left unwritten.
    /// </summary>
    internal static simapi2_status_enum simapi2_connectionOpen(sbyte* szConfiguration, CppConnection** phConnection)
    {
        if (szConfiguration == null || phConnection == null)
            return simapi2_status_enum.InvalidArgumentError;

        TALLADEX.Adapter.Connection conn;
        try
        {
            conn = new TALLADEX.Adapter.Connection(new string(szConfiguration));
        }
        catch (Exception)
        {
            // The adapter has logged why.
            return simapi2_status_enum.ConnectionError;
        }

        // Zeroing the new block gives nodes null first, last and end pointers, so NodeCreate's
        // pushes start from an empty vector.
        var connection = (Connection*)@new((ulong)sizeof(Connection));
        *connection = default;
        ConnectionRootSet(&connection->root, conn);
        // Builds one native Node subtree per top-level adapter node, in the adapter's order. These
        // calls sit outside the try, so their exceptions propagate.
        for (int i = 0; i < conn.GetNumNodes(); i++)
            NodeCreate(&connection->nodes, conn.GetNode(i));

        *phConnection = (CppConnection*)connection;
        return simapi2_status_enum.Success;
    }

    /// <summary>
    /// Reads uNumRows rows of uNumTags values starting at timeObservation + offset Unix seconds,
    /// with a one-second step, and phVector must hold uNumRows pointers. Widening to long before
    /// adding keeps, for example, int.MaxValue + 1 from wrapping. On failure no Vector is created
    /// and phVector is untouched.
    /// </summary>
    internal static simapi2_status_enum simapi2_connectionReadHistoricalDataEx(CppConnection* hConnection, CppTag** phTags, uint uNumTags, TimeObservation timeObservation, int offset, uint uNumRows, CppVector** phVector)
    {
        var data = new object[uNumRows][];
        for (uint row = 0; row < uNumRows; row++)
            data[row] = CreateObjectArray((int)uNumTags);
        try
        {
            var conn = ConnectionRootGet(&GetConnection(hConnection)->root);
            conn.ReadHistoricalData(GetTags(phTags, uNumTags), data, UnixTimeToManagedTime((long)timeObservation + offset), TimeSpan.FromSeconds(1));
        }
        catch (Exception)
        {
            return simapi2_status_enum.ConnectionError;
        }

        for (uint row = 0; row < uNumRows; row++)
            phVector[row] = VectorCreate(data[row]);
        return simapi2_status_enum.Success;
    }

    /// <summary>
    /// Works like the historical read, but for a single row at the given batch and time, and with
    /// no offset.
    /// </summary>
    internal static simapi2_status_enum simapi2_connectionReadBatchDataEx(CppConnection* hConnection, CppTag** phTags, uint uNumTags, sbyte* szBatch, TimeObservation timeObservation, CppVector** phVector)
    {
        var data = CreateObjectArray((int)uNumTags);
        try
        {
            var conn = ConnectionRootGet(&GetConnection(hConnection)->root);
            conn.ReadBatchData(GetTags(phTags, uNumTags), data, new string(szBatch), UnixTimeToManagedTime(timeObservation));
        }
        catch (Exception)
        {
            return simapi2_status_enum.ConnectionError;
        }

        *phVector = VectorCreate(data);
        return simapi2_status_enum.Success;
    }

    #endregion
    #region Helper Functions

    // A native Node for the adapter's node, with a native Node for each sub-node and a native Tag for each tag.
    internal static void NodeCreate(std.NodePtrVector* nodes, TALLADEX.Base.INode inode)
    {
        var node = (Node*)@new((ulong)sizeof(Node));
        *node = default;
        NodeRootSet(&node->root, inode);
        for (int i = 0; i < inode.GetNumNodes(); i++)
            NodeCreate(&node->nodes, inode.GetNode(i));
        for (int i = 0; i < inode.GetNumTags(); i++)
        {
            // Each tag gets its own native Tag, and its address is the CppTag handle that callers
            // pass back to the read functions.
            var tag = (Tag*)@new((ulong)sizeof(Tag));
            *tag = default;
            TagRootSet(&tag->root, inode.GetTag(i));
            std.TagPtr tagPtr;
            TagPtrVectorPushBack(&node->tags, TagPtrInit(&tagPtr, tag));
        }

        // The sub-nodes and tags are all built before the node is appended, so a parent's vector
        // only ever receives complete nodes.
        std.NodePtr nodePtr;
        NodePtrVectorPushBack(nodes, NodePtrInit(&nodePtr, node));
    }

    /// <summary>
    /// Resolves each handle to its adapter ITag in the caller's order, which is the order the
    /// adapter receives them in; uNumTags 0 gives an empty array.
    /// </summary>
    internal static TALLADEX.Base.ITag[] GetTags(CppTag** phTags, uint uNumTags)
    {
        var tags = new TALLADEX.Base.ITag[uNumTags];
        for (uint i = 0; i < uNumTags; i++)
            tags[i] = TagRootGet(&GetTag(phTags[i])->root);
        return tags;
    }

    // A new Vector with an Item for each value: a double, a string, or missing.
    internal static CppVector* VectorCreate(object[] values)
    {
        var vector = (Vector*)@new((ulong)sizeof(Vector));
        *vector = default;
        ItemVectorReserve(&vector->items, (ulong)values.Length);
        // Reserves room for values.Length zeroed Items and moves _Mylast past them, so
        // ItemVectorAt can index every slot. A value that is neither double nor string, such as
        // null, keeps type 0, which is Missing.
        vector->items._Mylast = ItemVectorValueInit(&vector->items, vector->items._Myfirst, (ulong)values.Length, default);
        for (int i = 0; i < values.Length; i++)
        {
            Item* item = ItemVectorAt(&vector->items, (ulong)i);
            if (values[i] is double value)
            {
                item->type = (int)simapi2_value_type_enum.Double;
                item->value = value;
            }
            else if (values[i] is string text)
            {
                item->type = (int)simapi2_value_type_enum.String;
                // The text goes in as NUL-terminated UTF-8. StringConstruct copies up to the first
                // zero byte, so a string with an embedded NUL is cut there.
                fixed (byte* szText = Encoding.UTF8.GetBytes(text + "\0"))
                    StringConstruct(&item->text, (sbyte*)szText);
            }
        }
        return (CppVector*)vector;
    }

    #endregion
}

#endregion
