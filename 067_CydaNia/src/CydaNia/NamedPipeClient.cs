// NamedPipeClient: written from its caller (MATrace): connects to the log service's named pipe
// ("\\.\pipe\NAME") and sends one message (UTF-16) per client.
using System;
using System.IO.Pipes;
using System.Text;

namespace CydaNia
{
    public class NamedPipeClient
    {
        private NamedPipeClientStream pipe;

        /// <summary>True when the pipe's server is there (it is given 20 ms to answer).</summary>
        public bool Initial(string pipeName)
        {
            try
            {
                pipe = new NamedPipeClientStream(".", pipeName.Replace("\\\\.\\pipe\\", ""), PipeDirection.Out);
                pipe.Connect(20);
                return true;
            }
            catch (Exception) { pipe = null; return false; }
        }

        public void PipeSend(string message)
        {
            if (pipe == null) return;
            try { var bytes = Encoding.Unicode.GetBytes(message); pipe.Write(bytes, 0, bytes.Length); pipe.Flush(); }
            catch (Exception) { }
            finally { pipe.Dispose(); pipe = null; }
        }
    }
}
