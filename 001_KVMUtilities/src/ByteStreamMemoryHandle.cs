/*
 * Disposing empties the byte list and disposes the read enumerator, which is null when the
 * parameterless constructor built the stream.
 */
namespace KVM.Utilities
{
    public partial class ByteStream
    {
        public void Dispose()
        {
            _bytes.Clear();
            if (_pos != null)
                _pos.Dispose();
        }
    }
}
