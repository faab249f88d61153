/*
 * Decides whether a firmware file may be installed. ParseFirmwareVersion reads the version from
 * the file name. IsUpdateAllowed refuses when that version cannot be read or is newer than the
 * current major.minor.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;


namespace SummitXGOV
{
    public class FirmwareUpdateService
    {
        /*
       current_major : 0
        current_minor: 33

        _FW_V2.32_ : File 目标固件
        false/true
         */
        public static bool IsUpdateAllowed(int currentVersionMajor, int currentVersionMinor, string fileName)
        {
            // current_ 当前版本
            Version currentVersion = new Version(currentVersionMajor, currentVersionMinor);

            // target _ 目标的
            Version targetVersion = ParseFirmwareVersion(fileName);

            // 无法识别目标固件版本时，交给上层提示。
            if (targetVersion == null)
            {
                return false;
            }

            // 目标版本高于当前版本时不允许更新
            if (targetVersion > currentVersion)
            {
                // Versions compare part by part, and an unset build counts lowest. Against current
                // 0.33, target 2.32 is refused and 0.32 or 0.33 is allowed, but 0.33.1 is refused
                // as newer.
                return false;
            }
                

            return true;
        }


        public static Version ParseFirmwareVersion(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return null;
            }

            // Only the file name is searched, so "_FW_V" in a folder name is ignored.
            // "App_fw_v2.32_.bin" gives 2.32, while "_FW_V2_", which has no minor part, gives
            // null.
            string fileName = Path.GetFileName(filePath);

            // 提取 _FW_V 后面的 2.34 数值
            // 正则表达式
            Match match = Regex.Match(
                fileName,
                @"_FW_V(?<ver>\d+\.\d+(\.\d+)*)",
                RegexOptions.IgnoreCase);

            // 如果匹配并将版本字符串转换为 Version 对象，则返回转换后的版本。
            if (match.Success && Version.TryParse(match.Groups["ver"].Value, out Version version))
            {
                return version;
            }

            // 解析不成功就返回
            return null;
        }

    }
}
