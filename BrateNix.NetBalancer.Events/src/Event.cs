/*
 * Defines the abstract Event base shared by every event message, along with the block-list
 * descriptor and the events that carry server addresses and block lists. The base supplies time,
 * user, machine and session identity fields.
 */
using System;
using BrateNix.NetBalancer.Core.Utils;

namespace Events
{
    public abstract class Event
    {
        public DateTime Time { get; set; }
        public Guid Id { get; set; }
        public String Username { get; set; }
        public Guid MachineId { get; set; }
        public Guid SessionId { get; set; }

        /// <summary>
        /// Assigns Id from MongoGuidGenerator on each construction; Time, Username, MachineId and
        /// SessionId stay at their defaults until set.
        /// </summary>
        protected Event()
        {
            Id = MongoGuidGenerator.GenerateNewID();
        }
    }


    public class AppServersChangedEvent : Event
    {
        public string[] Servers { get; set; }
    }

    [Serializable]
    [System.Diagnostics.DebuggerDisplay("Name = {Name}")]
    public class BlockListInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool AutoUpdate { get; set; }

        public int Ranges { get; set; }
        public DateTime? LastUpdated { get; set; }

        public string UrlFileName { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }


    public class BlockListsEvent : Event
    {
        public BlockListInfo[] Lists { get; set; }
    }
}
