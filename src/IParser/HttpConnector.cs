/*
 * Maps each device CGI to its request path and sends one HTTP request described by an
 * HttpSenderModel, giving back the response body as text. A caller joins the path from
 * GetHttpProtocol to a scheme, address and port to form strUri, fills in the rest of the model and
 * calls HttpInterfaceRun. The request is built in a fixed order: method and timeout, then digest
 * credentials, then the optional body, and only then is the response read. Every exception becomes
 * false, with no detail kept.
 */
using DeviceManager.Model;
using System;
using System.IO;
using System.Net;

namespace DeviceManager.IParser
{
    public static class HttpConnector
    {
        //  CGI path of the device, without a leading slash
        public static string GetHttpProtocol(HTTP_GET_CGI cgi)
        {
            switch (cgi)
            {
                case HTTP_GET_CGI.SET_ADBOX_LICENSE:
                    return "api/aibox/license";
                case HTTP_GET_CGI.SET_ADBOX_LICENSE_VALIDATE:
                    return "api/aibox/license/validate";
                case HTTP_GET_CGI.SET_AIBRIDGE_LICENSE:
                    return "api/aibridge/license";
                // An enum value outside the three cases yields an empty path rather than an
                // exception.
                default:
                    return "";
            }
        }

        //  Sends the request to strUri; on a 2xx answer puts its body into strRetResult and returns true,
        //  on any failure (refused, timed out, 401, another status) returns false.
        public static bool HttpInterfaceRun(HttpSenderModel tpInfo, ref string strRetResult)
        {
            try
            {
                // A null or malformed strUri throws here, and a non-http scheme fails the cast;
                // both end in the catch as false.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(tpInfo.strUri);
                // The enum name is sent as the verb, so GET, POST and PUT must stay spelled as
                // HTTP methods.
                request.Method = tpInfo.httpType.ToString();
                request.Timeout = tpInfo.nTimeOutTime;

                if (tpInfo.httpAuth == HTTP_AUTH.DIGEST)
                {
                    // DIGEST is the enum's only and default value, so every request takes this
                    // branch. HttpWebRequest answers the device's 401 challenge with a digest
                    // built from these credentials.
                    CredentialCache credentials = new CredentialCache();
                    credentials.Add(new Uri(tpInfo.strUri), "Digest", new NetworkCredential(tpInfo.strID, tpInfo.strPasswd));
                    request.Credentials = credentials;
                }

                // With a buffer on a GET, GetRequestStream throws, and the result is false.
                if (tpInfo.bySendBuffer != null)
                {
                    if (tpInfo.httpConType == HTTP_CONTYPE.JSON)
                    {
                        request.ContentType = "application/json";
                    }
                    // Content-Length has to be set before the request stream is opened.
                    request.ContentLength = tpInfo.bySendBuffer.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(tpInfo.bySendBuffer, 0, tpInfo.bySendBuffer.Length);
                    }
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    strRetResult = reader.ReadToEnd();
                    return true;
                }
            }
            catch (Exception)
            {
                // strRetResult keeps whatever the caller passed in.
                return false;
            }
        }
    }
}
