using System;
using System.Collections.Generic;
using System.Text;

using System.Management;

using System.Runtime.InteropServices;
using System.Security;
using System.Collections;

namespace DSxbus
{
    internal class USBDeviceDetect
    {
        #region SetupAPI

        #region Const

        private const short INVALID_HANDLE_VALUE = -1;
        public const uint DIGCF_DEFAULT = 0x00000001;   // only valid with DIGCF_DEVICEINTERFACE
        public const uint DIGCF_PRESENT = 0x00000002;
        public const uint DIGCF_ALLCLASSES = 0x00000004;
        public const uint DIGCF_PROFILE = 0x00000008;
        public const uint DIGCF_DEVICEINTERFACE = 0x00000010;
        private const int MAX_DEV_LEN = 256;

        /// <summary>
        /// Used in calls to SetupDiGetDeviceRegistryProperty to retrieve the FriendlyName of a device.
        /// The FriendlyName is a composite of the property returned from the device along with finding out what COM port the device is using
        /// 检索设备的友好名称
        /// </summary>
        private const int SPDRP_FRIENDLYNAME = 12;

        private const int SPDRP_DEVICEDESC = 0;         // DeviceDesc (R/W)
        private const int SPDRP_HARDWAREID = 1;         // HardwareID (R/W)

        private const int DICS_FLAG_GLOBAL = 0x00000001;

        #endregion

        #region Exernal

        #region setupapi Functions

        [DllImport("SetupAPI.dll")]
        public static extern bool SetupDiEnumDeviceInfo(IntPtr DeviceInfoSet, uint MemberIndex, ref SP_DEVINFO_DATA DeviceInfoData);

        [DllImport("SetupAPI.dll")]
        public static extern IntPtr SetupDiGetClassDevs(
            ref Guid ClassGuid,
            uint Enumerator,
            IntPtr hwndParent,
            uint Flags);

        /// <summary>
        /// This function destroys a device information set and frees all associated memory.
        /// </summary>
        /// <param name="DeviceInfoSet">Handle to the device information set to delete</param>
        /// <returns>True if successful, false if unsuccessful</returns>
        [DllImport("SetupAPI.dll")]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        /// <summary>
        /// The SetupDiOpenDevRegKey function opens a registry key for device-specific configuration information.
        /// </summary>
        /// <param name="DeviceInfoSet">Handle to the device information set that contains the interface and its underlying device</param>
        /// <param name="DeviceInfoData">Pointer to an SP_DEVINFO_DATA structure that defines the device instance</param>
        /// <param name="Scope">One flag can be set to retrieve the information that is specific to a hardware profile. </param>
        /// <param name="HwProfile">The value specifies a hardware profile for which to retrieve device information. </param>
        /// <param name="KeyType">The type of the key to open.  We want the hardware device key as opposed to the driver key for the device</param>
        /// <param name="samDesired">Registry access. This parameter can be a combination of the following values defined in Winnt.h: KEY_QUERY_VALUE, KEY_SET_VALUE, KEY_CREATE_SUB_KEY, KEY_ENUMERATE_SUB_KEYS, KEY_NOTIFY, and KEY_CREATE_LINK.</param>
        /// <returns>If the function succeeds, the return value is a handle to the opened key. If the function fails, it returns INVALID_HANDLE_VALUE.</returns>
        [DllImport("setupapi.dll")]
        private static extern IntPtr SetupDiOpenDevRegKey(
            IntPtr DeviceInfoSet,
            ref SP_DEVINFO_DATA DeviceInfoData,
            uint Scope,
            uint HwProfile,
            uint KeyType,
            uint samDesired);

        [DllImportAttribute("setupapi.dll", EntryPoint = "SetupDiGetDeviceRegistryPropertyW")]
        private static extern bool SetupDiGetDeviceRegistryPropertyW(
            IntPtr DeviceInfoSet,
            ref SP_DEVINFO_DATA DeviceInfoData,
            uint Property,
            ref uint PropertyRegDataType,
            Byte[] PropertyBuffer,
            uint PropertyBufferSize,
            IntPtr RequiredSize);
        #endregion

