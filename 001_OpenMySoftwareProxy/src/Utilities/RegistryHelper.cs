using Microsoft.Win32;

namespace OpenMySoftwareProxy.Utilities
{
    /// <summary>
    /// All values live under one HKCU key. Every setter writes a string and reports failure as
    /// false instead of throwing.
    /// </summary>
    public static class RegistryHelper
    {
        private const string OpenMySoftwareRegistryPath = "SOFTWARE\\Evritra\\VantageService\\AddinData\\EvritraAuthenticationAddin\\OpenMySoftware";

        /// <summary>
        /// Set the value to the specified path from HKCU.
        /// </summary>
        /// <param name="path">SubKey Path</param>
        /// <param name="name">SubKey Name</param>
        /// <param name="value">SubKey Value</param>
        /// <param name="bType">Registry Value Kind</param>
        /// <returns>true is success, false is else.</returns>
        public static bool SetHKCU(string path, string name, string value, RegistryValueKind bType = RegistryValueKind.String)
        {
            var regHKCU = Registry.CurrentUser;
            try
            {
                // Opens the key writable and creates it only when absent; CreateSubKey also
                // creates missing parent keys.
                var reg = regHKCU.OpenSubKey(path, true);
                if (reg == null)
                {
                    reg = regHKCU.CreateSubKey(path);
                    if (reg == null)
                        return false;
                }

                reg.SetValue(name, value, bType);
                reg.Close();

                return true;
            }
            catch
            {

            }
            finally
            {
                if (regHKCU != null) regHKCU.Close();
            }

            // Any exception ends up here as false, so registry errors never reach the caller.
            return false;
        }

        /// <summary>
        /// Set the value of the 'Result' property.
        /// </summary>
        /// <param name="value">SubKey Value</param>
        public static bool SetOpenMySoftwareResult(string value)
        {
            return SetHKCU(OpenMySoftwareRegistryPath, "Result", value);
        }

        /// <summary>
        /// Set the value of the 'Params' property.
        /// </summary>
        /// <param name="value">SubKey Value</param>
        public static bool SetOpenMySoftwareParams(string value)
        {
            return SetHKCU(OpenMySoftwareRegistryPath, "Params", value);
        }

        /// <summary>
        /// Set the value of the 'Error' property.
        /// </summary>
        /// <param name="value">SubKey Value</param>
        public static bool SetOpenMySoftwareError(string value)
        {
            return SetHKCU(OpenMySoftwareRegistryPath, "Error", value);
        }

        /// <summary>
        /// Set the value of the 'ExitCode' property.
        /// </summary>
        /// <param name="value">SubKey Value</param>
        public static bool SetOpenMySoftwareExitCode(string value)
        {
            return SetHKCU(OpenMySoftwareRegistryPath, "ExitCode", value);
        }

        /// <summary>
        /// Clear Open My Software Registry Information.
        /// </summary>
        public static bool ClearOpenMySoftwareRegistry()
        {
            var regHKCU = Registry.CurrentUser;
            try
            {
                var reg = regHKCU.OpenSubKey(OpenMySoftwareRegistryPath, true);
                // DeleteSubKeyTree throws when the key does not exist, hence the existence check.
                if (reg != null)
                {
                    reg.Close();
                    regHKCU.DeleteSubKeyTree(OpenMySoftwareRegistryPath);
                }

                // True both when the key was deleted and when there was none.
                return true;
            }
            catch
            {

            }
            finally
            {
                if (regHKCU != null) regHKCU.Close();
            }

            return false;
        }
    }
}
