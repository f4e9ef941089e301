/*
 * Holds the state all record types share: carname, a SourceId that is new for each instance, a
 * RowId of -1 until set, and modification fields.
 */
using System;

namespace BriraVio.CarLogbook.Shared
{
    public class Record
    {
        public string ServerId { get { return serverId; } }

        private string serverId;
        public Guid SourceId { get; set; } = Guid.NewGuid();

        public int RowId { get; set; } = -1;
        public int Modified { get; set; }

        public DateTime DateModified { get; set; }

        public string Carname { get; set; }

        public Record()
        {

        }
    }
}
