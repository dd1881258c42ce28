/*
 * Event data carrying the hgroup number given at construction and a list that Add fills with one
 * OPCTagData per tag, built from its ItemID, Value, TimeStamp and Quality.
 */
using System;
using System.Collections.Generic;

namespace Melnoro.Channel.OPC
{
    public class OnDataChangeEventArgs : EventArgs
    {
        public int hGroup;
        public List<OPCTagData> data;

        public OnDataChangeEventArgs(int hgroup)
        {
            hGroup = hgroup;
            data = new List<OPCTagData>();
        }

        public void Add(OPCTag tag)
        {
            data.Add(new OPCTagData(tag.ItemID, tag.Value, tag.TimeStamp, tag.Quality));
        }
    }
}
