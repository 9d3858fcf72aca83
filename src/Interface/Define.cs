/*
 * Shared constants: the view kind MainWindow tracks, the URL scheme for a device's nHttpType, and
 * device type codes.
 */
namespace DeviceManager.Interface
{
    public static class Define
    {
        public enum VIEWTYPE
        {
            DEVICE_EDITOR
        }

        //  nHttpType: 0 = http, otherwise https
        public static string GetHttpType(int nHttpType)
        {
            // Any nonzero value, negatives included, gives https.
            return nHttpType == 0 ? "http" : "https";
        }
    }

    //  mDeviceData.vend[2]
    public enum DEVICE_TYPE
    {
        G_DEVICE_TYPE_CCTV = 0,
        G_DEVICE_TYPE_DVR = 1,
        G_DEVICE_TYPE_AIBOX = 2,
        G_DEVICE_TYPE_AIBRIDGE = 3
    }
}
