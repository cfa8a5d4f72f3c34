/*
 * Runs as a hosted background service that, once an hour, trims the firmware folder under the
 * settings path so that each kind of update file keeps a single copy. It acts only when no
 * associated extender reports IsUpdating, so files are not removed while an update may be using
 * them. Four groups, set by file-name prefix and extension, are handled in turn. In each group the
 * file with the oldest last-access time is deleted repeatedly until one remains.
 */
using log4net;
using Microsoft.Extensions.Hosting;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace KVM.Protocol
{
    public class ClearUpdateFiles : BackgroundService
    {
        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                // FirstOrDefault returns null only when no extender in AssociatedExtenders is
                // updating. If one is updating, this hour's cleanup is skipped entirely and tried
                // again after the next delay.
                if (KvmProtocol.ExtenderManager.AssociatedExtenders.FirstOrDefault(ext => ext.IsUpdating) == null)
                {
                    String path = Path.Combine(GlobalSettings.GetSettingsFilePath(), "firmware");

                    if (Directory.Exists(path))
                    {
                        // The folder is read again on every pass, so each delete lowers the count
                        // by one; e.g. three matching files lead to two deletes, leaving the most
                        // recently accessed one. The prefix test lower-cases the name, so a name
                        // starting with "FL" matches too.
                        while (Directory.GetFiles(path, ".")
                            .Where(file => file.ToLower()
                            .EndsWith("bin") && Path.GetFileName(file).ToLower().StartsWith("fl")).Count() > 1)
                        {
                            try
                            {
                                // Ordering by LastAccessTime rather than creation time keeps the
                                // copy touched most recently.
                                File.Delete(new DirectoryInfo(path)
                                    .GetFileSystemInfos("*.bin")
                                    .Where(fi => fi.Name.ToLower().StartsWith("fl"))
                                    .OrderBy(fi => fi.LastAccessTime)
                                    .First()
                                    .FullName);
                            }
                            catch (Exception ex)
                            {
                                _logger.Error("Error while deleting firmware file");
                                _logger.Error(ex);
                                // Breaking out on a failed delete keeps this loop from retrying
                                // the same file without end. The remaining groups are still
                                // processed.
                                break;
                            }
                        }

                        // The same trimming repeats for each prefix, and the groups are
                        // independent, so normally one fl, one me4k, one kvm image and one uvx
                        // file survive.
                        while (Directory.GetFiles(path, ".")
                            .Where(file => file.ToLower()
                            .EndsWith("bin") && Path.GetFileName(file).ToLower().StartsWith("me4k")).Count() > 1)
                        {
                            try
                            {
                                File.Delete(new DirectoryInfo(path)
                                    .GetFileSystemInfos("*.bin")
                                    .Where(fi => fi.Name.ToLower().StartsWith("me4k"))
                                    .OrderBy(fi => fi.LastAccessTime)
                                    .First()
                                    .FullName);
                            }
                            catch (Exception ex)
                            {
                                _logger.Error("Error while deleting firmware file");
                                _logger.Error(ex);
                                break;
                            }
                        }

                        while (Directory.GetFiles(path, ".")
                            .Where(file => file.ToLower()
                            .EndsWith("bmp") && Path.GetFileName(file).ToLower().StartsWith("kvm")).Count() > 1)
                        {
                            try
                            {
                                File.Delete(new DirectoryInfo(path)
                                    .GetFileSystemInfos("*.bmp")
                                    .Where(fi => fi.Name.ToLower().StartsWith("kvm"))
                                    .OrderBy(fi => fi.LastAccessTime)
                                    .First()
                                    .FullName);
                            }
                            catch (Exception ex)
                            {
                                _logger.Error("Error while deleting firmware file");
                                _logger.Error(ex);
                                break;
                            }
                        }

                        while (Directory.GetFiles(path, ".")
                                .Where(file => file.ToLower()
                                .EndsWith("bin") && Path.GetFileName(file).ToLower().StartsWith("uvx")).Count() > 1)
                        {
                            try
                            {
                                File.Delete(new DirectoryInfo(path)
                                    .GetFileSystemInfos("*.bin")
                                    .Where(fi => fi.Name.ToLower().StartsWith("uvx"))
                                    .OrderBy(fi => fi.LastAccessTime)
                                    .First()
                                    .FullName);
                            }
                            catch (Exception ex)
                            {
                                _logger.Error("Error while deleting firmware file");
                                _logger.Error(ex);
                                break;
                            }
                        }
                    }
                }
                // The hour-long wait also follows a skipped run, and the first check happens as
                // soon as the service starts. Cancelling the token ends the wait with an
                // OperationCanceledException and stops the service.
                await Task.Delay(TimeSpan.FromHours(1), stoppingToken);
            }
        }
    }
}
