/*
 * Keeps the app's local state as files under the user's documents folder. Each saved storage is a
 * JSON file named by its Id, the installer data and a legal-acceptance date sit in an Admin
 * folder, and each device serial number queued for registration has a file of its own. The write
 * and delete methods wrap any failure in a BusinessRuleException with a localized message, while
 * the read methods let exceptions pass through. Several readers create their folder when it is
 * missing and then report an empty or false result. Folder entries are matched on the text after
 * the last '/', in line with the '/'-joined paths built here.
 */
using WELRIVIA.Exceptions;
using WELRIVIA.Resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;


namespace WELRIVIA.Helper
{
    public class FileHelper
    {
        /// <summary>
        /// Holds one JSON file per StorageData, named by its Id.
        /// </summary>
        private readonly string storageFolder =   System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "StoredStorages");
        private readonly string adminFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Admin");
        private readonly string queuedDevicesForRegistrationFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "QueuedDevices");

        /// <summary>
        /// Overwrites the file for data.Id. The folder must already exist, which LoadData ensures;
        /// otherwise the write fails and a BusinessRuleException is thrown.
        /// </summary>
        public void SaveStorage(StorageData data)
        {
            try
            {
                string path = $"{storageFolder}/{data.Id}";
                var json = JsonConvert.SerializeObject(data);
                System.IO.File.WriteAllText(path, json);
            }
            catch
            {
                throw new BusinessRuleException(Localization.Error_SaveStorage);
            }
        }

        /// <summary>
        /// Deleting an Id that has no file is not an error, since File.Delete ignores missing
        /// files; a missing folder does throw.
        /// </summary>
        public void DeleteStorage(StorageData data)
        {
            try
            {
                System.IO.File.Delete($"{storageFolder}/{data.Id}");
            }
            catch
            {
                throw new BusinessRuleException(Localization.Error_DeleteStorage);
            }
        }

        public bool ExistsOnFileSystem(StorageData data)
        {
            return System.IO.File.Exists($"{storageFolder}/{data.Id}");
        }

        /// <summary>
        /// Parses every file in the storage folder as StorageData and returns the results sorted by
        /// PlantName. A missing folder is created and gives an empty collection, and read or parse
        /// errors propagate to the caller.
        /// </summary>
        public ObservableCollection<StorageData> LoadData()
        {
            var data = new List<StorageData>();

            if (!Directory.Exists(storageFolder))
            {
                Directory.CreateDirectory(storageFolder);
                return new ObservableCollection<StorageData>(data.OrderBy(x => x.PlantName));
            }
            foreach (var file in Directory.GetFiles(storageFolder))
            {
                var json = System.IO.File.ReadAllText(file);
                data.Add(JsonConvert.DeserializeObject<StorageData>(json));
            }
            return new ObservableCollection<StorageData>(data.OrderBy(x => x.PlantName));
        }

        /// <summary>
        /// True when the Admin folder holds a file named InstallerData that parses to an object. An
        /// empty file deserializes to null and so counts as inactive.
        /// </summary>
        public bool InstallerModeActive()
        {
            if (!Directory.Exists(adminFolder))
            {
                Directory.CreateDirectory(adminFolder);
                return false;
            }

            foreach (var file in Directory.GetFiles(adminFolder))
            {
                // The name is taken after the last '/', which matches the '/'-joined paths this
                // class writes.
                var fileName = file.Split('/').Last();
                if (fileName.Equals("InstallerData"))
                {
                    var json = System.IO.File.ReadAllText(file);
                    return JsonConvert.DeserializeObject<InstallerData>(json) != null;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes the installer data as JSON, replacing any earlier file; this is what makes
        /// InstallerModeActive return true. The Admin folder must exist already.
        /// </summary>
        public void SetInstallerMode(InstallerData data)
        {
            try
            {
                string path = $"{adminFolder}/InstallerData";
                var json = JsonConvert.SerializeObject(data);
                System.IO.File.WriteAllText(path, json);
            }
            catch
            {
                throw new BusinessRuleException(Localization.Error_Unknown);
            }
        }

        /// <summary>
        /// Removes the InstallerData file; if there is no file, File.Delete ignores it and no
        /// exception is raised.
        /// </summary>
        public void UnsetInstallerMode()
        {
            try
            {
                string path = $"{adminFolder}/InstallerData";
                System.IO.File.Delete(path);
            }
            catch
            {
                throw new BusinessRuleException(Localization.Error_Unknown);
            }
        }

        /// <summary>
        /// Returns the parsed InstallerData file, or null when there is none. Unlike the checks
        /// above, it does not create the Admin folder, and Directory.GetFiles throws when that
        /// folder is missing.
        /// </summary>
        public InstallerData GetInstallerData()
        {
            var foundInstallerFile = Directory.GetFiles(adminFolder).Where((file) =>
            {
                return file.Split('/').Last().Equals("InstallerData");
            }).Select((file) =>
            {
                var json = System.IO.File.ReadAllText(file);
                return JsonConvert.DeserializeObject<InstallerData>(json);
            });

            // The query is lazy, so only the first matching file is read and parsed, here.
            return foundInstallerFile.FirstOrDefault();
        }

        /// <summary>
        /// True only when the stored acceptance date is strictly later than
        /// dateOfLastLegalInformation. A missing folder, a missing file or an unparsable date gives
        /// false.
        /// </summary>
        public bool LegalInformationAccepted(DateTime dateOfLastLegalInformation)
        {
            if (!Directory.Exists(adminFolder))
            {
                Directory.CreateDirectory(adminFolder);
                return false;
            }

            foreach (var file in Directory.GetFiles(adminFolder))
            {
                var fileName = file.Split('/').Last();
                if (fileName.Equals("LegalInformation"))
                {
                    var lastTimeAccepted = System.IO.File.ReadAllText(file);
                    // The invariant culture matches the format AcceptLegalInformation writes; text
                    // that fails to parse falls through to false.
                    if (DateTime.TryParse(lastTimeAccepted, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime lastInformationDate))
                    {
                        return dateOfLastLegalInformation < lastInformationDate;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Records today's date with the time cut off. Because the check is strict, legal
        /// information dated today at midnight compares equal to the stored date and is not yet
        /// counted as accepted.
        /// </summary>
        public void AcceptLegalInformation()
        {
            try
            {
                string path = $"{adminFolder}/LegalInformation";
                // Only the date is kept, in the invariant culture's format, so it reads back the
                // same whatever the phone's language or region.
                System.IO.File.WriteAllText(path, DateTime.Now.Date.ToString(CultureInfo.InvariantCulture));
            }
            catch
            {
                throw new BusinessRuleException(Localization.Error_Unknown);
            }
        }

        /// <summary>
        /// Queues a serial number by writing a file that is named after it and contains it. Queuing
        /// the same number again overwrites that file, so one serial never appears twice.
        /// </summary>
        public void AddDeviceToQueue(string serialNumber)
        {
            if (!Directory.Exists(queuedDevicesForRegistrationFolder))
            {
                Directory.CreateDirectory(queuedDevicesForRegistrationFolder);
            }

            try
            {
                System.IO.File.WriteAllText($"{queuedDevicesForRegistrationFolder}/{serialNumber}", serialNumber);
            }
            catch
            {
                throw new BusinessRuleException(Localization.Error_Unknown);
            }
        }

        /// <summary>
        /// Removes a serial number from the queue; a number that was never queued raises no error.
        /// </summary>
        public void RemoveDeviceFromQueue(string serialNumber)
        {
            try
            {
                System.IO.File.Delete($"{queuedDevicesForRegistrationFolder}/{serialNumber}");
            }
            catch
            {
                throw new BusinessRuleException(Localization.Error_Unknown);
            }
        }

        /// <summary>
        /// Returns the queued serial numbers read from the files' contents, not their names, in
        /// whatever order Directory.GetFiles yields. A missing folder is created first, giving an
        /// empty list.
        /// </summary>
        public List<string> GetQueuedDevicesForRegistration()
        {
            if (!Directory.Exists(queuedDevicesForRegistrationFolder))
            {
                Directory.CreateDirectory(queuedDevicesForRegistrationFolder);
            }

            return Directory.GetFiles(queuedDevicesForRegistrationFolder).Select((file) =>
            {
                return System.IO.File.ReadAllText(file);
            }).ToList();
        }
    }
}
