using Microsoft.Win32;

namespace ScanUtilityLauncher.Constants
{
    /// <summary>
    /// Results of the model's operations.
    /// </summary>
    public enum EnumErrorResult
    {
        None,
        Other,
        OutOfMemory,
        Configuration,
        Internal,
        NotInstalled,
    }

    /// <summary>
    /// Device types that the scanner driver reports.
    /// </summary>
    public enum SFP_TYPE_ID
    {
        SFP_TYPE_IJ_STD = UicDefinitions.SU_DEVICE_TYPE_MFP,
        SFP_TYPE_IJ_NW = UicDefinitions.SU_DEVICE_TYPE_SFS,
        SFP_TYPE_EP = UicDefinitions.SU_DEVICE_TYPE_EP_MFP,
    }

    public enum ScanUtility_SfpSpecifiedBasic
    {
        SSB_SCANNER_TYPE = UicDefinitions.SU_UIID_VAL_DEVICE_TYPE,
    }

    public enum ScanUtility_SfpSpecifiedLLD
    {
        SSL_SUPPORT_SOHO = UicDefinitions.SU_UIID_VAL_IS_SOHO,
        SSL_SUPPORT_LFP = UicDefinitions.SU_UIID_VAL_IS_LFP,
        SSL_LLD_YEAR = UicDefinitions.SU_UIID_VAL_LLD_YEAR,
        SSL_MANUAL_RELEASE_NUMBER = UicDefinitions.SU_UIID_VAL_WEBMANUAL,
        SSLS_MANUAL_URL_DEVELOP = UicDefinitions.SU_UIID_STR_WEBMANUAL_DEV,
        SSLS_MANUAL_URL_TYPE = UicDefinitions.SU_UIID_STR_WEBMANUAL_TYP,
    }

    public enum ScanUtility_BUTTON_VISIBLE
    {
        VISIBLE = UicDefinitions.SU_VISIBLE_ENABLE,
        INVISIBLE = UicDefinitions.SU_VISIBLE_DISABLE,
    }

    public enum SCM_CaddisMode
    {
        SCM_Lld,
        SCM_User,
    }

    public static class Registries
    {
        /// <summary>
        /// Gets the full path of the scan utility program for the device type from the
        /// "AppPath" value of its installation key.
        /// </summary>
        /// <returns>The path, or an empty string when it is not registered.</returns>
        public static string GetAppFilePath(int deviceType)
        {
            string keyName;
            switch (deviceType)
            {
                case (int)SFP_TYPE_ID.SFP_TYPE_IJ_STD:
                case (int)SFP_TYPE_ID.SFP_TYPE_IJ_NW:
                    keyName = @"SOFTWARE\Selnevel\IJ Scan Utility";
                    break;
                case (int)SFP_TYPE_ID.SFP_TYPE_EP:
                    keyName = @"SOFTWARE\Selnevel\MF Scan Utility 2";
                    break;
                default:
                    return string.Empty;
            }

            using (var regKey = Registry.LocalMachine.OpenSubKey(keyName, false))
            {
                return (regKey?.GetValue("AppPath") as string) ?? string.Empty;
            }
        }
    }
}
