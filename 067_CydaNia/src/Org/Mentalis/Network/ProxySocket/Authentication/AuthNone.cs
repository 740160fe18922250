/*
 * A SOCKS authentication method that does no work: Authenticate returns at once and
 * BeginAuthenticate immediately invokes its callback with null.
 */
using System.Net.Sockets;
using System.Security.Cryptography;

namespace Org.Mentalis.Network.ProxySocket.Authentication
{
	sealed class AuthNone : AuthMethod 
	{
		public AuthNone(Socket server) : base(server) {}
		public override void Authenticate() {}
		public override void BeginAuthenticate(HandShakeComplete callback) { callback(null); }
	}
}
