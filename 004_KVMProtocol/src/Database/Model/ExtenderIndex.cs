namespace Database.Model
{
    /// <summary>
    /// The place of an extender in a multihead group.
    /// </summary>
    public class ExtenderIndex
    {
        public ulong Id { get; set; }
        public ulong ExtenderId { get; set; }
        public int Index { get; set; }

        public MultiheadGroup MultiheadGroup { get; set; }
    }
}
