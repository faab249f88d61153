// Stand-in for the serial-communication library KoboldCom, which no registry serves: its serial
// port. On these machines a COM port is the file COM<n> in the working folder, which the device
// stand-in (stubs/governor.py) links to its pty; Mono's System.IO.Ports cannot open a pty, so the
// port is read and written as FileStreams, and received on a background thread.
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
        // Reading and writing get a stream each: a FileStream is not safe for a read on one thread
        // and a write on another.
        private FileStream writer;

        internal event Action<byte[]> DataReceived;

        public bool IsOpen => writer != null;

        public bool Open(SerialPortSetting setting)
        {
            Close();
            string name = "COM" + setting.Port;
            FileStream reader, opened;
            try
            {
                reader = new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
                opened = new FileStream(name, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
            }
            catch (IOException)
            {
                return false;
            }
            writer = opened;
            new Thread(() => Receive(reader, opened)) { IsBackground = true }.Start();
            return true;
        }

        /// <summary>
        /// The receive thread closes its side within 50 ms, so a receive handler may call this
        /// without waiting on itself.
        /// </summary>
        public void Close()
        {
            FileStream opened = writer;
            writer = null;
            opened?.Dispose();
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            FileStream opened = writer ?? throw new InvalidOperationException("The port is not open.");
            opened.Write(buffer, offset, count);
            opened.Flush();
        }

        private void Receive(FileStream reader, FileStream opened)
        {
            var buffer = new byte[4096];
            var fds = new[] { new PollFd { fd = reader.SafeFileHandle.DangerousGetHandle().ToInt32(), events = POLLIN } };
            try
            {
                while (writer == opened)
                {
                    // A port that was closed (and perhaps opened again) while waiting leaves its
                    // bytes to the new reader.
                    if (poll(fds, 1, 50) <= 0 || writer != opened)
                        continue;
                    int count = reader.Read(buffer, 0, buffer.Length);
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
                reader.Dispose();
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

        // count is an nfds_t, an unsigned long.
        [DllImport("libc")]
        private static extern int poll([In, Out] PollFd[] fds, ulong count, int timeout);
    }
}
