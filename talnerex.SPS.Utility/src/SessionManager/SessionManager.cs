/*
 * SessionManager<H, K, V> is the per-user counterpart of the cache helpers: it keeps dictionaries
 * in the current HTTP session under a collection key and creates one on the first write. The
 * static SessionManager ends a session by abandoning it and blanking the session-id cookie. Its
 * TransferToLoginPage replaces the response with a script that calls authSessionExpired with a
 * localized message and the logon URL. Every member needs HttpContext.Current with session state
 * available.
 */
using Valnonex.Resources;
using System.Collections.Generic;
using System.Web;
namespace talnerex.SPS.Utility.SessionManager
{
  public class SessionManager<H, K, V>
    where H : IDictionary<K, V>, new()
  {
    private static readonly object _padlock = new object();

    public static V GetValue(string collectionKey, K key)
    {
      // Unlike SetValue, reads take no lock.
      H collection = (H) HttpContext.Current.Session[collectionKey];
      if (collection == null || !collection.ContainsKey(key))
        return default (V);
      return collection[key];
    }

    public static V SetValue(string collectionKey, K key, V value)
    {
      lock (SessionManager<H, K, V>._padlock)
      {
        H instance = (H) HttpContext.Current.Session[collectionKey];
        if (instance == null)
          HttpContext.Current.Session.Add(collectionKey, (instance = new H()));
        // object.Equals copes with a stored null, so a missing key or any changed value is
        // written.
        if (!instance.ContainsKey(key) || !object.Equals(instance[key], value))
          instance[key] = value;
      }
      return value;
    }

    public static bool Delete(string collectionKey, K key)
    {
      H collection = (H) HttpContext.Current.Session[collectionKey];
      lock (SessionManager<H, K, V>._padlock)
      {
        if (collection != null && collection.ContainsKey(key))
          return collection.Remove(key);
      }
      return false;
    }

    public static void Clear(string collectionKey)
    {
      HttpContext.Current.Session.Remove(collectionKey);
    }
  }
  
  public static class SessionManager
  {
    private static readonly ResHelper Resource = GRM.GetHelper(typeof (SessionManager));
    public const string SessionIdCookieName = "ASP.NET_SessionId";

    public static void InvalidateSession()
    {
      HttpContext current = HttpContext.Current;
      current.Session.Abandon();
      // An empty cookie with the session-id name overwrites the browser's copy, so the next
      // request does not send the abandoned id.
      current.Response.Cookies.Add(new HttpCookie(SessionIdCookieName, string.Empty));
    }

    public static void TransferToLoginPage()
    {
      HttpContext current = HttpContext.Current;
      current.Response.Clear();
      bool isAjaxCall = WebRequestHelper.IsAjaxCall(current);
      // The message is JavaScript-string-encoded, so quotes in the localized text cannot break the
      // single-quoted literal.
      string script = string.Format("authSessionExpired('{0}','/SPS/Logon/AuthLogon.aspx?EndSession=1');", StringHtmlEncodeExtender.JavaScriptStringEncode(Resource.GetTypeString("SessionAbsoluteTimeoutMessage"), false));
      // AJAX callers get bare script; full-page requests get it wrapped in HTML.
      if (isAjaxCall)
      {
        current.Response.Write(script);
      }
      else
      {
        // Doubled braces become literal braces in string.Format, so the script runs inside
        // $(function(){...}) once jQuery and Global.js have loaded.
        string page = "<!DOCTYPE HTML>" + "\r\n\t\t\t\t\t\t<html><head>" + "\r\n\t\t\t\t\t\t\t<script src='/SPS/_Scripts/jquery.js' type='text/javascript'></script>" + "\r\n\t\t\t\t\t\t\t<script src='/SPS/_Scripts/Global.js' type='text/javascript'></script>" + "\r\n\t\t\t\t\t\t\t<title>Loading ...</title></head>" + "\r\n\t\t\t\t\t\t<body>" + "\r\n\t\t\t\t\t\t\t<script type=\"text/javascript\" language=\"javascript\">\r\n " + "\t\t\t\t\t\t\t\t$(function(){{{0}}});" + "\r\n\t\t\t\t\t\t\t</script>" + "\r\n\t\t\t\t\t\t</body>" + "\r\n\t\t\t\t\t</html>";
        current.Response.Write(string.Format(page, script));
      }
      // End stops further processing of the request once the script has been written.
      current.Response.End();
      current.Response.Flush();
    }
  }
}
