/*
 * Derives license state for optional features from key strings tied to this machine's network
 * adapters. For each Ethernet or Wi-Fi adapter MAC, InitLicensing hashes the MAC with a
 * per-feature literal and salt through HashEnDeCoder.EncodeString and compares the result to the
 * supplied key. Feature flags and the endpoint and admin counts only grow across adapters and
 * across calls. Counts are found by trying every candidate value in a fixed range. Matching keys
 * are written to GlobalSettings and saved, except on the very first adapter pass, and
 * SetAllowedEPAfterInit reads AllowedEndpoints as InitLicensing leaves it.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using log4net;

namespace KVM.Protocol.PermissionSystem
{
	public static class Licensing
	{
		/// <summary>
		/// One salt per feature, indexed 0 to 6 in the order redundancy, notify, health status, API
		/// token, endpoints, admins, switching manager; changing an entry changes every expected
		/// key for that feature.
		/// </summary>
		private static readonly string[] salt = { "SALT_PLACEHOLDER_0", "SALT_PLACEHOLDER_1", "SALT_PLACEHOLDER_2", "SALT_PLACEHOLDER_3", "SALT_PLACEHOLDER_4", "SALT_PLACEHOLDER_5", "SALT_PLACEHOLDER_6" };

		public static bool RedundantSWMEnabled { get; private set; }
		public static bool NotifyOverSystemEnabled { get; private set; }
		public static bool HealthStatusEnabled { get; private set; }
		public static bool APITokenEnabled { get; private set; }
		/// <summary>
		/// Zero until InitLicensing runs; afterwards at least 100, since a missing endpoint match
		/// falls back to 100.
		/// </summary>
		public static uint AllowedEndpoints { get; private set; }
		/// <summary>
		/// Zero until InitLicensing runs; afterwards at least 1, because GetAllowedAdminsFromKey
		/// returns 1 when nothing matches.
		/// </summary>
		public static uint AllowedAdmins { get; private set; }
		public static bool SwitchingManagerEnabled { get; private set; }
		/// <summary>
		/// These expected keys hold the hashes computed for the last adapter visited by
		/// InitLicensing; SetAllowedEPAfterInit compares allowedEPKey with the stored setting.
		/// </summary>
		private static string redundancyKey;
		private static string notifyOverSystemkey;
		private static string healthStatusKey;
		private static string apiTokenKey;
		private static string allowedEPKey;
		private static string allowedAdminsKey;
		private static string switchingManagerKey;
		/// <summary>
		/// False until the first adapter of the first InitLicensing call; that pass skips writing
		/// licenses to GlobalSettings.
		/// </summary>
		private static bool hasInitialized = false;
		public static bool HasInitialized { get => hasInitialized; private set => hasInitialized = value; }

		static readonly ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// gets MAC address to use it as a uniqe key to hash - only for use on the original machine
		/// </summary>
		public static string GetMacFromInterface()
		{
			// Returns the MAC of the first Ethernet or Wi-Fi adapter that is up and whose Id
			// equals the configured NetworkInterfaceName, or an empty string if none qualifies.
			foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
					nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
				{
					if (nic.OperationalStatus == OperationalStatus.Up &&
						nic.Id == GlobalSettings.Current.NetworkInterfaceName)
					{
						return nic.GetPhysicalAddress().ToString();
					}
				}
			}
			return "";
		}

		public static List<string> GetListOfAllMacFromInterfaces()
		{
			List<string> output = new List<string>();
			// Unlike GetMacFromInterface, adapters are included whatever their operational status
			// or configured name.
			foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
					nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
				{
					output.Add(nic.GetPhysicalAddress().ToString());
				}
			}
			return output;
		}

		private static uint GetAllowedEPFromKey(string key, string macAddress = "")
		{
			List<string> listOfMac = GetListOfAllMacFromInterfaces();
			// A given MAC restricts the search to that adapter; otherwise every adapter's MAC is
			// tried.
			if(macAddress != "")
            {
				listOfMac.Clear();
				listOfMac.Add(macAddress);
            }
			foreach (string mac in listOfMac)
			{
				if (key != "" && key != null)
				{
					// Candidates run 100, 150, ..., 3000 (59 values); a key built with 150 fails
					// at 100 and matches on the second step, returning 150.
					for (uint i = 100; i <= 3000; i+= 50)
					{
						if (HashEnDeCoder.EncodeString(mac + "allOweDenDpoInt" + i.ToString() + salt[4]) == key)
						{
							return i;
						}
					}
				}
			}
			// Logs only when checking the configured adapter; with the default empty macAddress it
			// also logs when no configured adapter is up, since GetMacFromInterface then returns
			// an empty string too.
			if (GetMacFromInterface() == macAddress)
			{
				if (key == "" || key == null)
				{
					_logger.Warn("No Endpoint license found");
				}
				else
				{
					_logger.Error("Endpoint license doesnt match");
				}
			}
			// Zero means no match; InitLicensing turns this into the fallback of 100.
			return 0;
		}

		private static uint GetAllowedAdminsFromKey(string key, string macAddress = "")
		{
			List<string> listOfMac = GetListOfAllMacFromInterfaces();
			if(macAddress!= "")
            {
				listOfMac.Clear();
				listOfMac.Add(macAddress);
            }
			foreach (string mac in listOfMac)
			{
				if(key != "" && key != null)
                {
					// Tries 1 to 100 in order and returns the first count whose hash equals the
					// key.
					for (uint i = 1; i <= 100; i++)
					{
						if (HashEnDeCoder.EncodeString(mac + "allOweDadMinS" + i.ToString() + salt[5]) == key)
						{
							return i;
						}
					}
				}
			}
			if (GetMacFromInterface() == macAddress)
            {
				if (key == "" || key == null)
                {
					_logger.Warn("No Admin license found");
                }
                else
                {
					_logger.Error("Admin license doesnt match");
                }
            }
			// No match yields 1, the same value a valid one-admin license returns.
			return 1;
		}

		/// <summary>
		/// species EP Licence, if allowed number is 100 or default -> AllowedEndpoints can be set after init
		/// </summary>
        public static void SetAllowedEPAfterInit(ProductType productType = ProductType.MasterFlex)
        {
			// 100 and 1000 are the fallback counts; only then is the count replaced by a
			// product-based default.
			if (AllowedEndpoints == 100 || AllowedEndpoints == 1000)
            {
				switch (productType)
				{
					case ProductType.SmartFlex:
					case ProductType.MasterFlex:
					case ProductType.SmartFlexDual:
					case ProductType.MasterFlexDual:
					case ProductType.SmartEasy:
					case ProductType.MasterEasy:
					case ProductType.SmartEasyDual:
					case ProductType.MasterEasyDual:
						// The eight listed product types default to 100 endpoints; any other type
						// gets 1000.
						AllowedEndpoints = 100;
						break;
					default:
						AllowedEndpoints = 1000;
						break;
				}
			}
            else
            {
				// When the stored license differs from the last expected key, the key is rechecked
				// against all adapters; the returned count is not assigned, so AllowedEndpoints
				// keeps its value.
				if (GlobalSettings.Current.AllowedEndpointsLicense != allowedEPKey)
					GetAllowedEPFromKey(GlobalSettings.Current.AllowedEndpointsLicense);
            }
		}

		public static void InitLicensing(string redKey, string notifyKey, string healthKey, string ePKey,
			string apiKey, string adminsKey, string switchingKey)
		{
			// Each adapter is checked in turn, so a key issued for any of them unlocks the
			// feature.
			List<string> listOfMac = GetListOfAllMacFromInterfaces();
			foreach (string adapterMac in listOfMac)
			{
				uint tmpEP = GetAllowedEPFromKey(ePKey, adapterMac);
				// The endpoint count keeps the highest match across adapters, and a miss only
				// lifts a count below 100 to 100: if adapter A matches 150 and B misses, 0 becomes
				// 150 and B's 0 leaves it at 150.
				if (tmpEP == 0 && AllowedEndpoints < 100)
				{
					AllowedEndpoints = 100;
				}
				else if (AllowedEndpoints < tmpEP)
				{
					AllowedEndpoints = tmpEP;
				}
				uint tmpAdmins = GetAllowedAdminsFromKey(adminsKey, adapterMac);
				if (AllowedAdmins < tmpAdmins)
				{
					AllowedAdmins = tmpAdmins;
				}
				// Expected keys are recomputed per adapter; the endpoint and admin keys use the
				// highest counts found so far, not this adapter's own match.
				redundancyKey = HashEnDeCoder.EncodeString(adapterMac + "redUndAncY" + salt[0]);
				notifyOverSystemkey = HashEnDeCoder.EncodeString(adapterMac + "notIfy" + salt[1]);
				healthStatusKey = HashEnDeCoder.EncodeString(adapterMac + "heaLthStaTus" + salt[2]);
				apiTokenKey = HashEnDeCoder.EncodeString(adapterMac + "apiTokEn" + salt[3]);
				allowedEPKey = HashEnDeCoder.EncodeString(adapterMac + "allOweDenDpoInt" + AllowedEndpoints.ToString() + salt[4]);
				allowedAdminsKey = HashEnDeCoder.EncodeString(adapterMac + "allOweDadMinS" + AllowedAdmins.ToString() + salt[5]);
				switchingManagerKey = HashEnDeCoder.EncodeString(adapterMac + "swiTchIngManAgeR" + salt[6]);
				
				// The flag also stays true when already set, so a match on an earlier adapter or
				// an earlier call is never undone here.
				if(redundancyKey == redKey || RedundantSWMEnabled)
				{
					RedundantSWMEnabled = true;
                }
                else
                {
					RedundantSWMEnabled = false;
                }
				if(notifyOverSystemkey == notifyKey || NotifyOverSystemEnabled)
				{
					NotifyOverSystemEnabled = true;
                }
                else
                {
					NotifyOverSystemEnabled = false;
				}
                if (healthStatusKey == healthKey || HealthStatusEnabled)
                {
                    HealthStatusEnabled = true;
                }
                else
                {
                    HealthStatusEnabled = false;
                }
                if (apiTokenKey == apiKey || APITokenEnabled)
                {
                    APITokenEnabled = true;
                }
                else
                {
                    APITokenEnabled = false;
                }
				if (switchingManagerKey == switchingKey || SwitchingManagerEnabled)
				{
					SwitchingManagerEnabled = true;
				}
				else
				{
					SwitchingManagerEnabled = false;
				}
				// On later passes only keys equal to this adapter's expected value are persisted,
				// and settings are saved once per adapter.
				if (HasInitialized)
				{
					if(RedundantSWMEnabled && redundancyKey == redKey)
                    {
						GlobalSettings.Current.RedundancyLicense = redundancyKey;
					}
					if (NotifyOverSystemEnabled && notifyOverSystemkey == notifyKey)
					{
						GlobalSettings.Current.NotifyLicense = notifyOverSystemkey;
					}
					if (HealthStatusEnabled && healthStatusKey == healthKey)
					{
						GlobalSettings.Current.HealthStateLicense = healthStatusKey;
					}
					if (APITokenEnabled && apiTokenKey == apiKey)
					{
						GlobalSettings.Current.APITokenLicense = apiTokenKey;
					}
                    if (AllowedAdmins >= 1 && allowedAdminsKey == adminsKey)
                    {
						GlobalSettings.Current.AllowedAdminsLicense = allowedAdminsKey;
                    }
                    if (allowedEPKey == ePKey)
					{
						GlobalSettings.Current.AllowedEndpointsLicense = allowedEPKey;
					}
					if (SwitchingManagerEnabled && switchingManagerKey == switchingKey)
					{
						GlobalSettings.Current.SwitchingManagerLicense = switchingManagerKey;
					}
					GlobalSettings.Save();
				}
				else
				{
					// The first adapter of the first call only marks initialization; nothing is
					// persisted for it.
					HasInitialized = true;
				}
			}
			// A valid one-admin license also reaches this error, because 1 doubles as the no-match
			// value.
			if (AllowedAdmins == 1)
			{
				_logger.Error("Admin license doesnt match");
			}
			// A genuine 100 or 1000 endpoint license logs here as well, since both equal fallback
			// counts.
			if (AllowedEndpoints == 100 || AllowedEndpoints == 1000)
			{
				_logger.Error("Endpoint license doesnt match");
			}
		}
	}
}
