/*
 * Main window that keeps the device list, shows it in LV_DeviceList and passes the selected device
 * to the AI box setup view and the device editor. The list is read from DeviceList.json beside the
 * executable once, at start. It is rewritten in full after every add, delete or edit, which also
 * refreshes the view. The editor window is created on demand, one at a time. SendClose with
 * DEVICE_EDITOR drops the reference, so the next click builds a new editor.
 */
using DeviceManager.Interface;
using DeviceManager.View;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace DeviceManager
{
    /// <summary>
    /// MainWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainWindow : Window
    {
        //  Device list, read at start and written after each change
        private readonly string m_DeviceListFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceList.json");
        /// <summary>
        /// The view is bound to this list object, which raises no change events, so changes appear
        /// only after Items.Refresh in SaveDeviceList.
        /// </summary>
        private List<LIST_DEVICEINFO> m_DeviceList = new List<LIST_DEVICEINFO>();
        private AiBoxSetUpView aiBoxSetUpView;
        private DeviceEditor deviceEditor;

        public MainWindow()
        {
            InitializeComponent();
            aiBoxSetUpView = new AiBoxSetUpView(this);
            Grid_AiBoxSetUp.Children.Add(aiBoxSetUpView);

            if (File.Exists(m_DeviceListFile))
            {
                // Deserializing replaces the list object, so ItemsSource must be set after this.
                m_DeviceList = JsonConvert.DeserializeObject<List<LIST_DEVICEINFO>>(File.ReadAllText(m_DeviceListFile));
            }
            LV_DeviceList.ItemsSource = m_DeviceList;
        }

        public string GetAccountID(LIST_DEVICEINFO deviceInfo)
        {
            return deviceInfo.ID;
        }

        public string GetAccountPass(LIST_DEVICEINFO deviceInfo)
        {
            return deviceInfo.strPasswd;
        }

        public void AddDeviceList(LIST_DEVICEINFO deviceInfo)
        {
            m_DeviceList.Add(deviceInfo);
            SaveDeviceList();
        }

        //  Removes every device with the same IP and port
        public void DelDeviceList(LIST_DEVICEINFO deviceInfo)
        {
            // Matching is by value, so the argument need not be the stored instance.
            m_DeviceList.RemoveAll(x => x.IPADDR == deviceInfo.IPADDR && x.HTTPPort == deviceInfo.HTTPPort);
            SaveDeviceList();
        }

        //  Replaces the selected device
        public void EditDeviceList(LIST_DEVICEINFO deviceInfo)
        {
            // The selected index is used directly as the list index, which relies on the view
            // showing m_DeviceList in its own order.
            int index = LV_DeviceList.SelectedIndex;
            // With nothing selected (index -1) the edit is dropped and nothing is saved.
            if (index < 0)
            {
                return;
            }

            m_DeviceList[index] = deviceInfo;
            SaveDeviceList();
            // The old item is no longer in the list, so the selection is moved to the new object;
            // SelectionChanged then passes it on to the setup view and an open editor.
            LV_DeviceList.SelectedItem = deviceInfo;
        }

        public void SendClose(Define.VIEWTYPE viewType)
        {
            if (viewType == Define.VIEWTYPE.DEVICE_EDITOR)
            {
                deviceEditor = null;
            }
        }

        private void SaveDeviceList()
        {
            // A write failure throws out of the calling add, delete or edit after the in-memory
            // list has already changed.
            File.WriteAllText(m_DeviceListFile, JsonConvert.SerializeObject(m_DeviceList, Formatting.Indented));
            LV_DeviceList.Items.Refresh();
        }

        private void Bt_DeviceEditor(object sender, RoutedEventArgs e)
        {
            // A second click only shows and activates the existing editor; SetInit is not run
            // again for the current selection.
            if (deviceEditor == null)
            {
                deviceEditor = new DeviceEditor(this);
                deviceEditor.Owner = this;
                // Null when nothing is selected.
                deviceEditor.SetInit(LV_DeviceList.SelectedItem as LIST_DEVICEINFO);
            }
            deviceEditor.Show();
            deviceEditor.Activate();
        }

        private void LV_DeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LIST_DEVICEINFO selectedDeviceinfo = LV_DeviceList.SelectedItem as LIST_DEVICEINFO;
            // This also runs when the selection is cleared, so both receivers can get null.
            aiBoxSetUpView.SetSelectedDevice(selectedDeviceinfo);
            if (deviceEditor != null)
            {
                deviceEditor.SelectItem(selectedDeviceinfo);
            }
        }
    }
}
