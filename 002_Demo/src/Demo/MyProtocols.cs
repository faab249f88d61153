namespace Demo
{
    /// <summary>The analyzers that Form1 hands to its Communicator.</summary>
    public class MyProtocols
    {
        public DemoTextProtocol ProtocolText { get; } = new DemoTextProtocol();

        public DemoHexProtocol ProtocolBinary { get; } = new DemoHexProtocol();
    }
}
