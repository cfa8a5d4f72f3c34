/*
 * Event data holding one string, ScenarioId, which stays null until the raiser sets it.
 */
using System;
using Database.Model;

namespace KVM.Protocol.EventArguments
{
    public class ScenarioEventArgs : EventArgs
    {
        public string ScenarioId { get; set; }
    }
  
}
