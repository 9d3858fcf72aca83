/*
 * Enums naming the device CGI paths and the method, authentication and content type of each
 * request HttpConnector sends.
 */
namespace DeviceManager.IParser
{
    //  Device CGI, see HttpConnector.GetHttpProtocol
    public enum HTTP_GET_CGI
    {
        SET_ADBOX_LICENSE,
        SET_ADBOX_LICENSE_VALIDATE,
        SET_AIBRIDGE_LICENSE
    }

    public enum HTTP_TYPE
    {
        GET,
        POST,
        PUT
    }

    public enum HTTP_AUTH
    {
        DIGEST
    }

    public enum HTTP_CONTYPE
    {
        JSON
    }
}
