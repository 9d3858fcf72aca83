/*
 * A window for entering one device's address, port, account and type and handing it to MainWindow
 * to add, delete or edit in its device list. SetInit and SelectItem fill the fields from an
 * existing entry in the same way. Each of the three buttons builds a fresh LIST_DEVICEINFO through
 * GetDeviceInfo and does nothing when that returns null. Closing the window notifies MainWindow
 * through SendClose.
 */
using DeviceManager.Interface;
using DeviceManager.Model;
using System;
using System.Configuration;
using System.Windows;

namespace DeviceManager.View
{
    /// <summary>
    /// DeviceEditor.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DeviceEditor : Window
    {
        private MainWindow mainWindow;
        public DeviceEditor(MainWindow _mainWindow)
        {
            mainWindow = _mainWindow;
            InitializeComponent();
            // HTTP and camera are preselected, so a new entry gets those values unless the user
            // changes them.
            rb_itemHTTP.IsChecked = true; // default http
            rb_DeviceType_CAMERA.IsChecked = true;
            rb_DeviceType_AIBOX.Content = ConfigurationManager.AppSettings["AIBoxName"];
        }
        /// <summary>
        /// nHttpType 0 checks the HTTP option, and any other value unchecks it. The AIBox and
        /// AIBridge types both select the single AIBox option. GetDeviceInfo maps that option back
        /// to the AIBox code only.
        /// </summary>
        public void SetInit(LIST_DEVICEINFO selectedDeviceinfo)
        {
            if (selectedDeviceinfo == null)
            {
                return;
            }

            Tv_ItemIP.Text = selectedDeviceinfo.IPADDR;
            if (selectedDeviceinfo.nHttpType == 0)
            {
                rb_itemHTTP.IsChecked = true;
            }
            else
            {
                rb_itemHTTP.IsChecked = false;
            }
            if (selectedDeviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.G_DEVICE_TYPE_CCTV)
            {
                rb_DeviceType_CAMERA.IsChecked = true;
            }
            else if (selectedDeviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.G_DEVICE_TYPE_DVR)
            {
                rb_DeviceType_DVR.IsChecked = true;
            }
            else if (selectedDeviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.G_DEVICE_TYPE_AIBOX || selectedDeviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.G_DEVICE_TYPE_AIBRIDGE)
            {
                rb_DeviceType_AIBOX.IsChecked = true;
            }

            Tv_ItemHttpPort.Text = $"{selectedDeviceinfo.HTTPPort}";
            Tv_ItemID.Text = selectedDeviceinfo.ID;
            Tv_ItemPasswd.Password = selectedDeviceinfo.strPasswd;
        }
        private void bt_ListAdd(object sender, RoutedEventArgs e)
        {
            LIST_DEVICEINFO deviceInfo = GetDeviceInfo();

            if (deviceInfo == null)
            {
                return;
            }

            mainWindow.AddDeviceList(deviceInfo);
        }

        private void bt_ListDel(object sender, RoutedEventArgs e)
        {
            LIST_DEVICEINFO deviceInfo = GetDeviceInfo();

            if (deviceInfo == null)
            {
                return;
            }

            mainWindow.DelDeviceList(deviceInfo);
        }

        private void bt_ListEdit(object sender, RoutedEventArgs e)
        {
            LIST_DEVICEINFO deviceInfo = GetDeviceInfo();

            if (deviceInfo == null)
            {
                return;
            }

            mainWindow.EditDeviceList(deviceInfo);
        }

        /// <summary>
        /// Fills the fields exactly as SetInit does. A null entry leaves the fields unchanged.
        /// </summary>
        public void SelectItem(LIST_DEVICEINFO selectedDeviceinfo)
        {
            if (selectedDeviceinfo == null)
            {
                return;
            }

            Tv_ItemIP.Text = selectedDeviceinfo.IPADDR;
            if (selectedDeviceinfo.nHttpType == 0)
            {
                rb_itemHTTP.IsChecked = true;
            }
            else
            {
                rb_itemHTTP.IsChecked = false;
            }
            if (selectedDeviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.G_DEVICE_TYPE_CCTV)
            {
                rb_DeviceType_CAMERA.IsChecked = true;
            }
            else if (selectedDeviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.G_DEVICE_TYPE_DVR)
            {
                rb_DeviceType_DVR.IsChecked = true;
            }
            else if (selectedDeviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.G_DEVICE_TYPE_AIBOX || selectedDeviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.G_DEVICE_TYPE_AIBRIDGE)
            {
                rb_DeviceType_AIBOX.IsChecked = true;
            }

            Tv_ItemHttpPort.Text = $"{selectedDeviceinfo.HTTPPort}";
            Tv_ItemID.Text = selectedDeviceinfo.ID;
            Tv_ItemPasswd.Password = selectedDeviceinfo.strPasswd;
        }

        /// <summary>
        /// Returns null, after showing a message, when the IP box is empty or the port text is not
        /// an integer. The IP is taken as typed.
        /// </summary>
        private LIST_DEVICEINFO GetDeviceInfo()
        {
            if (string.IsNullOrEmpty(Tv_ItemIP.Text))
            {
                MessageBox.Show("No IP entered.");
                return null;
            }

            LIST_DEVICEINFO deviceInfo = new LIST_DEVICEINFO();

            deviceInfo.IPADDR = Tv_ItemIP.Text;

            try
            {
                // Int32.Parse rejects "abc" with FormatException and "99999999999" with
                // OverflowException. The value is not limited to port numbers here, so "70000" is
                // accepted.
                deviceInfo.HTTPPort = Int32.Parse(Tv_ItemHttpPort.Text);
            }
            catch(Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                deviceInfo.HTTPPort = 0;
                MessageBox.Show("Please enter a Port value normally.");
                return null;
            }

            deviceInfo.ID = Tv_ItemID.Text;
            deviceInfo.strPasswd = Tv_ItemPasswd.Password;
            // The HTTP option maps to nHttpType 0 and its absence to 1, matching how SetInit reads
            // the value.
            if (rb_itemHTTP.IsChecked == true)
            {
                deviceInfo.nHttpType = 0;
            }
            else
            {
                deviceInfo.nHttpType = 1;
            }

            if (rb_DeviceType_CAMERA.IsChecked == true)
            {
                deviceInfo.mDeviceData.vend[2] = (int)DEVICE_TYPE.G_DEVICE_TYPE_CCTV;
            }
            else if (rb_DeviceType_DVR.IsChecked == true)
            {
                deviceInfo.mDeviceData.vend[2] = (int)DEVICE_TYPE.G_DEVICE_TYPE_DVR;
            }
            else if (rb_DeviceType_AIBOX.IsChecked == true)
            {
                deviceInfo.mDeviceData.vend[2] = (int)DEVICE_TYPE.G_DEVICE_TYPE_AIBOX;
            }

            return deviceInfo;
        }

        /// <summary>
        /// Tells MainWindow that this editor closed, identified by its view type.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            mainWindow.SendClose(Define.VIEWTYPE.DEVICE_EDITOR);
        }
    }
}
