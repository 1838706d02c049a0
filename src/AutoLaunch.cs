/*
 * Registers the tray executable to start at Windows logon by writing ExeName under the Run key,
 * preferring the machine-wide hive and falling back to the current user's. Construction first
 * migrates entries left under older value names: the first one found is deleted and a fresh entry
 * is written under the current name. Setting always clears both hives first, so at most one of the
 * two hives holds the entry afterwards. Every registry read and delete goes through helpers that
 * log and swallow failures, so only the final current-user write in SetAutolaunch can throw.
 */
using ZenriVel.DotNetShared;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace ZenriVel.Tray
{
    internal class AutoLaunch
    {
        private readonly ILogger logger;

        private const string RegKeyAutolaunch = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        private const string RegValAutolaunchTray = "ZenriVelControlPanel";

        private const string DeprecatedRegTrayAutolaunchreg = "AutoLaunchReg";

        /// <summary>
        /// ExeName and the logger must be assigned before the migration runs, because
        /// UpgradeDeprecatedAutolaunch may call SetAutolaunch, which writes ExeName and may log
        /// warnings.
        /// </summary>
        public AutoLaunch(string exeName)
        {
            logger = Global.LogFactory.CreateLogger<AutoLaunch>();
            ExeName = exeName ?? throw new ArgumentNullException(nameof(exeName));
            UpgradeDeprecatedAutolaunch();
        }

        public string ExeName { get; }

        /// <summary>
        /// The entry counts as set only when its stored string equals ExeName, ignoring case; an
        /// entry that points to another path counts as not set.
        /// </summary>
        public bool IsSet =>
            AutoLaunchIsSet(Registry.CurrentUser, RegValAutolaunchTray) ||
                AutoLaunchIsSet(Registry.LocalMachine, RegValAutolaunchTray);

        internal void SetAutolaunch()
        {
            // Clearing both hives first keeps the entry from ending up in both HKLM and HKCU.
            UnsetAutolaunch();
            // Writing to HKLM can fail, for example without administrator rights; an exception
            // there falls back to the current user's hive.
            if (!SetAutolaunchRegistryValueSuppressError(Registry.LocalMachine))
            {
                SetAutolaunchRegistryValue(Registry.CurrentUser);
            }
        }

        internal void UnsetAutolaunch()
        {
            DeleteAutolaunchRegistryValue(Registry.LocalMachine, RegValAutolaunchTray);
            DeleteAutolaunchRegistryValue(Registry.CurrentUser, RegValAutolaunchTray);
        }

        private bool AutoLaunchIsSet(RegistryKey key, string valueName)
        {
            // This is null when the value is missing, is not a string, or could not be read, and
            // Equals(null) then returns false.
            var exeName = GetAutolaunchRegistryValue(key, valueName);
            return ExeName.Equals(exeName, StringComparison.OrdinalIgnoreCase);
        }

        private bool AutoLaunchExists(RegistryKey key, string valueName)
        {
            return !string.IsNullOrEmpty(GetAutolaunchRegistryValue(key, valueName));
        }

        private void UpgradeDeprecatedAutolaunch()
        {
            var upgrade = false;
            // The old locations are checked in order: the value named string.Empty in HKLM, then
            // in HKCU, then the HKCU value whose name is stored under the tray key; only the first
            // one found is deleted.
            if (AutoLaunchExists(Registry.LocalMachine, string.Empty))
            {
                upgrade = true;
                DeleteDeprecatedAutolaunchRegistryValue(Registry.LocalMachine, string.Empty);
            }
            else if (AutoLaunchExists(Registry.CurrentUser, string.Empty))
            {
                upgrade = true;
                DeleteDeprecatedAutolaunchRegistryValue(Registry.CurrentUser, string.Empty);
            }
            else
            {
                var deprecatedValueName = GetDeprecatedAutolaunchReg();
                if(!string.IsNullOrEmpty(deprecatedValueName) && 
                    AutoLaunchExists(Registry.CurrentUser, deprecatedValueName))
                {
                    upgrade = true;
                    DeleteDeprecatedAutolaunchRegistryValue(Registry.CurrentUser, deprecatedValueName);
                }
            }
            if (upgrade)
            {
                // The old stored path is not reused; the new entry gets the current ExeName.
                SetAutolaunch();
            }
        }

        private void DeleteDeprecatedAutolaunchRegistryValue(RegistryKey key, string valueName)
        {
            try
            {
                // Any exception is swallowed so that a failed cleanup cannot break construction.
                DeleteAutolaunchRegistryValue(key, valueName);
            }
            catch (Exception)
            {
            }
        }

        private void SetAutolaunchRegistryValue(RegistryKey key)
        {
            using (var regKey = key.OpenSubKey(RegKeyAutolaunch, true))
            {
                regKey?.SetValue(RegValAutolaunchTray, ExeName);
            }
        }

        /// <summary>
        /// Only an exception counts as failure; if the Run key cannot be opened, regKey is null,
        /// nothing is written and true is still returned.
        /// </summary>
        private bool SetAutolaunchRegistryValueSuppressError(RegistryKey key)
        {
            var success = true;
            try
            {
                SetAutolaunchRegistryValue(key);
            }
            catch (Exception)
            {
                success = false;
            }
            return success;
        }

        private void DeleteAutolaunchRegistryValue(RegistryKey key, string valueName)
        {
            try
            {
                using (var regKey = key.OpenSubKey(RegKeyAutolaunch, true))
                {
                    // Passing false means a value that is already absent is not treated as an
                    // error.
                    regKey?.DeleteValue(valueName, false);
                }
            }
            catch (Exception ex)
            {
                logger.LogWarning($"Unable to delete registry entry {RegKeyAutolaunch} from {key.Name}: " + ex.Message);
            }
        }

        private string GetAutolaunchRegistryValue(RegistryKey key, string valueName)
        {
            string autoLaunch = null;
            try
            {
                using (var regKey = key.OpenSubKey(RegKeyAutolaunch, false))
                {
                    // The "as string" cast turns non-string registry values into null.
                    autoLaunch = regKey?.GetValue(valueName) as string;
                }
            }
            catch (Exception ex)
            {
                logger.LogWarning($"Unable to read registry entry {RegKeyAutolaunch} from {key.Name}: " + ex.Message);
            }
            return autoLaunch;
        }

        private string GetDeprecatedAutolaunchReg()
        {
            string deprecatedAutoLaunchReg = null;
#pragma warning disable CS0618 // Type or member is obsolete
            var trayKeyName = OS.Windows.LORRegistry.TrayKeyName();
#pragma warning restore CS0618 // Type or member is obsolete
            try
            {
                // A null or empty result means no legacy value name, and the migration skips this
                // case.
                deprecatedAutoLaunchReg = OS.Windows.LORRegistry.GetStringValue(trayKeyName, DeprecatedRegTrayAutolaunchreg);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Unable to read registry entry " + DeprecatedRegTrayAutolaunchreg + " from " + trayKeyName);
            }
            return deprecatedAutoLaunchReg;
        }
    }
}
