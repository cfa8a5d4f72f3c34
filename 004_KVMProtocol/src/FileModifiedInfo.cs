/*
 * Holds one tracked file's name and the time recorded for it.
 */
using System;

namespace KVM.Protocol
{
  public class FileModifiedInfo
  {
    public string Name { get; set; }
    public DateTime LastModified { get; set; }
  }
}
