/*
 * Finds the installed scanners, remembers the last selected one, and starts the external scan
 * utility for it. GetDevices asks a native scan module for device names. It keeps a device only
 * when registry entries point to description files that exist, then reads the device's properties
 * through a UI controller module loaded from an install folder. The result is cached in
 * m_DeviceList and copied out on later calls. The selected device is saved to a per-user XML file,
 * and GetStoredDevice reads it back, falling back to a binary DAT file. Scan and
 * ShowPreferencesDialog start processes and report their exit through ScanUtilityProcessExited,
 * and ALMDataUpdate sends and then clears the usage counters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Win32;
using ScanUtilityLauncher.Constants;
using ScanUtilityLauncher.Loggers;
using ScanUtilityLauncher.ViewModels.Controls;

namespace ScanUtilityLauncher.Models
{
    /// <summary>
    /// No locking guards m_DeviceList or m_ALMDatas, so calls that change them are not coordinated
    /// between threads.
    /// </summary>
    public class ScanUtilityModel
    {
        /// <summary>
        /// saveFile writes this declaration at the head of the preferences XML; the null standalone
        /// value leaves that attribute out.
        /// </summary>
        private readonly XDeclaration SUL_UICOM_DECLARATION = new XDeclaration("1.0", "utf-8", null);

        #region メンバ変数

        /// <summary>
        /// Read once in the constructor; ALMDataUpdate sends counters for EP-type devices only when
        /// this is true, while IJ devices always send.
        /// </summary>
        private bool m_EPALMUseFlg;

        /// <summary>
        /// Public so that other code can raise the counts. ALMDataUpdate passes the whole array to
        /// the native counter call and then zeroes every count, so each send carries only what has
        /// built up since the last one.
        /// </summary>
        public ALMInfo[] m_ALMDatas =
        {
            new ALMInfo
            {
                countId=UicDefinitions.ALMDefinitions.SULA_BOOT,
                count=0
            },
            new ALMInfo
            {
                countId=UicDefinitions.ALMDefinitions.SULA_HELP,
                count=0
            },
            new ALMInfo
            {
                countId=UicDefinitions.ALMDefinitions.SULA_LANG_CHANGE,
                count=0
            }
        };
        
        /// <summary>
        /// Cache filled by GetDevices; once it holds entries it is not rebuilt, and later calls
        /// only copy it.
        /// </summary>
        private List<DeviceInfo> m_DeviceList = new List<DeviceInfo>();
        /// <summary>
        /// Passed as the -f argument of the launch command lines, and to the usage-count
        /// initialization together with its length.
        /// </summary>
        private string m_appName = string.Empty;
        #endregion

        #region コンストラクタ
        public ScanUtilityModel(string appName)
        {
            m_appName = appName;
            // A missing registry value or a failed read is logged inside the helper and yields
            // false, so construction goes on.
            m_EPALMUseFlg = this.GetEPAlmUseFlgFromReg();
        }
        #endregion

        #region プロパティ
        /// <summary>
        /// Raised with a null sender and null arguments whenever a process started by Scan or
        /// ShowPreferencesDialog exits. No SynchronizingObject is set on the Process, so handlers
        /// run on a thread-pool thread.
        /// </summary>
        public EventHandler ScanUtilityProcessExited { get; set; }
        #endregion

        #region メソッド
        /// <summary>
        /// ISE.dllのデバイス一覧をList型に変換する
        /// </summary>
        /// <returns>ISEのデバイス一覧</returns>
        public EnumErrorResult GetDevices(List<DeviceInfo> deviceList)
        {
            // The result stays None unless a step fails. Out of memory maps to OutOfMemory, a
            // missing DLL or export to Configuration, and any other exception to Internal.
            // Whatever is cached is still appended to deviceList afterward, even after a failure.
            EnumErrorResult returnValue = EnumErrorResult.None;

            //引数がNullならエラー
            if (deviceList == null)
            {
                returnValue = EnumErrorResult.Other;
                return returnValue;
            }

            //初回起動時はコレクションが空
            //起動中であれば、コレクションは初期化されないので、
            //デバイスリストを取得するカウントは取得しない
            if (m_DeviceList?.Count == 0)
            {
                // The native call fills these with the address of a pointer array and its entry
                // count. They start at zero so the finally block has defined values to pass even
                // when the list was never obtained.
                IntPtr phDeviceList = IntPtr.Zero;
                UInt32 puiListSize = 0;

                try
                {
                    // Both UI controller modules are opened up front, one per install folder. Each
                    // loads only when its folder passes IsIntegratedScanUtility, and a zero
                    // ModuleHandle marks one that did not load. Leaving the using block terminates
                    // and frees them.
                    using (var uicLoad_ijep = new UICLoad(IJ_SU_PROGRAMFILES_DIR, SUL_DLLNAME_UIC))
                    using (var uicLoad_ep = new UICLoad(EP_SU_PROGRAMFILES_DIR, SUL_DLLNAME_UIC))
                    {
                        UICLoad activeUICLoad = null;

                        try
                        {
                            // GetDevices calls the scan module in this order: initialize, get
                            // list, and then, in the finally block, release list and terminate.
                            NativeMethods.SCM_InitializeScanModule(false);
                            NativeMethods.SCM_GetDeviceList(ref phDeviceList, ref puiListSize, IntPtr.Zero);


                            for (var i = 0; i < puiListSize; i++)
                            {
                                // The native list is an array of pointers, each to an ANSI
                                // device name; entries are pointer-sized, 4 bytes in a 32-bit
                                // process and 8 in a 64-bit one.
                                string deviceName = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(phDeviceList, i * IntPtr.Size));
                                DeviceInfo item = null;

                                // IJ is preferred. The EP branch is tried only when the IJ module
                                // is not loaded or the device lacks a description file in the IJ
                                // registry tree. A device matching neither branch is skipped.
                                if (uicLoad_ijep.ModuleHandle != IntPtr.Zero && isExistCaddisFiles(deviceName, true))
                                {
                                    item = new DeviceInfo()
                                    {
                                        DeviceName = deviceName,
                                        UICaddisFilePath = GetUICaddisFilePath(deviceName, true),
                                        LLDCaddisFilePath = GetLLDCaddisFilePath(deviceName, true),
                                    };
                                    // Remembered so the property queries below go to the module
                                    // whose registry tree described this device.
                                    activeUICLoad = uicLoad_ijep;
                                }
                                else if (uicLoad_ep.ModuleHandle != IntPtr.Zero && isExistCaddisFiles(deviceName))
                                {
                                    item = new DeviceInfo()
                                    {
                                        DeviceName = deviceName,
                                        UICaddisFilePath = GetUICaddisFilePath(deviceName),
                                        LLDCaddisFilePath = GetLLDCaddisFilePath(deviceName),
                                    };
                                    activeUICLoad = uicLoad_ep;
                                }

                                if (item != null)
                                {
                                    UInt32 buttonInfoSize = 0;
                                    ButtonInfo[] buttonInfo;
                                    // Each step gates the next. If Initialize or
                                    // SetDeviceInformation fails, the item keeps its default
                                    // properties but is still added to the cache.
                                    if (activeUICLoad.Initialize())
                                    {
                                        if (activeUICLoad.SetDeviceInformation(item.LLDCaddisFilePath, item.UICaddisFilePath))
                                        {
                                            item.DeviceType = activeUICLoad.GetValue((int)ScanUtility_SfpSpecifiedBasic.SSB_SCANNER_TYPE);
                                            item.Soho = activeUICLoad.GetValue((int)ScanUtility_SfpSpecifiedLLD.SSL_SUPPORT_SOHO);
                                            item.Lfp = activeUICLoad.GetValue((int)ScanUtility_SfpSpecifiedLLD.SSL_SUPPORT_LFP);
                                            item.LLDYear = activeUICLoad.GetValue((int)ScanUtility_SfpSpecifiedLLD.SSL_LLD_YEAR);

                                            item.WebManual = activeUICLoad.GetValue((int)ScanUtility_SfpSpecifiedLLD.SSL_MANUAL_RELEASE_NUMBER);
                                            // A device with web manual support counts as installed
                                            // without checking the registry.
                                            if (item.WebManual == UicDefinitions.SU_WEBMANUAL_SUPPORT)
                                            {
                                                item.ManualInstall = UicDefinitions.SU_MANUAL_INSTALLED;
                                            }
                                            else
                                            {
                                                //同梱マニュアルが実はないので判定無効
                                                string manualPath = @"SOFTWARE\Selnevel\Easy Guide Viewer\" + getManualName(deviceName);
                                                // Opening the key read-only only tests whether it
                                                // exists. The key name comes from getManualName, and
                                                // the key is closed at once.
                                                var ManualRegKey = Registry.LocalMachine.OpenSubKey(manualPath, false);
                                                if (ManualRegKey != null)
                                                {
                                                    item.ManualInstall = UicDefinitions.SU_MANUAL_INSTALLED;
                                                    ManualRegKey.Close();
                                                }
                                                else
                                                {
                                                    item.ManualInstall = UicDefinitions.SU_MANUAL_NOT_INSTALLED;
                                                }
                                            }

                                            // GetString returns a pointer to native UTF-16 text,
                                            // which is copied here into managed strings.
                                            item.WebManualDev = Marshal.PtrToStringUni(activeUICLoad.GetString((int)ScanUtility_SfpSpecifiedLLD.SSLS_MANUAL_URL_DEVELOP));
                                            item.WebManualTyp = Marshal.PtrToStringUni(activeUICLoad.GetString((int)ScanUtility_SfpSpecifiedLLD.SSLS_MANUAL_URL_TYPE));
                                            // The buttons are read in two steps. The first call
                                            // gets the count, then an array of that size is passed
                                            // for the native side to fill, with the size passed by
                                            // reference both times.
                                            if (activeUICLoad.GetFunctionButtonCount(ref buttonInfoSize))
                                            {
                                                buttonInfo = new ButtonInfo[buttonInfoSize];
                                                if (activeUICLoad.GetFunctionButton(buttonInfo, ref buttonInfoSize))
                                                {
                                                    foreach (var button in buttonInfo)
                                                    {
                                                        // Each control id maps to whether its button is
                                                        // shown; any visible value other than INVISIBLE
                                                        // counts as shown.
                                                        item.ButtonInfo.Add(button.controlId, button.visible != (int)ScanUtility_BUTTON_VISIBLE.INVISIBLE);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    m_DeviceList.Add(item);
                                }
                                // The cache is re-sorted by DeviceName after each listed name,
                                // using culture-sensitive string.Compare.
                                m_DeviceList.Sort(delegate (DeviceInfo a, DeviceInfo b)
                                {
                                    return string.Compare(a.DeviceName, b.DeviceName);
                                });
                            }
                        }
                        catch (OutOfMemoryException ex)
                        {
                            Logger.WriteError(ex);
                            returnValue = EnumErrorResult.OutOfMemory;
                        }
                        catch (DllNotFoundException ex)
                        {
                            Logger.WriteError(ex);
                            returnValue = EnumErrorResult.Configuration;
                        }
                        catch (EntryPointNotFoundException ex)
                        {
                            Logger.WriteError(ex);
                            returnValue = EnumErrorResult.Configuration;
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteError(ex);
                            returnValue = EnumErrorResult.Internal;
                        }
                        finally
                        {
                            try
                            {
                                // A cleanup error replaces the result only when an earlier step
                                // already failed. After a successful listing it is only logged, so
                                // the call still returns None.
                                NativeMethods.SCM_ReleaseDeviceList(phDeviceList, puiListSize);
                                NativeMethods.SCM_TerminateScanModule();
                            }
                            catch (DllNotFoundException ex)
                            {
                                Logger.WriteError(ex);
                                if (returnValue != EnumErrorResult.None)
                                {
                                    returnValue = EnumErrorResult.Configuration;
                                }
                            }
                            catch (EntryPointNotFoundException ex)
                            {
                                Logger.WriteError(ex);
                                if (returnValue != EnumErrorResult.None)
                                {
                                    returnValue = EnumErrorResult.Configuration;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.WriteError(ex);
                                if (returnValue != EnumErrorResult.None)
                                {
                                    returnValue = EnumErrorResult.Internal;
                                }
                            }
                        }
                    }
                }
                catch (EntryPointNotFoundException ex)
                {
                    // Catches what the UICLoad constructors throw; an export missing from a loaded
                    // module becomes Configuration.
                    Logger.WriteError(ex);
                    returnValue = EnumErrorResult.Configuration;
                }
                catch (Exception ex)
                {
                    Logger.WriteError(ex);
                    returnValue = EnumErrorResult.Internal;
                }
                if (returnValue == EnumErrorResult.None)
                {
                    // A clean run that cached nothing reports NotInstalled. Because the cache is
                    // still empty, the next call enumerates again.
                    if (m_DeviceList?.Count == 0)
                    {
                        returnValue = EnumErrorResult.NotInstalled;
                    }
                }

            }

            //独立実行はファイルからの読み込みなどを行う必要がある
            m_DeviceList?.ForEach(delegate (DeviceInfo item)
            {
                // DeviceInfo is a reference type, so the caller receives the same objects the
                // cache holds and changes to them show up in later calls.
                deviceList.Add(item);
            });

            return returnValue;
        }

        /// <summary>
        /// 保存先のデバイス名を取得
        /// </summary>
        /// <returns></returns>
        public string GetStoredDevice()
        {
            // The XML file is read first. The DAT file is used only when the XML is missing or
            // unreadable, or holds no device name. An empty result means no stored device.
            string name = string.Empty;
            string subPath = SUL_PREFERENCES_DIR;

            var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            // The folder and file name constants begin with a backslash because the parts are
            // joined by concatenation, not Path.Combine.
            string filePath = appDataPath + subPath + SUL_PREFERENCES_FILENAME_XML;
            string datPath = appDataPath + subPath + SUL_PREFERENCES_FILENAME_DAT;

            if (File.Exists(filePath))
            {
                try
                {
                    // saveFile writes a document whose root is the Property element, so Elements
                    // on the document returns that root. The name is the Name attribute of its
                    // Value child, and any missing step yields null through the null-conditional
                    // chain.
                    name = XDocument.Load(filePath)?.Elements(SUL_UICOM_ELEMENT_PROPERTY)?.FirstOrDefault(
                        element =>
                            (element.Attribute(SUL_UICOM_ATTRIBUTE_NAME)?.Value == SUL_UICOM_ATTRIBUTE_NAME_DEVICENAME)
                    )?.Element(SUL_UICOM_ELEMENT_VALUE)?.Attribute(SUL_UICOM_ATTRIBUTE_NAME)?.Value;

                    if (name == null)
                    {
                        name = string.Empty;
                    }
                }
                catch (FileNotFoundException ex)
                {
                    Logger.WriteError(ex);
                }
                catch (XmlException ex)
                {
                    Logger.WriteError(ex);
                }
                catch (Exception ex)
                {
                    Logger.WriteError(ex);
                }
            }

            if (string.IsNullOrEmpty(name) && File.Exists(datPath))
            {
                try
                {

                    // The DAT file is a sequence of records. Each has a 4-byte type tag and a
                    // 4-byte length, both decoded with BitConverter, followed by that many payload
                    // bytes. Records are read in turn until the device tag appears or the file
                    // ends.
                    using (var f = new FileStream(datPath, FileMode.Open, FileAccess.Read))
                    {
                        while (f.Position < f.Length)
                        {
                            var size = new byte[4];
                            var type = new byte[4];
                            f.Read(type, 0, type.Length);
                            f.Read(size, 0, size.Length);
                            int chunkSize = BitConverter.ToInt32(size, 0);
                            int TagFlg = BitConverter.ToInt32(type, 0);
                            var chunk = new byte[chunkSize];
                            f.Read(chunk, 0, chunkSize);

                            if (TagFlg == SUL_TAG_STR_DEVICE)
                            {
                                // The payload is UTF-16LE text padded with NULs. For example, the
                                // 8 bytes holding "AB" plus two UTF-16 NULs decode to "AB\0\0" and
                                // trim to "AB".
                                name = Encoding.Unicode.GetString(chunk).TrimEnd('\0');
                                break;
                            }
                        }
                    }
                }
                catch (FileNotFoundException ex)
                {
                    Logger.WriteError(ex);
                }
                catch (Exception ex)
                {
                    Logger.WriteError(ex);
                }
            }

            return name;
        }

        /// <summary>
        /// 起動確認用のMutexオブジェクト
        /// </summary>
        /// <returns>既に起動しているかどうか</returns>
        public bool CheckMutex()
        {
            // Returns true only when both named mutexes could be taken without waiting, that is,
            // nobody else held either one at that moment. The locks are released again before
            // returning, so this only probes and holds nothing.
            var isSucceeded = true;
            Mutex mutexA = null;
            Mutex mutexB = null;
            var isLockA = false;     //Mutex.WaitOneで取得したかどうか
            var isLockB = false;     //Mutex.WaitOneで取得したかどうか

            try
            {
                mutexA = new Mutex(false, SCANUTILITY_MUTEX_NAME_A);
                mutexB = new Mutex(false, SCANUTILITY_MUTEX_NAME_B);
                // A zero timeout makes WaitOne return false at once if another owner holds the
                // mutex. Any exception, including an abandoned mutex, makes the result false.
                isLockA = mutexA.WaitOne(0, false);
                isLockB = mutexB.WaitOne(0, false);

                if (!isLockA || !isLockB)
                {
                    isSucceeded = false;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
                isSucceeded = false;
            }
            finally
            {
                if (mutexA != null)
                {
                    // ReleaseMutex is called only for a mutex this call acquired, since releasing
                    // one that is not owned throws.
                    if (isLockA)
                        mutexA.ReleaseMutex();
                    mutexA.Close();
                    mutexA = null;
                }
                if (mutexB != null)
                {
                    if (isLockB)
                        mutexB.ReleaseMutex();
                    mutexB.Close();
                    mutexB = null;
                }
            }

            return isSucceeded;
        }

        /// <summary>
        /// Saves the chosen device so that GetStoredDevice returns it next time; a null or empty
        /// name writes nothing.
        /// </summary>
        public void OnClosed(string deviceName)
        {
            saveFile(deviceName);
        }
        /// <summary>
        /// ALMデータの初期化
        /// </summary>
        public void ALMDataUpdate(DeviceComboBoxItem dcbItem)
        {
            // A null item returns at once, leaving the counters as they are.
            if (dcbItem == null)
            {
                return;
            }

            // IJ devices use the IJ install folder and always send. EP devices use the EP folder
            // and send only if the registry flag allows it.
            string ProgramPath = IJ_SU_PROGRAMFILES_DIR;
            bool bUseALM = true;
            if ((int)SFP_TYPE_ID.SFP_TYPE_EP == dcbItem.DeviceType)
            {
                ProgramPath = EP_SU_PROGRAMFILES_DIR;
                bUseALM = m_EPALMUseFlg;
            }

            if (bUseALM)
            {
                try
                {

                    var targetPath = Constants.Registries.GetAppFilePath(dcbItem.DeviceType);
                    var suVer = FileVersionInfo.GetVersionInfo(targetPath).ProductVersion;
                    int Last = suVer.LastIndexOf('.');
                    string version = suVer.Substring(0, Last).Replace(".", ",");

                    // ネットワークスキャンは名前が異なるため分割
                    var deviceName = Regex.Replace(dcbItem.DisplayName, @"_network", "", RegexOptions.IgnoreCase);

                    // Loading with ALM enabled also resolves the two counter exports. Each failed
                    // native step throws, which skips the rest, and the exception is logged below.
                    using (var uicLoad = new UICLoad(ProgramPath, SUL_DLLNAME_UIC, bUseALM))
                    {
                        if (!uicLoad.Initialize())
                        {
                            throw new Exception("UIC_Initialize() False");
                        }

                        if (!uicLoad.SetDeviceInformation(dcbItem.LLDCaddisFilePath, dcbItem.UICaddisFilePath))
                        {
                            throw new Exception("UIC_SetDeviceInformation() False");
                        }

                        if (!uicLoad.InitializeALM(deviceName, m_appName, m_appName.Length, version))
                        {
                            throw new Exception("UIC_InitializeALM() False");
                        }

                        if (!uicLoad.SetSULAALMCount(m_ALMDatas, m_ALMDatas.Length))
                        {
                            throw new Exception("UIC_SetSULAALMCount() False");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteError(ex);
                }
            }
            //カウント情報クリア
            for (var v = 0; v < m_ALMDatas.Count(); v++)
            {
                // Counters are cleared whether or not they were sent, including when sending is
                // disabled or failed, so no count carries into the next call.
                m_ALMDatas[v].count = 0;
            }
        }

        /// <summary>
        /// スキャン開始
        /// </summary>
        /// <param name="scanMode">スキャンモード</param>
        /// <param name="deviceName">デバイス名</param>
        /// <param name="deviceType">デバイスの種類</param>
        /// <returns>成功か失敗か</returns>
        public EnumErrorResult Scan(string scanMode, string deviceName, int deviceType)
        {
            // Device types other than the two IJ kinds and EP leave the argument string empty, and
            // the utility then starts with no arguments.
            EnumErrorResult ret = EnumErrorResult.None;
            string arg = string.Empty;
            if (((int)SFP_TYPE_ID.SFP_TYPE_IJ_STD).Equals(deviceType) || ((int)SFP_TYPE_ID.SFP_TYPE_IJ_NW).Equals(deviceType))
            {//ネットワーク、スタンダード
                // For example, scanMode "Auto", device "Dev" and app name "App" give -f="App"
                // -s="Auto" -d="Dev"; the EP format leaves out -f.
                arg = string.Format(IJ_SCAN_COMMAND_FORMAT, scanMode, deviceName, m_appName);
            }
            else if (((int)SFP_TYPE_ID.SFP_TYPE_EP).Equals(deviceType))
            {
                arg = string.Format(EP_SCAN_COMMAND_FORMAT, scanMode, deviceName);
            }

            // Built outside the try block, so an exception while resolving the executable path
            // reaches the caller instead of becoming an error result.
            var processStartInfo = new ProcessStartInfo(Constants.Registries.GetAppFilePath(deviceType), arg);
            try
            {
                // EnableRaisingEvents is required for Exited to fire. The Process object is not
                // kept, and the handler only forwards the exit to ScanUtilityProcessExited.
                var launcher = new Process()
                {
                    StartInfo = processStartInfo,
                    EnableRaisingEvents = true,
                };
                launcher.Exited += scanUtilityProcessExited;
                launcher.Start();
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                Logger.WriteError(ex);
                // A Win32Exception from Start, such as for an executable that cannot be found, is
                // reported as Configuration.
                ret = EnumErrorResult.Configuration;
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
                ret = EnumErrorResult.Internal;
            }

            return ret;
        }

        /// <summary>
        /// プリファレンスダイアログを表示
        /// </summary>
        /// <param name="deviceName">デバイス名</param>
        /// <param name="deviceType">デバイスの種類</param>
        public EnumErrorResult ShowPreferencesDialog(string deviceName, int deviceType)
        {
            EnumErrorResult ret = EnumErrorResult.None;

            // For example, device "Dev" and app name "App" give -f="App" -o="Preferences"
            // -d="Dev"; this format is used for every device type.
            var arg = string.Format(PREFERENCES_COMMAND_FORMAT, deviceName, m_appName);

            var processStartInfo = new ProcessStartInfo(Constants.Registries.GetAppFilePath(deviceType), arg);
            try
            {
                var launcher = new Process()
                {
                    StartInfo = processStartInfo,
                    EnableRaisingEvents = true,
                };
                launcher.Exited += scanUtilityProcessExited;
                launcher.Start();
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                Logger.WriteError(ex);
                ret = EnumErrorResult.Configuration;
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
                ret = EnumErrorResult.Internal;
            }

            return ret;
        }
        /// <summary>
        /// デバイス名を保存
        /// </summary>
        /// <param name="deviceName">デバイス名</param>
        private void saveFile(string deviceName)
        {
            // A null or empty name writes nothing, so the previously saved file stays as it is.
            if (string.IsNullOrEmpty(deviceName))
            {
                return;
            }

            string subPath = SUL_PREFERENCES_DIR;

            // The folder has to exist already (SettingCommonUserSettingPath creates it). If it
            // does not, Save throws and the error is only logged.
            var filePath =
          Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
          subPath + SUL_PREFERENCES_FILENAME_XML;

            try
            {
                var DeviceNameElement = new XElement(SUL_UICOM_ELEMENT_PROPERTY,
                  new XAttribute(SUL_UICOM_ATTRIBUTE_NAME, SUL_UICOM_ATTRIBUTE_NAME_DEVICENAME),
                    new XElement(SUL_UICOM_ELEMENT_VALUE,
                      new XAttribute(SUL_UICOM_ATTRIBUTE_NAME, deviceName)));

                // The file is overwritten with this single-element document, so any other content
                // it held is lost.
                new XDocument(SUL_UICOM_DECLARATION,
                  DeviceNameElement).Save(filePath);
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }
        }
        /// <summary>
        /// プロセスの終了通知
        /// </summary>
        /// <param name="sender">本オブジェクト</param>
        /// <param name="e">イベントargs</param>
        private void scanUtilityProcessExited(object sender, EventArgs e)
        {
            // The sender and arguments from the Process are dropped; subscribers receive null for
            // both.
            ScanUtilityProcessExited?.Invoke(null, null);
        }

        /// <summary>
        /// 各デバイス情報に指定のデバイスがあるかどうか
        /// </summary>
        /// <param name="deviceName">検索するデバイス名</param>
        /// <returns>ture:Caddisファイル、false:Caddisファイルがない</returns>
        bool isExistCaddisFiles(string deviceName, bool ijep = false)
        {
            // Both the low-level and the UI description files must exist; the second lookup runs
            // only if the first succeeds.
            if (isExistCaddisFile(deviceName, (int)SCM_CaddisMode.SCM_Lld, ijep) &&
                isExistCaddisFile(deviceName, (int)SCM_CaddisMode.SCM_User, ijep))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 指定のファイルが実際に存在しているかどうか
        /// </summary>
        /// <param name="targetDeviceName">検索するデバイス名</param>
        /// <param name="mode">モード</param>
        /// <param name="ijep">IJならtrue ならfalse</param>
        /// <returns>ファイルがあったならture なければfalse</returns>
        bool isExistCaddisFile(string targetDeviceName, int mode, bool ijep)
        {
            bool bResult = false;
            // Starts as the given name. It is replaced by a registry subkey name when a device
            // entry's ProductName matches; otherwise the stripped name itself is used as the
            // subkey name.
            string regKeyName = targetDeviceName;
            try
            {
                string SUPath = string.Empty;
                string SUProgramFiles = string.Empty;
                // ijep chooses which registry tree and which install folder are searched.
                if (ijep)
                {
                    SUPath = @"SOFTWARE\Selnevel\ScanGear\Devices";
                    SUProgramFiles = IJ_SU_PROGRAMFILES_DIR;
                }
                else
                {
                    SUPath = @"SOFTWARE\Selnevel\SateraMFP1\ScanGear\11.3\Devices";
                    SUProgramFiles = EP_SU_PROGRAMFILES_DIR;
                }

                // The "_network" suffix is removed regardless of case, so "Dev_Network" looks up
                // the same entry as "Dev".
                regKeyName = Regex.Replace(regKeyName, @"_network", "", RegexOptions.IgnoreCase);

                //スキャンユーティリティのプログラムファイルパス
                var CaddisPath = "";
                var SystemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
                var ProgramFilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), SUProgramFiles);

                //すべてのデバイス名を確認
                var DevicesKey = Registry.LocalMachine.OpenSubKey(SUPath, false);
                if (DevicesKey != null)
                {
                    List<string> subKeyNames = new List<string>(DevicesKey.GetSubKeyNames());
                    // The first subkey whose ProductName equals the stripped name wins; entries
                    // with no ProductName are skipped.
                    foreach (var key in subKeyNames)
                    {
                        var devKey = DevicesKey.OpenSubKey(key, false);
                        if (devKey != null)
                        {
                            //名前が一致していたら検索に使用
                            var prodName = (string)devKey.GetValue("ProductName");
                            if (!string.IsNullOrEmpty(prodName) && prodName == regKeyName)
                            {
                                regKeyName = key;
                                devKey.Close();
                                break;
                            }
                            devKey.Close();
                        }
                    }
                    DevicesKey.Close();
                }
                // The name is empty here only when the input was empty or was just the suffix,
                // such as "_network".
                if (string.IsNullOrEmpty(regKeyName))
                {
                    return false;
                }

                //情報を最新のものにする為設定レジストリから情報を取得
                var DeviceKey = Registry.LocalMachine.OpenSubKey(SUPath + "\\" + regKeyName, false);
                if (DeviceKey != null)
                {
                    // Low-level file paths are resolved under the system folder and UI file paths
                    // under the install folder in Program Files. An empty low-level value leaves
                    // the path empty, and the result is false.
                    if (mode == (int)SCM_CaddisMode.SCM_Lld)
                    {
                        var prop = (string)DeviceKey.GetValue("CaddisLLDPath");
                        if (!string.IsNullOrEmpty(prop))
                        {
                            CaddisPath = Path.Combine(SystemPath, prop);
                        }
                    }
                    else
                    {
                        var prop = (string)DeviceKey.GetValue("CaddisUIPath");
                        CaddisPath = Path.Combine(ProgramFilesPath, prop);
                    }

                    DeviceKey.Close();
                }

                if (!string.IsNullOrEmpty(CaddisPath))
                {
                    bResult = File.Exists(CaddisPath);
                }
                else
                {
                    bResult = false;
                }
            }
            catch (Exception e)
            {
                // Any registry, regex or path error is logged and counts as not found.
                bResult = false;
                Logger.WriteError(e);
            }

            return bResult;
        }

        /// <summary>
        /// 指定の装置のlldcaddisファイルのパスを取得
        /// </summary>
        /// <param name="targetDeviceName">検索するデバイス名</param>
        /// <param name="ijep">IJならtrue ならfalse</param>
        /// <returns>ファイルがあったならfullpath なければ""</returns>
        public string GetLLDCaddisFilePath(string targetDeviceName, bool ijep = false)
        {
            // Does the same registry lookup as isExistCaddisFile but returns the full path. The
            // result is an empty string unless that file exists.
            string filePathRet = "";
            bool isExist = false;
            string regKeyName = targetDeviceName;
            try
            {
                string SUPath = string.Empty;
                string SUProgramFiles = string.Empty;
                if (ijep)
                {
                    SUPath = @"SOFTWARE\Selnevel\ScanGear\Devices";
                    SUProgramFiles = IJ_SU_PROGRAMFILES_DIR;
                }
                else
                {
                    SUPath = @"SOFTWARE\Selnevel\SateraMFP1\ScanGear\11.3\Devices";
                    SUProgramFiles = EP_SU_PROGRAMFILES_DIR;
                }

                regKeyName = Regex.Replace(regKeyName, @"_network", "", RegexOptions.IgnoreCase);
                var SystemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);

                //全てのデバイス名を確認
                var DevicesKey = Registry.LocalMachine.OpenSubKey(SUPath, false);
                if (DevicesKey != null)
                {
                    List<string> subKeyNames = new List<string>(DevicesKey.GetSubKeyNames());
                    foreach (var key in subKeyNames)
                    {
                        var devKey = DevicesKey.OpenSubKey(key, false);
                        if (devKey != null)
                        {
                            //名前が一致していたら検索に使用
                            var prodName = (string)devKey.GetValue("ProductName");
                            if (!string.IsNullOrEmpty(prodName) && prodName == regKeyName)
                            {
                                regKeyName = key;
                                devKey.Close();
                                break;
                            }
                            devKey.Close();
                        }
                    }
                    DevicesKey.Close();
                }

                // An empty key name skips the lookup, and the method returns an empty string.
                if (!string.IsNullOrEmpty(regKeyName))
                {
                    var DeviceKey = Registry.LocalMachine.OpenSubKey(SUPath + "\\" + regKeyName, false);
                    if (DeviceKey != null)
                    {
                        var prop = (string)DeviceKey.GetValue("CaddisLLDPath");
                        if (!string.IsNullOrEmpty(prop))
                        {
                            // CaddisLLDPath is taken relative to the system folder; if the value
                            // is already rooted, Path.Combine returns it unchanged.
                            filePathRet = Path.Combine(SystemPath, prop);
                        }

                        if (!string.IsNullOrEmpty(filePathRet))
                        {
                            isExist = File.Exists(filePathRet);
                        }

                        DeviceKey.Close();
                    }
                }
            }
            catch (Exception e)
            {
                isExist = false;
                Logger.WriteError(e);
            }

            if (!isExist)
            {
                return "";
            }

            return filePathRet;
        }

        /// <summary>
        /// 指定の装置のUCaddisファイルのパスを取得
        /// </summary>
        /// <param name="targetDeviceName">検索するデバイス名</param>
        /// <param name="ijep">IJならtrue ならfalse</param>
        /// <returns>ファイルがあったならfullpath なければ""</returns>
        public string GetUICaddisFilePath(string targetDeviceName, bool ijep = false)
        {
            // Mirrors GetLLDCaddisFilePath, but reads CaddisUIPath and resolves it under the
            // chosen install folder in Program Files.
            string filePathRet = "";
            bool isExist = false;
            string regKeyName = targetDeviceName;
            try
            {
                string SUPath = string.Empty;
                string SUProgramFiles = string.Empty;
                if (ijep)
                {
                    SUPath = @"SOFTWARE\Selnevel\ScanGear\Devices";
                    SUProgramFiles = IJ_SU_PROGRAMFILES_DIR;
                }
                else
                {
                    SUPath = @"SOFTWARE\Selnevel\SateraMFP1\ScanGear\11.3\Devices";
                    SUProgramFiles = EP_SU_PROGRAMFILES_DIR;
                }

                regKeyName = Regex.Replace(regKeyName, @"_network", "", RegexOptions.IgnoreCase);
                var ProgramFilesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), SUProgramFiles);

                //全てのデバイス名を確認
                var DevicesKey = Registry.LocalMachine.OpenSubKey(SUPath, false);
                if (DevicesKey != null)
                {
                    List<string> subKeyNames = new List<string>(DevicesKey.GetSubKeyNames());
                    foreach (var key in subKeyNames)
                    {
                        var devKey = DevicesKey.OpenSubKey(key, false);
                        if (devKey != null)
                        {
                            //名前が一致していたら検索に使用
                            var prodName = (string)devKey.GetValue("ProductName");
                            if (!string.IsNullOrEmpty(prodName) && prodName == regKeyName)
                            {
                                regKeyName = key;
                                devKey.Close();
                                break;
                            }
                            devKey.Close();
                        }
                    }
                    DevicesKey.Close();
                }

                if (string.IsNullOrEmpty(regKeyName))
                {
                    return "";
                }

                var DeviceKey = Registry.LocalMachine.OpenSubKey(SUPath + "\\" + regKeyName, false);
                if (DeviceKey != null)
                {
                    var prop = (string)DeviceKey.GetValue("CaddisUIPath");
                    filePathRet = Path.Combine(ProgramFilesPath, prop);

                    if (!string.IsNullOrEmpty(filePathRet))
                    {
                        isExist = File.Exists(filePathRet);
                    }

                    DeviceKey.Close();
                }


            }
            catch (Exception e)
            {
                isExist = false;
                Logger.WriteError(e);
            }

            if (!isExist)
            {
                return "";
            }

            return filePathRet;
        }

        //CaddisUIからマニュアルインストールしているか参照する際のキー名
        public string getManualName(string deviceName)
        {
            // The " Network" text is removed and " Printer" is appended unless the name contains
            // the scanner-line prefix tested below. For example, "Model Network" becomes "Model
            // Printer". One scanner model is renamed to its key spelling.
            string name = deviceName.Replace(" Network", "");

            //キーの名前を調整
            if (!name.Contains("CanoScan"))
            {
                name += " Printer";
            }
            else if (name.Equals("CanoScan 9000F Mark II"))
            {
                name = "CanoScan 9000F II";
            }

            return name;
        }

        /// <summary>
        /// コモンユーザー設定フォルディングパス指定
        /// </summary>
        public void SettingCommonUserSettingPath()
        {
            try
            {
                // Creates the per-user preferences folder, including any missing parent folders;
                // failures are logged, not rethrown.
                var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

                appDataPath += SUL_PREFERENCES_DIR;

                if (!Directory.Exists(appDataPath))
                {
                    Directory.CreateDirectory(appDataPath);
                }
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
            }
        }

        /// <summary>
        /// コモンユーザー設定ディレクトリを削除
        /// </summary>
        public void DeleteCommonUserSettingDirectory()
        {
            // Removes the folder that saveFile and GetStoredDevice use, together with its
            // contents.
            var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            appDataPath += SUL_PREFERENCES_DIR;
            DeleteDirectory(appDataPath);
        }

        /// <summary>
        /// ディレクトリを強制的に削除
        /// </summary>
        /// <param name="targetDirectoryPath">削除対象</param>
        private void DeleteDirectory(string targetDirectoryPath)
        {
            try
            {

                if (!Directory.Exists(targetDirectoryPath))
                {
                    return;
                }

                // Files are deleted first, with their attributes reset to Normal so read-only
                // files can be removed.
                string[] filePaths = Directory.GetFiles(targetDirectoryPath);
                foreach (string filePath in filePaths)
                {
                    File.SetAttributes(filePath, FileAttributes.Normal);
                    File.Delete(filePath);
                }

                string[] directoryPaths = Directory.GetDirectories(targetDirectoryPath);

                foreach (string directoryPath in directoryPaths)
                {
                    // Each recursive call catches its own errors. A failure deep in the tree is
                    // logged there, and the parent's final Directory.Delete then fails on the
                    // non-empty folder and is logged too.
                    DeleteDirectory(directoryPath);
                }

                // A non-recursive delete, used because the files and subfolders have already been
                // removed above.
                Directory.Delete(targetDirectoryPath, false);

            }
            catch (Exception e)
            {
                Logger.WriteError(e);
            }
        }

        /// <summary>
        /// レジストリからEP用ALMの使用フラグを取得
        /// </summary>
        /// <returns>ALMを使用するならtrue</returns>
        private bool GetEPAlmUseFlgFromReg()
        {
            bool isUseALM = false;
            RegistryKey regKey = null;

            try
            {
                regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Selnevel\MF Scan Utility 2", false);
                // Only a DWORD value of exactly 1 enables ALM. A missing value gives null and
                // leaves false, and any read or cast failure is logged with the same result.
                var almValue = (int?)regKey.GetValue("ALM");
                if (almValue.HasValue)
                {
                    if (almValue == 1)
                    {
                        isUseALM = true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteError(e);
            }
            finally
            {
                if (regKey != null)
                {
                    regKey.Close();
                }
            }

            return isUseALM;
        }
        #endregion

        #region 定数
        /// <summary>
        /// スキャニングモジュールのDLL名（UIC.DLLが使用する遅延ロードのモジュールが対象）
        /// </summary>
        const string SUL_DLLNAME_ISE = "ISE.dll";

        /// <summary>
        /// スキャニングモジュールのDLL名（GUIの表示制御を行うモジュールが対象）
        /// </summary>
        const string SUL_DLLNAME_UIC = "UIC.dll";

        /// <summary>
        /// スキャンユーティリティパスコマンド（EP）
        /// </summary>
        const string EP_SCAN_COMMAND_FORMAT = "-s=\"{0}\" -d=\"{1}\"";

        /// <summary>
        /// スキャンユーティリティパスコマンド（IJ）
        /// </summary>
        const string IJ_SCAN_COMMAND_FORMAT = "-f=\"{2}\" -s=\"{0}\" -d=\"{1}\"";

        /// <summary>
        /// スキャンユーティリティパスコマンド
        /// </summary>
        const string PREFERENCES_COMMAND_FORMAT = "-f=\"{1}\" -o=\"Preferences\" -d=\"{0}\"";

        #region Mutex
        /// <summary>
        /// スキャニング開始禁止解除のポーリングを行うMutex名
        /// </summary>
        const string SCANUTILITY_MUTEX_NAME_A = @"jp.co.selnevel.scangear.scanutility.mutexByCat0";

        /// <summary>
        /// スキャニング中のみロックするMutex名　※スキャンスレッドで使用するためのグローバル
        /// </summary>
        const string SCANUTILITY_MUTEX_NAME_B = @"jp.co.selnevel.scangear.scanutility.mutexByCat1";
        #endregion

        #region ファイル関係
        /// <summary>
        /// スキャンユーティリティのプリファレンス保存先送信ファイルディレクトリ
        /// </summary>
        const string SUL_PREFERENCES_DIR = @"\Canon\Scan Utility";

        /// <summary>
        /// サテラ用スキャンユーティリティのインストールディレクトリ名
        /// </summary>
        const string EP_SU_PROGRAMFILES_DIR = "Selnevel\\MF Scan Utility 2";

        /// <summary>
        /// IJ用スキャンユーティリティのインストールディレクトリ名
        /// </summary>
        const string IJ_SU_PROGRAMFILES_DIR = "Selnevel\\IJ Scan Utility";

        /// <summary>
        /// スキャンユーティリティのプリファレンス保存先送信ファイル名（XMLファイル）
        /// </summary>
        const string SUL_PREFERENCES_FILENAME_XML = @"\UICOM.xml";

        /// <summary>
        /// スキャンユーティリティのプリファレンス保存先送信ファイル名（DATファイル）
        /// </summary>
        const string SUL_PREFERENCES_FILENAME_DAT = @"\UICOM.DAT";

        /// <summary>
        /// XMLファイルに生成するプロパティ要素
        /// </summary>
        const string SUL_UICOM_ELEMENT_PROPERTY = "Property";

        /// <summary>
        /// XMLファイルに生成するバリュー要素
        /// </summary>
        const string SUL_UICOM_ELEMENT_VALUE = "Value";

        /// <summary>
        /// XMLファイルに生成する属性要素
        /// </summary>
        const string SUL_UICOM_ATTRIBUTE_NAME = "Name";

        /// <summary>
        /// XMLファイルに生成する属性要素の対象属性
        /// </summary>
        const string SUL_UICOM_ATTRIBUTE_NAME_DEVICENAME = "DeviceName";

        //dat形式で保存する場合のキー
        const uint SUL_TAG_STR_DEVICE = 458752;
        #endregion

        /// <summary>
        /// The kernel32 imports load the UI controller module from a chosen path. The scan-module
        /// imports are bound by file name through the normal DLL search, and they throw
        /// DllNotFoundException or EntryPointNotFoundException on first call if they cannot be
        /// resolved.
        /// </summary>
        private static class NativeMethods
        {
            /// <summary>
            /// With BestFitMapping off and ThrowOnUnmappableChar on, an ANSI-marshalled string
            /// containing characters outside the code page throws instead of being silently
            /// replaced.
            /// </summary>
            [DllImport("kernel32", BestFitMapping = false, ThrowOnUnmappableChar = true, SetLastError = true)]
            internal static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr handle, uint dwFlags);

            [DllImport("kernel32", BestFitMapping = false, ThrowOnUnmappableChar = true, SetLastError = true)]
            internal static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

            [DllImport("kernel32", SetLastError = true)]
            internal static extern bool FreeLibrary(IntPtr hModule);

            [DllImport(SUL_DLLNAME_ISE)]
            internal static extern bool SCM_InitializeScanModule(bool bUseIHE);
            [DllImport(SUL_DLLNAME_ISE)]
            internal static extern bool SCM_TerminateScanModule();

            /// <summary>
            /// ppszDeviceList receives a pointer to an array of puiListSize pointers to ANSI names;
            /// GetDevices hands the same pointer and count back to SCM_ReleaseDeviceList.
            /// </summary>
            [DllImport(SUL_DLLNAME_ISE)]
            internal static extern bool SCM_GetDeviceList(ref IntPtr ppszDeviceList, ref UInt32 puiListSize, IntPtr hWnd);
            [DllImport(SUL_DLLNAME_ISE)]
            internal static extern bool SCM_ReleaseDeviceList(IntPtr pszDeviceList, UInt32 kuiListSize);
        }

        /// <summary>
        /// DllImportによるLoadLibrary
        /// </summary>
        private class DynamicDllLoad : IDisposable
        {
            /// <summary>
            /// Zero until Load succeeds. UICLoad passes this handle to every native export it
            /// calls.
            /// </summary>
            protected IntPtr hModule = IntPtr.Zero;

            private bool disposed=false;

            public void Load(string fullpath)
            {
                // Flags of 0 give ordinary LoadLibrary behavior. A failed load leaves the handle
                // zero and throws nothing, so callers test ModuleHandle.
                hModule = NativeMethods.LoadLibraryEx(fullpath, IntPtr.Zero, 0);
            }

            public IntPtr ModuleHandle
            {
                get
                {
                    return hModule;
                }
            }

            public T GetProcessDelegate<T>(string method) where T : class
            {
                // GetLastWin32Error is read right after the call, before other calls can overwrite
                // it; its code becomes the exception message when the export is missing.
                IntPtr methodAddress = NativeMethods.GetProcAddress(hModule, method);
                string errorCode = Marshal.GetLastWin32Error().ToString();
                if (IntPtr.Zero.Equals(methodAddress))
                {
                    throw new EntryPointNotFoundException(errorCode);
                }

                // The delegate wraps a raw address inside the module and can only be called while
                // the module stays loaded.
                return Marshal.GetDelegateForFunctionPointer(methodAddress, typeof(T)) as T;
            }

            public void Dispose()
            {
                Dispose(true);
            }

            /// <summary>
            /// FreeLibrary runs at most once. The finalizer calls this with disposing false, and
            /// Dispose(true) also suppresses finalization.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!this.disposed)
                {
                    NativeMethods.FreeLibrary(hModule);

                    disposed = true;
                    if (disposing)
                        GC.SuppressFinalize(this);
                }
            }

            ~DynamicDllLoad()
            {
                Dispose(false);
            }
        }

        /// <summary>
        /// Loads the UI controller module from an install folder and resolves its exports into
        /// delegates. It records whether Initialize succeeded so that Dispose can terminate the
        /// module before freeing it.
        /// </summary>
        private class UICLoad : DynamicDllLoad
        {
            public UICLoad(string programPath, string dllName, bool isUseALM = false)
            {
                // Folders that fail IsIntegratedScanUtility load nothing, which leaves
                // ModuleHandle zero and every delegate null.
                if (IsIntegratedScanUtility(programPath))
                {
                    string fullpath = GetSUDllFullPath(programPath, dllName);
                    this.Load(fullpath);

                    if (this.hModule != IntPtr.Zero)
                    {
                        // A missing required export throws EntryPointNotFoundException out of the
                        // constructor. The using statement then never receives the object, so the
                        // loaded library is freed only by the finalizer.
                        initialize = GetProcessDelegate<Initialize_Delegate>("UIController_Initialize");
                        terminate = GetProcessDelegate<Terminate_Delegate>("UIController_Terminate");
                        getFunctionButtonCount = GetProcessDelegate<GetFunctionButtonCount_Delegate>("UIController_GetFunctionButtonCount");
                        getFunctionButton = GetProcessDelegate<GetFunctionButton_Delegate>("UIController_GetFunctionButton");
                        getValue = GetProcessDelegate<GetValue_Delegate>("UIController_GetValue");
                        getString = GetProcessDelegate<GetString_Delegate>("UIController_GetString");
                        setDeviceInformation = GetProcessDelegate<SetDeviceInformation_Delegate>("UIController_SetDeviceInformation");
                        // The two counter exports are resolved only on request, so a module
                        // without them can still serve device listing.
                        if (isUseALM)
                        {
                            initializeALM = GetProcessDelegate<InitializeALM_Delegate>("UIController_InitializeALM");
                            setSULAALMCount = GetProcessDelegate<SetSULAALMCount_Delegate>("UIController_SetSULAALMCount");
                        }

                    }
                }
            }

            public bool Initialize()
            {
                // The handle is passed by reference so the native side can update it. Success sets
                // m_isTerminate, which makes Dispose call the terminate export.
                var returnValue = Convert.ToBoolean(initialize(ref hModule));
                if (returnValue && !m_isTerminate)
                {
                    m_isTerminate = true;
                }

                return returnValue;
            }

            public bool GetFunctionButtonCount(ref UInt32 kuiListSize)
            {
                // Native results are sbyte values, and Convert.ToBoolean turns any non-zero value
                // into true.
                return Convert.ToBoolean(getFunctionButtonCount(hModule, ref kuiListSize));
            }

            public bool GetFunctionButton([In, Out] ButtonInfo[] buttonInfo, ref UInt32 buttonInfoSize)
            {
                return Convert.ToBoolean(getFunctionButton(hModule, buttonInfo, ref buttonInfoSize));
            }

            public int GetValue(int value)
            {
                return getValue(hModule, value);
            }

            public IntPtr GetString(int value)
            {
                return getString(hModule, value);
            }

            public bool SetDeviceInformation(string lldcaddisPath, string uicaddisPath)
            {
                return Convert.ToBoolean(setDeviceInformation(hModule, lldcaddisPath, uicaddisPath));
            }

            public bool InitializeALM(string deviceName, string appName, int appNameLength, string suVersion)
            {
                return Convert.ToBoolean(initializeALM(hModule, deviceName, appName, appNameLength, suVersion));
            }

            public bool SetSULAALMCount([In] ALMInfo[] ALMInfos, int ALMInfoSize)
            {
                return Convert.ToBoolean(setSULAALMCount(hModule, ALMInfos, ALMInfoSize));
            }

            bool IsIntegratedScanUtility(string programPath)
            {
                if (EP_SU_PROGRAMFILES_DIR.Equals(programPath))
                {
                    return true;
                }
                else if (IJ_SU_PROGRAMFILES_DIR.Equals(programPath))
                {
                    var targetPath = Constants.Registries.GetAppFilePath((int)SFP_TYPE_ID.SFP_TYPE_IJ_STD);
                    if (File.Exists(targetPath))
                    {
                        string suVerSplit = FileVersionInfo.GetVersionInfo(targetPath).ProductVersion;

                        int suVer;
                        if (!string.IsNullOrEmpty(suVerSplit) &&
                            int.TryParse(suVerSplit.Substring(0, suVerSplit.IndexOf(".")), out suVer)
                            && suVer >= 2)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    return false;
                }

                return false;
            }

            /// <summary>
            /// パスの作成
            /// </summary>
            /// <returns></returns>
            string GetSUDllFullPath(string ijepProgramFilesDir, string fileName)
            {
                // Joins Program Files, the install folder and the DLL name.
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), ijepProgramFilesDir), fileName);
            }


            /// <summary>
            /// Null when no module was loaded. initializeALM and setSULAALMCount also stay null
            /// unless the constructor was asked for them.
            /// </summary>
            private Initialize_Delegate initialize;
            private Terminate_Delegate terminate;
            private GetFunctionButtonCount_Delegate getFunctionButtonCount;
            private GetFunctionButton_Delegate getFunctionButton;
            private GetValue_Delegate getValue;
            private GetString_Delegate getString;
            private SetDeviceInformation_Delegate setDeviceInformation;
            private InitializeALM_Delegate initializeALM;
            private SetSULAALMCount_Delegate setSULAALMCount;

            /// <summary>
            /// Set only after a successful Initialize; only then does Dispose call the terminate
            /// export.
            /// </summary>
            private bool m_isTerminate = false;

            protected override void Dispose(bool disposing)
            {
                // Terminate runs before base.Dispose frees the library, because the delegate
                // points into that module.
                if (m_isTerminate)
                {
                    terminate(ref hModule);
                }

                base.Dispose(disposing);
            }

            private delegate sbyte Initialize_Delegate(ref IntPtr handle);
            private delegate sbyte Terminate_Delegate(ref IntPtr handle);
            private delegate sbyte GetFunctionButtonCount_Delegate(IntPtr handle, ref UInt32 kuiListSize);
            private delegate sbyte GetFunctionButton_Delegate(IntPtr handle, [In, Out] ButtonInfo[] buttonInfo, ref UInt32 buttonInfoSize);
            private delegate int GetValue_Delegate(IntPtr handle, int value);
            private delegate IntPtr GetString_Delegate(IntPtr handle, int value);
            /// <summary>
            /// Paths and names are marshalled as UTF-16 strings.
            /// </summary>
            private delegate sbyte SetDeviceInformation_Delegate(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string lldcaddisPath, [MarshalAs(UnmanagedType.LPWStr)] string uicaddisPath);
            private delegate sbyte InitializeALM_Delegate(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string deviceName, [MarshalAs(UnmanagedType.LPWStr)] string appName, int appNameLength, [MarshalAs(UnmanagedType.LPWStr)] string uiVersion);
            /// <summary>
            /// [In] copies the counter array to native code only; changes made on the native side
            /// are not copied back.
            /// </summary>
            private delegate sbyte SetSULAALMCount_Delegate(IntPtr handle, [In] ALMInfo[] countItems, int countItemsSize);
        }
        #region MOCKアプリ用の定義
        /// <summary>
        /// ALMに渡す数値の初期化
        /// </summary>
        public struct ALMInfo
        {
            /// <summary>
            /// countId picks the counter and count is its value. The field order and 32-bit sizes
            /// make up the layout the native side reads from the array.
            /// </summary>
            public UInt32 countId;
            public UInt32 count;
        }

        public struct ButtonInfo
        {
            /// <summary>
            /// Filled by GetFunctionButton. visible is compared with
            /// ScanUtility_BUTTON_VISIBLE.INVISIBLE to decide whether the button is shown.
            /// </summary>
            public int controlId;
            public int visible;
        }
        #endregion
        #endregion
    }
}