        #region reg Functions
        [DllImportAttribute("ADVAPI32.dll", SetLastError = false, CharSet = CharSet.Unicode, ExactSpelling = false, BestFitMapping = false)]
        internal extern static int RegQueryValueEx(IntPtr hKey, string lpValueName, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4)]   int[] lpReserved, ref int lpType, [Out] byte[] lpData, ref int lpcbData);
        [DllImportAttribute("ADVAPI32.dll")]
        internal extern static int RegCloseKey(IntPtr handle);
        #endregion

        #endregion

        #endregion

        #region structure

        // 获取USB设备端口名
        // Locally accessible USB device port details.
        public struct PORT_INFO
        {
            public string port_name; // e.g. "COM1"
            public string description; // e.g. "Serial port"
            public string hardware_id; // e.g. "USB VID:PID=1584:0032 SNR=12430"
        }

        /// <summary>
        /// device information data structure
        /// </summary>
        public struct SP_DEVINFO_DATA
        {
            public UInt32 cbSize;
            public Guid ClassGuid;
            public UInt32 DevInst;
            public IntPtr Reserved;
        }
        #endregion

        // 获取端口名称和端口详细信息
        public static List<PORT_INFO> list_ports()
        {
            // These four class GUIDs are scanned in turn so ports registered under different
            // device classes are all found.
            Guid ManifestName = new Guid("4d36e978-e325-11ce-bfc1-08002be10318");
            Guid SerialPorts = new Guid("4d36e96d-e325-11ce-bfc1-08002be10318");
            Guid ModemPorts = new Guid("86E0D1E0-8089-11D0-9CE4-08003E301F73");
            Guid COMPorts = new Guid("2c7089aa-2e0e-11d1-b114-00c04fc2aae4");
            List<PORT_INFO> port_list = new List<PORT_INFO>();
            // List of possible find in range of serial 
            Guid[] serPortGuids = { ManifestName, SerialPorts, ModemPorts, COMPorts };
            // Each flag entry pairs with the GUID at the same index; the last two are interface
            // class GUIDs and need DIGCF_DEVICEINTERFACE to enumerate.
            uint[] devFlagsmsk = { DIGCF_PRESENT, DIGCF_PRESENT, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE }; // 0x12 = DIGCF_PRESENT | DIGCF_DEVICEINTERFACE

            // 避免相同串口被多次获取
            List<string> testArray = new List<string>();

            for (int i = 0; i < serPortGuids.Length; i++)
            {
                IntPtr hdevInfo = SetupDiGetClassDevs(ref serPortGuids[i], 0, IntPtr.Zero, devFlagsmsk[i]);
                if (hdevInfo == (IntPtr)INVALID_HANDLE_VALUE)
                {
                    // A failed lookup for any class stops the whole scan and returns only the
                    // ports found in earlier classes.
                    return port_list;
                }

                SP_DEVINFO_DATA devInfo = new SP_DEVINFO_DATA();
                // cbSize must match the native struct size or SetupDiEnumDeviceInfo fails, so it
                // is taken from Marshal.SizeOf rather than hard-coded.
                devInfo.cbSize = (UInt32)Marshal.SizeOf(new SP_DEVINFO_DATA());
                devInfo.DevInst = 0;
                devInfo.ClassGuid = Guid.Empty;
                devInfo.Reserved = IntPtr.Zero;

                // Enumeration ends when SetupDiEnumDeviceInfo returns false for the first index
                // past the last device; devInfo is refilled on each call.
                for (uint scanPorts = 0; SetupDiEnumDeviceInfo(hdevInfo, scanPorts, ref devInfo); scanPorts++)  // the deiveinfo is updated inside
                {
                    // Scope 1 is global, key type 1 is the hardware key, and 0x20019 requests read
                    // access to it; the key is closed right after PortName is read.
                    IntPtr hDeviceRegistryKey = SetupDiOpenDevRegKey(hdevInfo, ref devInfo, DICS_FLAG_GLOBAL, 0, 0x00000001, 0x20019);
                    String portName = GetStringValue(hDeviceRegistryKey, "PortName");
                    RegCloseKey(hDeviceRegistryKey);

                    if (!string.IsNullOrEmpty(portName))
                    {
                        // Parallel ports also carry a PortName value, so names containing "LPT"
                        // are skipped.
                        if (portName.Contains("LPT"))            // remove LPT mark
                        {
                            continue;
                        }
                        else
                        {
                            // The same COM port can appear under more than one class GUID;
                            // testArray keeps only the first occurrence.
                            if (testArray.IndexOf(portName) < 0)
                            {
                                // 存放串口名称
                                testArray.Add(portName);

                                byte[] desc = new byte[MAX_DEV_LEN];
                                UInt32 proterty = 0;
                                // The buffer is 256 bytes, so at most 128 UTF-16 characters; a
                                // failed read leaves a zeroed buffer that decodes to an empty
                                // string.
                                if (!SetupDiGetDeviceRegistryPropertyW(hdevInfo, ref devInfo, SPDRP_FRIENDLYNAME, ref proterty, desc, MAX_DEV_LEN, IntPtr.Zero))
                                {
                                    desc = new byte[MAX_DEV_LEN];
                                }

                                byte[] desc1 = new byte[MAX_DEV_LEN];
                                if (!SetupDiGetDeviceRegistryPropertyW(hdevInfo, ref devInfo, SPDRP_DEVICEDESC, ref proterty, desc1, MAX_DEV_LEN, IntPtr.Zero))
                                {
                                    desc1 = new byte[MAX_DEV_LEN];
                                }

                                byte[] hid = new byte[MAX_DEV_LEN];
                                // HardwareID is a multi-string; only the first entry before the
                                // first '\0' is kept.
                                if (!SetupDiGetDeviceRegistryPropertyW(hdevInfo, ref devInfo, SPDRP_HARDWAREID, ref proterty, hid, MAX_DEV_LEN, IntPtr.Zero))
                                {
                                    hid = new byte[MAX_DEV_LEN];
                                }
                                // 从 PortName = "COM_COM3\0\0" 分割字符串，添加到容器中
                                port_list.Add(new PORT_INFO()
                                {
                                    port_name = portName.Split('\0')[0],
                                    description = Encoding.Unicode.GetString(desc1).Split('\0')[0],
                                    hardware_id = Encoding.Unicode.GetString(hid).Split('\0')[0]
                                });
                            }
                        }
                    }
                }
                // The device info list is freed for each class before moving on; the early return
                // above happens before any list was obtained.
                SetupDiDestroyDeviceInfoList(hdevInfo);
            }
            return port_list;
        }

        /// <summary>
        /// Helper method to retrieve a string value for the given hkey.
        /// There are times when the registry might not be able to return this information (for example when you are trying to get a value that doesn't exist).  If this happens, we return null.
        /// </summary>
        /// <param name="hkey">Registry Key to check</param>
        /// <param name="valName">Registry value to query</param>
        /// <returns></returns>
        public static string GetStringValue(IntPtr hkey, string valName)
        {
            int outSize = 0;
            int type = 0;
            // 获取对应数据类型
            //01     REG_SZ     = 字符串
            //02     REG_EXPAND_S     = 可扩展字符串
            //03     REG_BINARY     = 二进制值
            //4     REG_DWORD     = 双字数据
            //07     REG_MULTI_SZ     = 多个字符串
            //09     REG_RESOURCE_LIST     = 设备驱动程序资源表

            // 检索HK密钥中的指定值名称和关联数据。
            if (RegQueryValueEx(hkey, valName, null, ref type, null, ref outSize) == 0 && type == 1)
            {
                // The first query only reports the size; the second fills a buffer of exactly that
                // size, and non-REG_SZ values (type 1) return null.
                byte[] b = new byte[outSize];
                RegQueryValueEx(hkey, valName, null, ref type, b, ref outSize);
                // The decoded string keeps its trailing '\0', which callers strip with
                // Split('\0').
                return Encoding.Unicode.GetString(b);      // 解码
            }
            else
            {
                return null;
            }
        }

        // GetCOMFromPIDVID
        public static string[] GetCOMFromPIDVID(int pid, int vid)
        {
            List<PORT_INFO> port_info = list_ports();

            //We need the string values so that we can check the hardware ID strings
            string pidS = pid.ToString("X4");
            string vidS = vid.ToString("X4");
            ArrayList ports = new ArrayList();

            //Loop over every port and check if the hardware ID contains the VID and PID. If so add it to the port list.
            foreach (PORT_INFO p in port_info)
            {
                // The IDs are matched with their field names, as in USB\VID_0483&PID_5750, so the
                // same digits in another field do not match.
                if (p.hardware_id.Contains("PID_" + pidS) && p.hardware_id.Contains("VID_" + vidS))
                    ports.Add(p.port_name);
            }
            return (string[])ports.ToArray(typeof(string));
        }
    }
}
