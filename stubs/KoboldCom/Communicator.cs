// Stand-in for the serial-communication library KoboldCom, which no registry serves: the
// communicator that hands every received chunk to its event and to each analyzer.
using System;
using System.Collections.Generic;
using System.Linq;

namespace KoboldCom
{
    public class Communicator
    {
        public SerialPort Com { get; }

        /// <summary>The object handed in, whose properties hold the analyzers.</summary>
        public object Analyzers { get; }

        public event Action<byte[]> OnRawDataReceived;

        public Communicator(SerialPort com, object analyzers)
        {
            Com = com;
            Analyzers = analyzers;
            List<IAnalyzer> list = analyzers.GetType().GetProperties().Select(p => p.GetValue(analyzers)).OfType<IAnalyzer>().ToList();
            com.DataReceived += bytes =>
            {
                OnRawDataReceived?.Invoke(bytes);
                foreach (IAnalyzer analyzer in list)
                    analyzer.Append(bytes);
            };
        }
    }
}
