/*
 * Stamps an extender log entry with the current UTC time, then adds it to a fresh LoggerContext
 * and saves it on each call.
 */
using System;
using Database;
using Database.Model.Logger;

namespace KVM.Protocol.Classes
{
    public static class DatabaseLogger
    {
        public static void LogExtender(Database.Model.Logger.Extender extender)
        {
            extender.Timestamp = DateTime.UtcNow;
            new LoggerContext { Extenders = { extender } }.SaveChanges();
        }
    }
}
