// Stands in for Org.Mentalis.Network.ProxySocket (Mentalis ProxySocket, not served on NuGet): a Socket
// that connects through a SOCKS4, SOCKS5 (no auth or user/password) or HTTP CONNECT proxy.
// Only the members the product calls: ProxyEndPoint, ProxyUser, ProxyPass, ProxyType, Connect.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Org.Mentalis.Network.ProxySocket
{
    public delegate void HandShakeComplete(Exception error);

    public enum ProxyTypes { None, Https, Socks4, Socks5 }

    public class ProxyException : Exception { public ProxyException(string message) : base(message) { } }

    public class ProxySocket : Socket
    {
        public ProxySocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType)
            : base(addressFamily, socketType, protocolType) { ProxyUser = ""; ProxyPass = ""; }

        public IPEndPoint ProxyEndPoint { get; set; }
        public string ProxyUser { get; set; }
        public string ProxyPass { get; set; }
        public ProxyTypes ProxyType { get; set; }

        public new void Connect(EndPoint remoteEP)
        {
            if (ProxyType == ProxyTypes.None || ProxyEndPoint == null) { base.Connect(remoteEP); return; }
            var ep = (IPEndPoint)remoteEP;
            base.Connect(ProxyEndPoint);
            if (ProxyType == ProxyTypes.Socks4) Socks4(ep);
            else if (ProxyType == ProxyTypes.Socks5) Socks5(ep);
            else HttpConnect(ep);
        }

        public new void Connect(IPAddress address, int port) { Connect(new IPEndPoint(address, port)); }

        private void Socks4(IPEndPoint ep)
        {
            var user = Encoding.ASCII.GetBytes(ProxyUser ?? "");
            var req = new byte[9 + user.Length];
            req[0] = 4; req[1] = 1; req[2] = (byte)(ep.Port >> 8); req[3] = (byte)ep.Port;
            Array.Copy(ep.Address.GetAddressBytes(), 0, req, 4, 4);
            Array.Copy(user, 0, req, 8, user.Length);
            Send(req);
            if (Read(8)[1] != 90) throw new ProxyException("SOCKS4 proxy refused the connection");
        }

        private void Socks5(IPEndPoint ep)
        {
            bool auth = !string.IsNullOrEmpty(ProxyUser);
            Send(auth ? new byte[] { 5, 2, 0, 2 } : new byte[] { 5, 1, 0 });
            var method = Read(2)[1];
            if (method == 2)
            {
                byte[] u = Encoding.ASCII.GetBytes(ProxyUser ?? ""), p = Encoding.ASCII.GetBytes(ProxyPass ?? "");
                var req = new byte[3 + u.Length + p.Length];
                req[0] = 1; req[1] = (byte)u.Length; Array.Copy(u, 0, req, 2, u.Length);
                req[2 + u.Length] = (byte)p.Length; Array.Copy(p, 0, req, 3 + u.Length, p.Length);
                Send(req);
                if (Read(2)[1] != 0) throw new ProxyException("SOCKS5 proxy refused the user name or password");
            }
            else if (method != 0) throw new ProxyException("SOCKS5 proxy accepts no offered authentication method");
            var addr = ep.Address.GetAddressBytes();
            var conn = new byte[6 + addr.Length];
            conn[0] = 5; conn[1] = 1; conn[3] = (byte)(addr.Length == 4 ? 1 : 4);
            Array.Copy(addr, 0, conn, 4, addr.Length);
            conn[4 + addr.Length] = (byte)(ep.Port >> 8); conn[5 + addr.Length] = (byte)ep.Port;
            Send(conn);
            var head = Read(4);
            if (head[1] != 0) throw new ProxyException("SOCKS5 proxy refused the connection (" + head[1] + ")");
            Read(head[3] == 1 ? 6 : head[3] == 4 ? 18 : Read(1)[0] + 2);
        }

        private void HttpConnect(IPEndPoint ep)
        {
            var host = ep.AddressFamily == AddressFamily.InterNetworkV6 ? "[" + ep.Address + "]:" + ep.Port : ep.ToString();
            var msg = "CONNECT " + host + " HTTP/1.1\r\nHost: " + host + "\r\n";
            if (!string.IsNullOrEmpty(ProxyUser))
                msg += "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(ProxyUser + ":" + ProxyPass)) + "\r\n";
            Send(Encoding.ASCII.GetBytes(msg + "\r\n"));
            var reply = new StringBuilder();
            while (!reply.ToString().EndsWith("\r\n\r\n")) reply.Append((char)Read(1)[0]);
            var status = reply.ToString().Split(' ');
            if (status.Length < 2 || status[1] != "200") throw new ProxyException("HTTP proxy refused CONNECT: " + reply.ToString().Split('\r')[0]);
        }

        private byte[] Read(int count)
        {
            var buf = new byte[count];
            for (int got = 0, n; got < count; got += n)
                if ((n = Receive(buf, got, count - got, SocketFlags.None)) <= 0) throw new ProxyException("proxy closed the connection");
            return buf;
        }
    }
}
