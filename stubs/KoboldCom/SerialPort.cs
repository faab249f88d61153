// Stand-in for the serial-communication library KoboldCom, which no registry serves: its serial
// port. On these machines a COM port is the file COM<n> in the working folder, which the device
// stand-in (stubs/governor.py) links to its pty; Mono's System.IO.Ports cannot open a pty, so the
// port is read and written as a FileStream, and received on a background thread.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace KoboldCom
{
    public class SerialPortSetting
    {
        /// <summary>The COM number: 7 for "COM7".</summary>
        public int Port { get; set; }
    }

    public class SerialPort
    {
        private FileStream stream;

        internal event Action<byte[]> DataReceived;

        public bool IsOpen => stream != null;

        public bool Open(SerialPortSetting setting)
        {
            Close();
            FileStream opened;
            try
            {
                opened = new FileStream("COM" + setting.Port, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            }
            catch (IOException)
            {
                return false;
            }
            stream = opened;
            new Thread(() => Receive(opened)) { IsBackground = true }.Start();
            return true;
        }

        /// <summary>
        /// Only marks the port closed: the receive thread closes the file within 50 ms, so a
        /// receive handler may call this without waiting on itself.
        /// </summary>
        public void Close()
        {
            stream = null;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            FileStream opened = stream ?? throw new InvalidOperationException("The port is not open.");
            opened.Write(buffer, offset, count);
            opened.Flush();
        }

        private void Receive(FileStream opened)
        {
            var buffer = new byte[4096];
            var fds = new[] { new PollFd { fd = opened.SafeFileHandle.DangerousGetHandle().ToInt32(), events = POLLIN } };
            try
            {
                while (stream == opened)
                {
                    // A port that was closed (and perhaps opened again) while waiting leaves its
                    // bytes to the new reader.
                    if (poll(fds, 1, 50) <= 0 || stream != opened)
                        continue;
                    int count = opened.Read(buffer, 0, buffer.Length);
                    if (count <= 0)
                        break;
                    var chunk = new byte[count];
                    Array.Copy(buffer, chunk, count);
                    DataReceived?.Invoke(chunk);
                }
            }
            catch (IOException)
            {
                // The device went away.
            }
            finally
            {
                opened.Dispose();
            }
        }

        private const short POLLIN = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc")]
        private static extern int poll([In, Out] PollFd[] fds, uint count, int timeout);
    }
}
