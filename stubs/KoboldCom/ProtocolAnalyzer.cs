// Stand-in for the serial-communication library KoboldCom, which no registry serves: the
// analyzers that cut frames out of the received byte stream.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

[assembly: InternalsVisibleTo("Demo.Tests")]

namespace KoboldCom
{
    internal interface IAnalyzer
    {
        void Append(byte[] bytes);
    }

    public abstract class ProtocolAnalyzer<T> where T : new()
    {
        /// <summary>The whole frame, or for text the part between the two marks.</summary>
        public byte[] Raw { get; protected set; }

        public T Data { get; set; }

        public bool Valid { get; set; }

        public event Action<ProtocolAnalyzer<T>> OnDataAnalyzed;

        public abstract void Analyze();

        protected void Publish(byte[] frame)
        {
            Raw = frame;
            Data = new T();
            Valid = false;
            Analyze();
            OnDataAnalyzed?.Invoke(this);
        }

        protected static int IndexOf(List<byte> buffer, byte[] mark, int from)
        {
            for (int i = from; i + mark.Length <= buffer.Count; i++)
            {
                int j = 0;
                while (j < mark.Length && buffer[i + j] == mark[j])
                    j++;
                if (j == mark.Length)
                    return i;
            }
            return -1;
        }
    }

    /// <summary>
    /// Frames: header (Mask), command, sequence, length (LenLength bytes, low first), payload,
    /// check byte. A frame that fails CheckData is dropped; an unfinished one older than TimeOut
    /// seconds is dropped when more bytes come.
    /// </summary>
    public abstract class HexProtocolAnalyzer<T> : ProtocolAnalyzer<T>, IAnalyzer where T : new()
    {
        private readonly List<byte> buffer = new List<byte>();
        private DateTime lastReceived;

        public byte[] Mask { get; set; } = new byte[0];

        public int LenLength { get; set; } = 1;

        public int TimeOut { get; set; }

        public Func<byte[], bool> CheckData { get; set; }

        /// <summary>True when the last byte is the XOR of every byte after the header.</summary>
        protected bool XorCheck(byte[] frame)
        {
            byte check = 0;
            for (int i = Mask.Length; i < frame.Length - 1; i++)
                check ^= frame[i];
            return check == frame[frame.Length - 1];
        }

        public static string byteToHexStr(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace('-', ' ');
        }

        void IAnalyzer.Append(byte[] bytes)
        {
            if (TimeOut > 0 && DateTime.Now - lastReceived > TimeSpan.FromSeconds(TimeOut))
                buffer.Clear();
            lastReceived = DateTime.Now;
            buffer.AddRange(bytes);
            while (true)
            {
                int start = IndexOf(buffer, Mask, 0);
                if (start < 0)
                {
                    buffer.RemoveRange(0, Math.Max(0, buffer.Count - Mask.Length + 1));
                    return;
                }
                buffer.RemoveRange(0, start);
                int head = Mask.Length + 2 + LenLength;
                if (buffer.Count < head)
                    return;
                int length = 0;
                for (int i = 0; i < LenLength; i++)
                    length |= buffer[head - LenLength + i] << (8 * i);
                if (buffer.Count < head + length + 1)
                    return;
                byte[] frame = buffer.GetRange(0, head + length + 1).ToArray();
                if (CheckData != null && !CheckData(frame))
                {
                    // Not a frame after all: look for the next header.
                    buffer.RemoveRange(0, Mask.Length);
                    continue;
                }
                buffer.RemoveRange(0, frame.Length);
                Publish(frame);
            }
        }
    }

    /// <summary>Text frames: the bytes between BeginOfLine and EndOfLine are Raw.</summary>
    public abstract class TextProtocolAnalyzer<T> : ProtocolAnalyzer<T>, IAnalyzer where T : new()
    {
        private readonly List<byte> buffer = new List<byte>();

        public string BeginOfLine { get; set; }

        public string EndOfLine { get; set; }

        public Encoding Encoding { get; set; } = Encoding.ASCII;

        void IAnalyzer.Append(byte[] bytes)
        {
            byte[] begin = Encoding.GetBytes(BeginOfLine);
            byte[] end = Encoding.GetBytes(EndOfLine);
            buffer.AddRange(bytes);
            while (true)
            {
                int start = IndexOf(buffer, begin, 0);
                if (start < 0)
                {
                    buffer.RemoveRange(0, Math.Max(0, buffer.Count - begin.Length + 1));
                    return;
                }
                buffer.RemoveRange(0, start);
                int stop = IndexOf(buffer, end, begin.Length);
                if (stop < 0)
                    return;
                byte[] line = buffer.GetRange(begin.Length, stop - begin.Length).ToArray();
                buffer.RemoveRange(0, stop + end.Length);
                Publish(line);
            }
        }
    }
}
