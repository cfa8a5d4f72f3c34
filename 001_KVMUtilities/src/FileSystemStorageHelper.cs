/*
 * Saves and loads objects as XML files with XmlSerializer. Any exception is logged and turned into
 * a false return instead of reaching the caller.
 */
using static System.Reflection.MethodBase;
using log4net;
using System;
using System.IO;
using System.Xml.Serialization;

namespace KVM.Utilities
{
    public class FileSystemStorageHelper
    {
        private static readonly ILog _logger = LogManager.GetLogger(GetCurrentMethod().DeclaringType);

        public static bool Save(string filePath, Type serializationType, object serializationData, Action preSerializeAction)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(serializationType);
                // This runs after the serializer is built but before the file is opened, so an
                // exception here leaves the file untouched.
                if (preSerializeAction != null)
                {
                    preSerializeAction();
                }

                // StreamWriter creates the file at filePath or overwrites it.
                using (StreamWriter writer = new StreamWriter(filePath))
                {
                    serializer.Serialize(writer, serializationData);
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("Couldn't save " + serializationType + " to filesystem.", ex);
            }

            return false;
        }

        public static bool Load(string filePath, Type serializationType, Action<object> postSerializeAction)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(serializationType);

                using (StreamReader reader = new StreamReader(filePath))
                {
                    _logger.Info(string.Format("Loading {0} from {1}", serializationType, filePath));
                    object readResult = serializer.Deserialize(reader);
                    // Runs while the file is still open. An exception from the callback, or a null
                    // postSerializeAction, is caught below and reported as false even though
                    // deserialization succeeded.
                    postSerializeAction(readResult);
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.Warn("Unable to load " + serializationType + " from file.", ex);
            }

            return false;
        }
    }
}
