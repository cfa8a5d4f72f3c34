using System;

namespace Database.Model.Logger
{
    /// <summary>
    /// A log entry about an extender.
    /// </summary>
    public class Extender
    {
        public long Id { get; set; }
        public DateTime Timestamp { get; set; }
        public ulong ExtenderId { get; set; }
        public string Name { get; set; }
        public string Message { get; set; }
    }
}
