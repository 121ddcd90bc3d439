/*
 * Tag pairs a name and a string uid with the ITagIO it was built with, and keeps a last value and
 * a buffered time that callers set and read back.
 */
using System;

using TALLADEX.Adapter;
using TALLADEX.Base;

namespace TALLADEX.Adapter
{
    class Tag : ITag
    {
        public Tag(string name, ITagIO tagIO, string uid) {
            this.name = name;
            this.tagIO = tagIO;
            this.uid = uid;
    
        }

        public string GetName() {
            return this.name;
        }

        public string GetUid()
        {
            return this.uid;
        }
        
        public double Get_Last_Current_Value() {
            return (this.last_Current_Value);
        }

        public void Set_Last_Current_Value(double curr_value) {
            this.last_Current_Value = curr_value;
        }

        public void SetDateTime( DateTime newTime ) {
            timeBuff = newTime;
        }

        public DateTime GetTimeBuff() {
            return timeBuff;
        }

        /// <summary>
        /// not a stored time: each call returns the current UTC clock, unlike GetTimeBuff, which
        /// returns what SetDateTime last stored (DateTime.MinValue until then).
        /// </summary>
        public DateTime GetUpdateTime() {
            return DateTime.UtcNow;
        }

        public ITagIO GetTagIO() {
            return tagIO;
        }

        private readonly string name;
        private readonly string uid;
        private readonly ITagIO tagIO;
        private DateTime timeBuff;

        double last_Current_Value;
    }
}
