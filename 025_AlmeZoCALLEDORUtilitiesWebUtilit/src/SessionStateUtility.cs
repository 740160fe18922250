/*
 * Keeps the OSCE server session in step with the current ASP.NET session. HandleOSCESessionState
 * posts the stored cookies, plus a session_expired cookie, to renew or close the server session.
 * HandleSessionOperationResponse then writes the resulting cookie set back under
 * Session["OSCEConnInfo"]. CheckOSCESessionIsExpired sends the cookies and reads a JSON reply,
 * treating anything except Check.Timeout == "0" as expired.
 */
using System;
using System.Net;
using System.Web;
using System.Web.SessionState;
using log4net;
using Newtonsoft.Json.Linq;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.SingleConsoleUtility
{
  public class SessionStateUtility
  {
    public static void HandleOSCESessionState(string url, CookieCollection cookies, SessionOperation sessionOpr)
    {
      m_logger.Info("HandleOSCESessionState ==>");
      m_logger.DebugFormat("URL = {0}, Session Operation is {1}", url, sessionOpr.ToString());
      // Null cookies mean no request is sent and the session entry is left untouched.
      if (cookies == null)
      {
        m_logger.Debug("OSCE authentication cookies is null, do not handle the session state!");
        return;
      }

      Uri cpiUri = new Uri(url);
      HttpWebRequest cpiRequest = (HttpWebRequest)HttpWebRequest.Create(cpiUri);
      cpiRequest.Headers = new WebHeaderCollection();
      cpiRequest.Method = "Post";

      CookieContainer cookieContainer = new CookieContainer();
      cookieContainer.Add(cpiUri, cookies);

      // Renew sends "no" and Close sends "logoff", both with path /officescan; these are the only
      // two enum values.
      switch (sessionOpr)
      {
        case SessionOperation.Renew:
          cookieContainer.Add(cpiUri, new Cookie("session_expired", "no", "/officescan"));
          break;
        case SessionOperation.Close:
          cookieContainer.Add(cpiUri, new Cookie("session_expired", "logoff", "/officescan"));
          break;
      }
      cpiRequest.CookieContainer = cookieContainer;

      cpiRequest.ContentType = "application/x-www-form-urlencoded";
      // The post has an empty body; the operation is carried entirely by the cookies.
      cpiRequest.ContentLength = 0;
     
      AsyncSessionState asyncSession = new AsyncSessionState();
      asyncSession.Request = cpiRequest;
      // The session is captured here from HttpContext.Current, so this method needs a live request
      // context.
      asyncSession.Session = HttpContext.Current.Session;

      // Waits for the response, so the session cookies are replaced while this request still
      // holds its session.
      HandleSessionOperationResponse(cpiRequest.BeginGetResponse(null, asyncSession));
      m_logger.Info("HandleOSCESessionState <==");
    }

    private static void HandleSessionOperationResponse(IAsyncResult arResult)
    {
      m_logger.Info("HandleSessionOperationResponse ==>");
      // The request and the session travel in the async state set in HandleOSCESessionState.
      AsyncSessionState asyncSession = (AsyncSessionState)arResult.AsyncState;
      // EndGetResponse rethrows any request failure here.
      try
      {
      using (WebResponse response = asyncSession.Request.EndGetResponse(arResult))
      {
        // Print cookies
        if (m_logger.IsDebugEnabled)
        {
          // The body is read only for the debug log.
          using (System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream()))
          {
            m_logger.DebugFormat("Session operation response stream is {0}", sr.ReadToEnd());
            try
            {
              if (asyncSession.Session["OSCEConnInfo"] is CookieCollection)
              {
                foreach (Cookie cookie in (CookieCollection)(asyncSession.Session["OSCEConnInfo"]))
                {
                  m_logger.DebugFormat("Session[Global.SESSION_OSCE_CONNECTION_INFORMATION] cookie name = {0}, path = {1}, domain = {2}",
                    cookie.Name, cookie.Path, cookie.Domain);
                }
              }
            }
            catch (Exception ex)
            {
              m_logger.DebugFormat("Exception: {0}", ex.ToString());
            }
          }
        }

        CookieCollection cookiesInResponse = new CookieCollection();
        // After the response, the request's CookieContainer holds the cookies that were sent
        // together with any the server set, so this collection reflects the server's latest cookie
        // state.
        foreach (Cookie cookie in asyncSession.Request.CookieContainer.GetCookies(asyncSession.Request.RequestUri))
        {
          m_logger.DebugFormat("Response cookie name = {0}, path = {1}, domain = {2}",
              cookie.Name, cookie.Path, cookie.Domain);
          cookiesInResponse.Add(cookie);
        }
        // Replaces the whole session entry rather than merging into the old collection.
        asyncSession.Session["OSCEConnInfo"] = cookiesInResponse;
      }
      }
      catch (Exception ex)
      {
        // On failure the session keeps its previous cookie collection.
        m_logger.ErrorFormat("Session operation request failed: {0}", ex.ToString());
      }
      m_logger.Info("HandleSessionOperationResponse <==");
    }

    public static bool CheckOSCESessionIsExpired(string url, CookieCollection cookies)
    {
      m_logger.Info("CheckOSCESessionIsExpired ==>");
      // Starts as expired, so every path except a parsed Timeout of "0" reports expired.
      bool isExpired = true;

      Uri cpiUri = new Uri(url);
      HttpWebRequest cpiRequest = (HttpWebRequest)HttpWebRequest.Create(cpiUri);
      cpiRequest.Headers = new WebHeaderCollection();
      if (m_logger.IsDebugEnabled)
      {
        // cookies must not be null here; the container Add below also requires it.
        foreach (Cookie cookie in cookies)
        {
          m_logger.DebugFormat("Cookie: name = {0}", cookie.Name);
        }
      }

      CookieContainer cookieContainer = new CookieContainer();
      cookieContainer.Add(cpiUri, cookies);

      cpiRequest.CookieContainer = cookieContainer;
      cpiRequest.ContentType = "application/x-www-form-urlencoded";
      cpiRequest.ContentLength = 0;

      // GetResponse throws WebException for error statuses such as 404 or 500, and that exception
      // leaves this method uncaught.
      using (HttpWebResponse response = (HttpWebResponse)cpiRequest.GetResponse())
      {
        if (response.StatusCode == HttpStatusCode.OK)
        {
          using (System.IO.StreamReader sr = new System.IO.StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
          {
            string result = sr.ReadToEnd();
            m_logger.DebugFormat("Response stream is {0}", result);
            try
            {
              // A reply that is not JSON or lacks Check/Timeout throws here; the exception is
              // caught and the result stays expired.
              if ((string)JObject.Parse(result)["Check"]["Timeout"] == "0")
              {
                isExpired = false;
                m_logger.Debug("Session of OfficeScan server is alive!");
              }
            }
            catch (Exception)
            {
              m_logger.Debug("Response content is not a JSON string!");
            }
          }
        }
        else
        {
          m_logger.ErrorFormat("OfficeScan server internal error - status code {0}", response.StatusCode.ToString());
        }
      }

      m_logger.Info("CheckOSCESessionIsExpired <==");
      return isExpired;
    }

    private static readonly ILog m_logger = LogManager.GetLogger(typeof(SessionStateUtility));
  }

  /// <summary>
  /// Selects which session_expired cookie value HandleOSCESessionState sends.
  /// </summary>
  public enum SessionOperation
  {
    Renew,
    Close
  }
}
