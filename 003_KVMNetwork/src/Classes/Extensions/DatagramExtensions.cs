/*
 * Renders a datagram's bytes as two-digit uppercase hex text, split by a separator and wrapped
 * into rows of columns bytes.
 */
using PcapDotNet.Packets;
using System.Linq;

namespace KVM.Network.Classes.Extensions
{
  public static class DatagramExtensions
  {
    public static string ToHexString(this Datagram datagram, string separator, int columns)
    {
      var counter = 0;
      return datagram.Aggregate(string.Empty, (result, value) =>
      {
        if (!string.IsNullOrEmpty(result))
          result += separator;
        // Counter 0 also matches, so with columns above zero the text starts with a line break.
        if (columns > 0 && (counter % columns == 0))
          result += System.Environment.NewLine;
        counter++;
        return result + string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:X2}", value);
      });
    }
  }
}
