/*
 * Tag type for server items; adds nothing to the base Tag.
 */
using TALLADEX.Base;

namespace TALLADEX.Adapter
{
    internal class June5Tag : Tag
    {
        public June5Tag(string name, ITagIO tagIO, string uid) : base(name, tagIO, uid)
        {
        }
    }
}
