/*
 * HTTP handler with session-state access whose ProcessRequest produces no output.
 */
using System.Web;
using System.Web.SessionState;

using Sysazo.Core;

namespace Sysazo.Lemoon.Web
{
	public class ContentHandler : IHttpHandler, IRequiresSessionState
	{
		public bool IsReusable
		{
			get { return false; }
		}

		public void ProcessRequest(HttpContext context)
		{

		}
	}
}
