/*
 * Holds integer constants only, with no logic or state: UI item IDs for device-property queries,
 * paired enable/disable codes, result codes for web-manual, manual-install, device-type, IS-SOHO
 * and LFP checks, and launcher action codes with matching indices.
 */
namespace ScanUtilityLauncher
{
    namespace Constants
    {
        public static class UicDefinitions
        {
            /// <summary>
            /// Each result group below uses consecutive values from its own base, for example 4000
            /// and 4001 here and 5100 to 5103 for IS-SOHO.
            /// </summary>
            public const int SU_VISIBLE_ENABLE = 4000;
            public const int SU_VISIBLE_DISABLE = 4001;

            public const int SU_UIID_VAL_DEVICE_TYPE = 327744;
            public const int SU_UIID_VAL_IS_SOHO = 327714;
            public const int SU_UIID_VAL_IS_LFP = 65562;

            //WEBマニュアル対応有無の設定値　取得用
            public const int SU_UIID_VAL_WEBMANUAL = 65560;         //マニュアル表示のWEB対応有無取得コマンドID
            public const int SU_UIID_STR_WEBMANUAL_TYP = 131092;    //マニュアル表示のWEB対応有無対象のマニュアルタイプ コマンドID
            public const int SU_UIID_VAL_LLD_YEAR = 65559;          //マニュアル表示のWEB対応有無対象の年度 コマンドのID
            public const int SU_UIID_STR_WEBMANUAL_DEV = 131091;    //マニュアル表示のWEB対応有無対象のデバイス名 コマンドID

            //WEBマニュアル判定用
            public const int SU_WEBMANUAL_SUPPORT = 5050;
            public const int SU_WEBMANUAL_NOT_SUPPORT = 5051;

            //マニュアルインストール有無判定用
            public const int SU_MANUAL_INSTALLED = 4730;
            public const int SU_MANUAL_NOT_INSTALLED = 4731;

            //複合機判定用
            public const int SU_DEVICE_TYPE_MFP = 4620;
            public const int SU_DEVICE_TYPE_SFS = 4621;
            public const int SU_DEVICE_TYPE_EP_MFP = 4622;

            //IS-SOHO対応判定用
            public const int SU_SOHO_NOT_SUPPORT = 5100;
            public const int SU_SOHO_ONESIDE = 5101;
            public const int SU_SOHO_SWITCH_BACK = 5102;
            public const int SU_SOHO_SAME_TIME_DUPLEX = 5103;

            //LFP対応判定用
            public const int SU_LFP_NOT_SUPPORT = 5500;
            public const int SU_LFP_TYPE0 = 5501;
            public const int SU_LFP_TYPE1 = 5502;
            /// <summary>
            /// Equals the count of LFP result codes above (5500, 5501, 5502) and, unlike them, is
            /// not a code in the 5500 range.
            /// </summary>
            public const int SU_LFP_MAX = 3;

            public static class ALMDefinitions
            {
                public const int    SULA_BOOT          = 1001;
                public const int    SULA_HELP          = 1002;
                public const int    SULA_LANG_CHANGE   = 1003;

                /// <summary>
                /// Indices follow the action codes in order, so each index equals its code minus
                /// 1001, e.g. SULA_HELP 1002 − 1001 = 1 = SULA_HELP_IDX.
                /// </summary>
                public const int    SULA_BOOT_IDX          = 0;
                public const int    SULA_HELP_IDX          = 1;
                public const int    SULA_LANG_CHANG_IDX    = 2;
            }
        }
    }
}
