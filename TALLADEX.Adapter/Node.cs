/*
 * Node is a named entry with a Guid uid and a connection. It holds a child-node list kept sorted
 * by name, an unsorted tag list and three settable flags. Subclasses fill the lists through
 * AddNode and AddTag and may override the two batch lookups, which by default report no batches.
 */
using System;
using System.Collections.Generic;

using TALLADEX.Adapter;
using TALLADEX.Base;

namespace TALLADEX.Adapter
{
    class Node : INode
    {
        public Node(Connection connection, string name, Guid uid, bool isExtremValue) {
            this.Connection = connection;
            this.name = name;
            this.uid = uid;
            this.isExtremValue = isExtremValue;
        }

        public Connection Connection { get; }

        public string GetName() {
            return this.name;
        }

        public Guid GetUid() {
            return this.uid;
        }

        public int GetNumNodes() {
            return (nodes.Count);
        }

        /// <summary>
        /// the index follows name order, so an index read before a later AddNode may then point to
        /// another child; an out-of-range index throws.
        /// </summary>
        public INode GetNode(int nodeIndex) {
            return nodes[nodeIndex];
        }

        public int GetNumTags() {
            return (tags.Count);
        }

        public ITag GetTag(int tagIndex) {
            return tags[tagIndex];
        }
        
        public bool GetMaxNode(){
            return (this.MaxNode);
        }

        public void SetMaxNode(bool max){
            this.MaxNode = max;
        }

        public bool GetMinNode(){
            return (this.MinNode);
        }

        public void SetMinNode(bool min) {
            this.MinNode = min;
        }

        public bool GetisExtremValue(){
            return (this.isExtremValue);
        }

        public void SetisExtremValue(bool set){
            this.isExtremValue = set;
        }
        /// <summary>
        /// default for nodes without batch data: an empty array rather than null.
        /// </summary>
        public virtual BatchInfo[] GetActiveBatches(DateTime begin, DateTime end)
        {
            return new BatchInfo[0];
        }

        public virtual BatchInfo GetBatchInfo(string batchId, DateTime hint)
        {
            return BatchInfo.Empty;
        }

        protected void AddNode(INode node) {
            nodes.Add(node);
            // re-sorting on every add keeps GetNode in name order; nodes with equal names may swap
            // places because List.Sort is not stable.
            nodes.Sort(NodeNameComparer.Instance);
        }

        protected void AddTag(ITag tag) {
            tags.Add(tag);
        }

        private List<INode> nodes = new List<INode>();

        private List<ITag> tags = new List<ITag>();

        private readonly string name;

        private readonly Guid uid;

        bool MaxNode;

        bool MinNode;

        bool isExtremValue;
    }

    sealed class NodeNameComparer : IComparer<INode> {
        public static NodeNameComparer Instance { get { return instance; }}
        public int Compare(INode lhs, INode rhs) {
            // a culture-sensitive comparison in which a null name sorts before any other name.
            return (String.Compare(lhs.GetName(), rhs.GetName()));
        }

        private static readonly NodeNameComparer instance = new NodeNameComparer();
    }
}
