/*
 * HTTP handler that hands each request to a RestfulServiceMessageRouter, which is set up with the
 * "RestfulService.Controllers" namespace from a chosen assembly. ProcessRequest asks the router to
 * run "Action", and when that returns false it runs the "error" controller's "details" action.
 * Exceptions the router raises during an action come back through OnActionException, which writes
 * an HTML fragment describing them. SetHttpResponseCode is a static helper that controllers use to
 * set the status.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Web;
using System.Web.SessionState;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Bussiness;
using System.Net;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using System.Web.UI;

using log4net;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
    /// <summary>
    /// IReadOnlySessionState gives the handler read-only access to session state.
    /// </summary>
    public class RestfulServiceBaseHandler : IHttpHandler, IReadOnlySessionState, IRequiresSessionState
    {
        private static readonly ILog log = LogManager.GetLogger(typeof (RestfulServiceBaseHandler));

        // enumeration for http code /////////////////////////////////////////////
        public enum ENUM_HTTPCODE {
            // http://blogs.msdn.com/b/youssefm/archive/2006/12/13/accept-and-content-from-java-against-asp-net.aspx
            // http://www.w3.org/Protocols/rfc2616/rfc2616-sec10.html
            OK                  = 200,
            PartialContent      = 206,
            BadRequest          = 400,
            Unauthorized        = 401, 
            InternalServerError = 500,
            NotImplemented      = 501,
            ServiceUnavailable  = 503,
            Forbidden           = 403,
            MethodNotAllowed    = 405,

        };
        ///////////////////////////////////////////////////////////////////////////
        // for update the file request
        private RestfulServiceMessageRouter m_CALLEDORMessageRouter;

        /// <summary>
        /// True lets ASP.NET reuse one handler, and so one router, for many requests; the same flag
        /// is passed to the router.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        /// <summary>
        /// Assembly.GetCallingAssembly is the assembly of the code that creates the handler, so
        /// controllers are looked up there.
        /// </summary>
        public RestfulServiceBaseHandler()
        {
            if( m_CALLEDORMessageRouter == null)
            {
                m_CALLEDORMessageRouter = new RestfulServiceMessageRouter(IsReusable);
                m_CALLEDORMessageRouter.AddNamespace( "RestfulService.Controllers", Assembly.GetCallingAssembly() );
                m_CALLEDORMessageRouter.OnActionException += OnActionException;
            }
        }

        public RestfulServiceBaseHandler( Assembly assemblyObject )
        {
            if (m_CALLEDORMessageRouter == null)
            {
                m_CALLEDORMessageRouter = new RestfulServiceMessageRouter(IsReusable);
                m_CALLEDORMessageRouter.AddNamespace( "RestfulService.Controllers", assemblyObject );
                m_CALLEDORMessageRouter.OnActionException += OnActionException;
            }
        }


        #region IHttpHandler Members

        public void ProcessRequest( HttpContext ctx )
        {

            log.DebugFormat("__{0}__", GetType().Name);
            log.DebugFormat("Incoming Request : {0}", ctx.Request.Url.ToString());
            if (!m_CALLEDORMessageRouter.InvokeAction(ctx, "Action"))
            {
                m_CALLEDORMessageRouter.InvokeAction( ctx, "error", "details", null, null );
            }
        }
        #endregion

        // Output to write when an exception occurs
        private void OnActionException( HttpContext ctx, string action, Exception ex )
        {
            Exception inner = (ex.InnerException != null) ? ex.InnerException : ex;
            StackFrame frame = new StackTrace(inner, true).GetFrame(0);
            string source;
            string fileName = frame.GetFileName();
            if (fileName == null)
                source = "Not Available";
            else
                source = String.Format("{0}, <b>Line {1}</b>", HttpUtility.HtmlEncode(System.IO.Path.GetFileName(fileName)), frame.GetFileLineNumber());

            ctx.Response.Write(String.Format("<h3>Exception was raised while calling an action</h3>" +
                "<ul><li><b>Action:</b> {0}</li><li><b>Source:</b> {1}</li><li><b>Message:</b> <span style=\"color:Red;\">{2}</span></li></ul>",
                HttpUtility.HtmlEncode(action), source, HttpUtility.HtmlEncode(inner.Message)));
        }

        /// <summary>
        /// Enum.ToObject does not reject undefined numbers: 299 becomes status 299 with description
        /// "299", while 404 gets "NotFound". The StatusCode setter throws when headers were already
        /// sent; that exception is logged and rethrown.
        /// </summary>
        public static void SetHttpResponseCode(HttpResponse response, int nHttpCode, string contentType = "text/html;charset=utf-8")
        {
            log.DebugFormat( "_{0}_: Enter function", MethodBase.GetCurrentMethod().Name );

            response.ContentType = contentType; // previous 'contentType' is "application/json;charset=utf-8"
            
            try
            {
                HttpStatusCode httpStatus = (HttpStatusCode)Enum.ToObject( typeof(HttpStatusCode), nHttpCode );
                response.StatusCode        = (int)httpStatus;
                response.StatusDescription = httpStatus.ToString();
            }
            catch(Exception ex)
            {
                log.ErrorFormat("_{0}_: Exception = {1}", MethodBase.GetCurrentMethod().Name, ex.ToString() );
                throw;
            }
        }
    }
}
