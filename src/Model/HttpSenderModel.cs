/*
 * Describes one request for HttpConnector.HttpInterfaceRun: full URI, account, optional body,
 * method, content type and authentication.
 */
using DeviceManager.IParser;

namespace DeviceManager.Model
{
    //  One request to a device, run by HttpConnector.HttpInterfaceRun
    public class HttpSenderModel
    {
        public HTTP_GET_CGI type { get; set; }
        public string strUri { get; set; }
        public string strID { get; set; }
        public string strPasswd { get; set; }
        public byte[] bySendBuffer { get; set; }
        /// <summary>
        /// Left unset, these are GET, JSON and DIGEST, the first value of each enum.
        /// </summary>
        public HTTP_TYPE httpType { get; set; }
        public HTTP_CONTYPE httpConType { get; set; }
        public HTTP_AUTH httpAuth { get; set; }
        //  milliseconds
        public int nTimeOutTime { get; set; } = 10000;
    }
}
