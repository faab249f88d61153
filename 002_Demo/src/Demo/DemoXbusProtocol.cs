// 本文件仅为解析器示例，提供开发者参考

using KoboldCom;
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Demo
{
    /// <summary>
    /// Holds the fields that one parsed frame fills in. ToString prints Command as two lowercase
    /// hex digits and Sn in decimal, so Command 0x1F with Sn 3 gives "1f,3".
    /// </summary>
    public  class DemoDataModel
    {
        public int Version { get; set; }
        public float Voltage { get; set; }

        public string RawStr { get; set; }

        public byte Command { get; set; }

        public byte Sn { get; set; }

        public DemoDataModel()
        {
            Version = 0;
            Voltage = 0;
            RawStr = "";
            Sn = 0;
            Command = 0;
        }

        public override string ToString()
        {
            return $"{Command.ToString("x2")},{Sn.ToString()}";
        }
    }


    public class DemoHexProtocol : HexProtocolAnalyzer<DemoDataModel>
    {

        public DemoHexProtocol()
        {
            Mask = new byte[] { 0xAA };
            TimeOut = 5;
            CheckData = XorCheck;

        }

        /// <summary>
        /// 根据自行的协议格式，定义解析的规则
        /// </summary>
        public override void Analyze()
        {
            // Raw[1] is read unconditionally, so a frame must hold at least 2 bytes, and at least
            // 5 when it starts with 0xAA. Valid is set to true either way.
            Data.Command = Raw[1];

            Data.RawStr = DemoHexProtocol.byteToHexStr(Raw);

            if (Raw[0] == 0xAA)
            {
                Data.Sn = Raw[4];
            }

            Valid = true;
        }


    }

    public class DemoTextProtocol : TextProtocolAnalyzer<int>
    {
        public DemoTextProtocol()
        {
            BeginOfLine = "^&";
            EndOfLine = "$$";
        }

        public override void Analyze()
        {
            // "Device ID:16392"
            Match match = Regex.Match(Encoding.GetString(Raw), @"\d+");
            // The first run of digits is taken, so "Device ID:16392" gives 16392. With no digits
            // Valid is left unchanged, and a run too large for an int makes Int32.Parse throw.
            if (match.Success)
            {
                Data = Int32.Parse(match.Value);
                Valid = true;
            }

        }
    }
}
