// Stand-in for the licence server. The real server can't be had here, so this one refuses every
// request with a message. It never grants a licence, accepts a login or hands out a key.
using System.Collections.Generic;

namespace Syverio.LicenseServerStandIn
{
	/// <summary>
	/// What the server answers. There is no answer that grants: a refusal ends the exchange, and
	/// the other two ask the client for a login or for the choice of a licence request.
	/// </summary>
	public enum ServerAnswer
	{
		Refused = 0,
		LoginRequired,
		RequestChoiceRequired,
	}

	public class ServerRequestOffer
	{
		public string id;
		public string message;
	}

	public class ServerReply
	{
		public ServerAnswer answer = ServerAnswer.Refused;
		public string message = "";
		public IList<ServerRequestOffer> requests = new List<ServerRequestOffer>();
	}

	/// <summary>
	/// Every call is refused with the same reason; the operation name is part of the message so a
	/// caller can tell which request was refused.
	/// </summary>
	public static class LicenseServer
	{
		public const string Unreachable = "The licence server can't be reached";

		static ServerReply Refuse(string operation)
		{
			return new ServerReply()
			{
				answer = ServerAnswer.Refused,
				message = Unreachable + ": " + operation + " refused.",
			};
		}

		public static ServerReply Check(string clientVersion) => Refuse("licence check");

		public static ServerReply Login(string email, string password) => Refuse("login");

		public static ServerReply Request(string requestId) => Refuse("licence request");

		public static ServerReply Detach() => Refuse("detach");

		public static ServerReply Logout(string email, bool unlinkSubscription) => Refuse("logout");
	}
}
