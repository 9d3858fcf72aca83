/*
 * One saved device: address, port, scheme flag, account, MAC and vendor data. MainWindow keeps a
 * list of these as JSON.
 */
namespace DeviceManager.Interface
{
    public class LIST_DEVICEINFO
    {
        public string IPADDR { get; set; }
        public int HTTPPort { get; set; }
        public int nHttpType { get; set; }
        public string ID { get; set; }
        public string strPasswd { get; set; }
        /// <summary>
        /// Starts as empty rather than null.
        /// </summary>
        public string MACADDR { get; set; } = "";
        public DEVICE_DATA mDeviceData { get; set; } = new DEVICE_DATA();
    }

    public class DEVICE_DATA
    {
        //  vend[2]: DEVICE_TYPE
        public int[] vend { get; set; } = new int[3];
    }
}
