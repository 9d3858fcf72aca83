/*
 * Shows and registers licenses for the selected device, choosing between two device kinds by the
 * type code in vend[2]. SetSelectedDevice resets the controls, fetches the device's license list
 * over HTTP with digest auth and binds the parsed rows to the list view. The single-input button
 * then follows one of two paths. For AIBox, LicenseInput reads the current list, rejects a
 * duplicate key, asks the device to validate the key, writes it into a free slot and PUTs the
 * whole array back. For AIBridge, a JSON file chosen in the file dialog is loaded by LoadList and
 * uploaded base64-encoded by LicenseInputAIBridge. Both upload paths end by re-running
 * SetSelectedDevice on the UI dispatcher so the list shows the device's new state.
 */
using DeviceManager.Interface;
using DeviceManager.IParser;
using DeviceManager.Model;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace DeviceManager.View
{
    /// <summary>
    /// AiBoxSetUpView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class AiBoxSetUpView : UserControl
    {
        /// <summary>
        /// Rows bound to LV_LicenseList. SetSelectedDevice swaps in a new list after each
        /// successful fetch, so the Clear at its start only empties the list that is bound at that
        /// moment.
        /// </summary>
        List<LicenseModel> arrLicenseInfo = new List<LicenseModel>();
        private MainWindow mainWindow;
        /// <summary>
        /// Short name of the last chosen file. LicenseInputAIBridge sends it as file_name next to
        /// the uploaded data.
        /// </summary>
        private string fileName;
        /// <summary>
        /// Full path of the last chosen file. The AIBridge input checks that it contains ".json"
        /// before uploading.
        /// </summary>
        private string fileFullName;
        /// <summary>
        /// Text of the first line of the loaded .json file. It is kept only when it parses as a
        /// JSON array and is what LicenseInputAIBridge uploads.
        /// </summary>
        private string m_aibridge_license_json;
        /// <summary>
        /// Device last passed in non-null to SetSelectedDevice. The input button and both refresh
        /// callbacks read it.
        /// </summary>
        private LIST_DEVICEINFO m_selectedDeviceinfo;
        //  column 버전 License List
        Dictionary<string, List<AiboxLicenseModel>> m_LicenseList = new Dictionary<string, List<AiboxLicenseModel>>();
        /// <summary>
        /// The label takes its device name from the AIBoxName app setting. A missing key formats as
        /// an empty name after the dash.
        /// </summary>
        public AiBoxSetUpView(MainWindow _mainWindow)
        {
            this.mainWindow = _mainWindow;
            InitializeComponent();
            tb_suported_device.Text = string.Format("Supported Devices - {0}", System.Configuration.ConfigurationManager.AppSettings["AIBoxName"]);
        }

        public string GetFileName()
        {
            return fileName;
        }

        public string GetFileFullName()
        {
            return fileFullName;
        }

        /// <summary>
        /// The list is emptied and both input controls are disabled first, so a null device or an
        /// unknown type leaves the panel blank and locked. A null argument returns before
        /// m_selectedDeviceinfo is replaced, so the previous device stays stored.
        /// </summary>
        public void SetSelectedDevice(LIST_DEVICEINFO selectedDeviceinfo)
        {
            arrLicenseInfo.Clear();
            LV_LicenseList.Items.Refresh();
            Tb_AIBOX_License.IsEnabled = false;    // 라이센스 입력칸 비활성화
            FileSelectBtn.IsEnabled = false;
            if (selectedDeviceinfo == null)
            {
                return;
            }

            m_selectedDeviceinfo = selectedDeviceinfo;
            string strRetResult = "";
            
            // vend[2] holds the device type code. Only the AIBox and AIBridge codes lead to a
            // request; other types end with nothing bound.
            if (m_selectedDeviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.G_DEVICE_TYPE_AIBOX)    // 장치 타입이 AIBox일 경우
            {
                //  License 화면 초기화, 라이센스 입력칸 활성화
                Tb_AIBOX_License.IsEnabled = true;

                //  Http ADBOX Get으로 Info정보 받아옴
                string strUri = string.Format("{0}://{1}:{2}/{3}",
                Define.GetHttpType(m_selectedDeviceinfo.nHttpType), m_selectedDeviceinfo.IPADDR, m_selectedDeviceinfo.HTTPPort,
                HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_ADBOX_LICENSE));
                HttpSenderModel tpInfo = new HttpSenderModel
                {
                    type = HTTP_GET_CGI.SET_ADBOX_LICENSE,
                    strUri = strUri,
                    strID = mainWindow.GetAccountID(m_selectedDeviceinfo),
                    strPasswd = mainWindow.GetAccountPass(m_selectedDeviceinfo),
                    httpType = HTTP_TYPE.GET,
                    httpAuth = HTTP_AUTH.DIGEST,
                    nTimeOutTime = 10000
                };

                // If the request fails, the key box stays enabled but the list stays empty. A
                // reply that is not a JSON array makes JArray.Parse throw.
                if (!HttpConnector.HttpInterfaceRun(tpInfo, ref strRetResult)) // Get or Post
                {
                    return;
                }

                this.arrLicenseInfo = ParsingAIBoxLicense(strRetResult);
                LV_LicenseList.ItemsSource = arrLicenseInfo;
                return;
            }
            else if (m_selectedDeviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.G_DEVICE_TYPE_AIBRIDGE)
            {
                //  License 화면 초기화, 파일 선택 활성화
                FileSelectBtn.IsEnabled = true;

                //  Http AIBridge Get으로 Info정보 받아옴
                string strUri = string.Format("{0}://{1}:{2}/{3}",
                Define.GetHttpType(m_selectedDeviceinfo.nHttpType), m_selectedDeviceinfo.IPADDR, m_selectedDeviceinfo.HTTPPort,
                HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_AIBRIDGE_LICENSE));
                HttpSenderModel tpInfo = new HttpSenderModel
                {
                    type = HTTP_GET_CGI.SET_ADBOX_LICENSE,
                    strUri = strUri,
                    strID = mainWindow.GetAccountID(m_selectedDeviceinfo),
                    strPasswd = mainWindow.GetAccountPass(m_selectedDeviceinfo),
                    httpType = HTTP_TYPE.GET,
                    httpAuth = HTTP_AUTH.DIGEST,
                    nTimeOutTime = 10000
                };

                if (!HttpConnector.HttpInterfaceRun(tpInfo, ref strRetResult)) // Get or Post
                {
                    return;
                }

                // AIBridge replies use a different field layout, so they go through their own
                // parser.
                this.arrLicenseInfo = ParsingAIBridgeLicense(strRetResult);
                LV_LicenseList.ItemsSource = arrLicenseInfo;
                return;
            }
        }

        /// <summary>
        /// Each element must carry no, name, key and valid; if one is missing, the indexer returns
        /// null and ToObject fails. Rows with a null or empty name are dropped. LicenseInput reuses
        /// this parse for its duplicate check, so only named rows take part in it.
        /// </summary>
        private List<LicenseModel> ParsingAIBoxLicense(string strSource)
        {
            JArray jsonSettings = JArray.Parse(strSource);
            List<LicenseModel> lInfo = new List<LicenseModel>();
            
            foreach (JObject json in jsonSettings)
            {
                LicenseModel info = new LicenseModel
                {
                    No = json["no"].ToObject<int>(),
                    Name = json["name"].ToObject<string>(),
                    Key = json["key"].ToObject<string>(),
                    Valid = json["valid"].ToObject<bool>(),
                };
                
                if (!string.IsNullOrEmpty(info.Name))
                {
                    lInfo.Add(info);
                }
            }
            return lInfo;
        }

        /// <summary>
        /// No is a running index over the kept rows, not a value from the device. For sub_type
        /// values "a", "", "b", the rows get No 0 and 1. sub_type becomes Name and name becomes
        /// Key. Valid is false only for the exact state "expired"; any other state counts as valid.
        /// </summary>
        private List<LicenseModel> ParsingAIBridgeLicense(string strSource)
        {
            JArray jsonSettings = JArray.Parse(strSource);
            int index = 0;
            List<LicenseModel> lInfo = new List<LicenseModel>();
            
            foreach (JObject json in jsonSettings)
            {
                LicenseModel info = new LicenseModel
                {
                    No = index,
                    Name = json["sub_type"].ToObject<string>(),
                    Key = json["name"].ToObject<string>(),
                    Valid = (json["state"].ToObject<string>() == "expired") ? false : true
                };
                
                if (!string.IsNullOrEmpty(info.Name))
                {
                    index++;
                    lInfo.Add(info);
                }
            }
            return lInfo;
        }

        /// <summary>
        /// The filter limits the choice to .json files. If the dialog is cancelled, the previous
        /// path is kept, shown and loaded again.
        /// </summary>
        private void Bt_Aibox_FileSelect(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "AIBridge License CSV File Select";
            dlg.FileName = "";
            dlg.Filter = "AIBridge License File (*.json) | *.json; ";

            if (dlg.ShowDialog() == true)
            {
                fileName = dlg.SafeFileName;
                fileFullName = dlg.FileName;
            }
            Tb_systemDBFile.Text = fileFullName;
            LoadList(fileFullName);
        }

        //  License File을 Load하여 List에 Contain
        public void LoadList(string strfile)
        {
            if (string.IsNullOrEmpty(strfile))
            {
                return;
            }

            // The dictionary is cleared up front, so a file rejected partway through keeps the
            // groups added from the lines before the bad one.
            m_LicenseList.Clear();
            try
            {
                string strLine;

                if (strfile.Contains(".json"))
                {
                    //  Aibridge File
                    StreamReader srFile = new StreamReader(strfile, Encoding.Default);

                    // Only the first line is read, so the whole array must sit on one line. An
                    // empty file yields null, and JToken.Parse then throws into the catch below.
                    // When the file is rejected, m_aibridge_license_json keeps its earlier value.
                    strLine = srFile.ReadLine();
                    srFile.Close();

                    if (JToken.Parse(strLine) is JArray)
                    {
                        m_aibridge_license_json = strLine;
                    }
                    else
                    {
                        MessageBox.Show("This is not a License file.");
                        return;
                    }

                }
                else
                {
                    //  Aibox File
                    StreamReader srFile = new StreamReader(strfile, Encoding.Default);

                    char[] delimiterChars = { '\n', '\t', ',' };

                    while ((strLine = srFile.ReadLine()) != null)
                    {
                        Console.WriteLine(strLine);

                        //  Strin Array Parsing
                        string[] split = strLine.Split(delimiterChars);

                        AiboxLicenseModel tpModel = new AiboxLicenseModel();
                        // Every line must split into exactly five parts, and the fifth is not
                        // stored. A line such as "00:11:22:33:44:55,M1,Cam,KEY,x" passes; any
                        // other count rejects the rest of the file.
                        if (split.Length != 5)
                        {
                            srFile.Close();
                            MessageBox.Show("This is not a License file.");
                            return;
                        }
                        tpModel.strMacAddr = split[0];
                        tpModel.strModelNum = split[1];
                        tpModel.strModelName = split[2];
                        tpModel.strLicense = split[3];

                        // Colons are removed and letters lower-cased, so "AA:BB:CC:00:11:22" and
                        // "aabbcc001122" share one key. Several license lines for the same MAC
                        // collect in one list.
                        tpModel.strMacAddr = tpModel.strMacAddr.Replace(":", "").ToLower();
                        if (!m_LicenseList.ContainsKey(tpModel.strMacAddr))
                        {
                            List<AiboxLicenseModel> tpLicenseModel = new List<AiboxLicenseModel>();
                            tpLicenseModel.Add(tpModel);
                            m_LicenseList.Add(tpModel.strMacAddr, tpLicenseModel);
                        }
                        else
                        {
                            m_LicenseList[tpModel.strMacAddr].Add(tpModel);
                        }
                    }
                    srFile.Close();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// AIBox takes the key typed into the text box. AIBridge needs a .json path plus the array
        /// text that LoadList accepted. Other device types do nothing.
        /// </summary>
        private void Btn_Single_LicenseInput(object sender, RoutedEventArgs e)
        {
            if (m_selectedDeviceinfo == null)
            {
                MessageBox.Show("No item selected.");
                return;
            }

            if (m_selectedDeviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.G_DEVICE_TYPE_AIBOX)
            {
                //  Aibox
                if (string.IsNullOrEmpty(Tb_AIBOX_License.Text))
                {
                    MessageBox.Show("There is no license Key.");
                    return;
                }
                AiboxLicenseModel license = new AiboxLicenseModel();
                license.strLicense = Tb_AIBOX_License.Text;
                LicenseInput(m_selectedDeviceinfo, license);
            }
            else if (m_selectedDeviceinfo.mDeviceData.vend[2] == (int)DEVICE_TYPE.G_DEVICE_TYPE_AIBRIDGE)
            {
                //  AIBridge
                if (string.IsNullOrEmpty(fileFullName) || !fileFullName.Contains(".json") || string.IsNullOrEmpty(m_aibridge_license_json))
                {
                    MessageBox.Show("There is no registered license file.");
                    return;
                }
                LicenseInputAIBridge(m_selectedDeviceinfo, m_aibridge_license_json);
            }
        }

        private void Btn_Multi_LicenseInput(object sender, RoutedEventArgs e)
        {
            //  미사용
            return;
        }

        //  Addition String
        private bool AddJSon(JArray jarray, JObject json, string strKey)
        {
            // The validated license goes into the first slot whose key is empty; false when none
            // is empty.
            foreach (JObject data in jarray)
            {
                if (string.IsNullOrEmpty(data["key"].ToString()))
                {
                    data["info"] = json["info"];
                    data["key"] = strKey;
                    data["name"] = json["name"];
                    data["valid"] = json["valid"];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The reply must be a JSON array with one element per license. Each element has a name and
        /// a boolean state, plus error when state is false. All of them are joined into one result
        /// message.
        /// </summary>
        private void LicenseInputAIBridge(LIST_DEVICEINFO deviceInfo, string json_data)
        {
            //  File Contents to Base64
            byte[] data = new UTF8Encoding().GetBytes(json_data);

            string strRetResult = "";

            string strUri = string.Format("{0}://{1}:{2}/{3}",
                Define.GetHttpType(deviceInfo.nHttpType), deviceInfo.IPADDR, deviceInfo.HTTPPort,
                HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_AIBRIDGE_LICENSE));

            // Doubled braces produce literal braces in string.Format. The body carries the base64
            // data and the short file name.
            string strPost = string.Format("{{ \"file_data\": \"{0}\", \"file_name\": \"{1}\"}}", Convert.ToBase64String(data), fileName);
            HttpSenderModel tpInfo = new HttpSenderModel
            {
                type = HTTP_GET_CGI.SET_AIBRIDGE_LICENSE,
                strUri = strUri,
                strID = mainWindow.GetAccountID(deviceInfo),
                strPasswd = mainWindow.GetAccountPass(deviceInfo),
                bySendBuffer = Encoding.UTF8.GetBytes(strPost),
                httpType = HTTP_TYPE.POST,
                httpConType = HTTP_CONTYPE.JSON,
                httpAuth = HTTP_AUTH.DIGEST
            };

            if (!HttpConnector.HttpInterfaceRun(tpInfo, ref strRetResult)) // Get or Post
            {
                return;
            }
            
            JArray jsonSettings = JArray.Parse(strRetResult);
            //  파싱해서 적합한 데이터인지 확인해본다.
            string strParseResult = "License Upload Result \n\n";

            foreach (JObject json in jsonSettings)
            {
                string strName = json["name"].ToObject<string>();
                strParseResult += strName;
                if (json["state"].ToObject<bool>())
                {
                    strParseResult += " seccess";
                }
                else
                {
                    strParseResult += " fail \n";
                    string report_data = json["error"].ToObject<string>();
                    strParseResult += report_data;
                }

                strParseResult += "\n";
            }

            MessageBox.Show(strParseResult);

            // The refresh is queued on the dispatcher and skipped if another device, compared by
            // MAC address, was selected in the meantime.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (m_selectedDeviceinfo.MACADDR.Equals(deviceInfo.MACADDR))
                {
                    SetSelectedDevice(m_selectedDeviceinfo);
                }
            }));
        }

        /// <summary>
        /// The steps run in a fixed order, and each failure stops with a message before anything is
        /// written: read the current list, reject a key already present, POST the key for
        /// validation, place it in an empty slot, then PUT the whole array back.
        /// </summary>
        private void LicenseInput(LIST_DEVICEINFO deviceInfo, AiboxLicenseModel tpLicenseModel)
        {
            //  Input License to Device
            //  Http Post to Device
            string strRetResult = "";

            //  if exist license, 중복 확인
            string strUri = string.Format("{0}://{1}:{2}/{3}",
            Define.GetHttpType(m_selectedDeviceinfo.nHttpType), m_selectedDeviceinfo.IPADDR, m_selectedDeviceinfo.HTTPPort,
            HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_ADBOX_LICENSE));
            HttpSenderModel tpInfo = new HttpSenderModel
            {
                type = HTTP_GET_CGI.SET_ADBOX_LICENSE,
                strUri = strUri,
                strID = mainWindow.GetAccountID(m_selectedDeviceinfo),
                strPasswd = mainWindow.GetAccountPass(m_selectedDeviceinfo),
                httpType = HTTP_TYPE.GET,
                httpAuth = HTTP_AUTH.DIGEST,
                nTimeOutTime = 10000
            };

            if (!HttpConnector.HttpInterfaceRun(tpInfo, ref strRetResult)) // Get or Post
            {
                MessageBox.Show("License registration failed.");
                return;
            }

            List<LicenseModel> arrLicenseInfo = ParsingAIBoxLicense(strRetResult);
            // This is parsed before strRetResult is reused by the next request. This array is the
            // one AddJSon edits and the one sent back, so the device receives its own list with a
            // single slot filled.
            JArray inputJsonSettings = JArray.Parse(strRetResult);

            // The duplicate check compares against the Key of named rows only, and the comparison
            // is exact and case-sensitive.
            if (arrLicenseInfo.Exists(x => x.Key == tpLicenseModel.strLicense))
            {
                MessageBox.Show("This license is already registered.");
                return;
            }


            //  Post Validate

            string strPost = string.Format("{{ \"key\": \"{0}\"}}", tpLicenseModel.strLicense);

            strUri = string.Format("{0}://{1}:{2}/{3}",
                Define.GetHttpType(deviceInfo.nHttpType), deviceInfo.IPADDR, deviceInfo.HTTPPort,
                HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_ADBOX_LICENSE_VALIDATE));
            tpInfo = new HttpSenderModel
            {
                type = HTTP_GET_CGI.SET_ADBOX_LICENSE_VALIDATE,
                strUri = strUri,
                strID = mainWindow.GetAccountID(deviceInfo),
                strPasswd = mainWindow.GetAccountPass(deviceInfo),
                bySendBuffer = Encoding.UTF8.GetBytes(strPost),
                httpType = HTTP_TYPE.POST,
                httpConType = HTTP_CONTYPE.JSON,
                httpAuth = HTTP_AUTH.DIGEST
            };

            if (!HttpConnector.HttpInterfaceRun(tpInfo, ref strRetResult)) // Get or Post
            {
                MessageBox.Show("License registration failed.");
                return;
            }

            JObject jsonInfo = JObject.Parse(strRetResult);

            //  License가 Valid한지 체크
            if (jsonInfo["valid"] == null || jsonInfo["valid"].ToObject<bool>() == false)
            {
                MessageBox.Show("This license is invalid.");
                return;
            }

            //  Json Format에 맞게 Object Array 생성
            //  { "info": , "key": , "name": , "valid" }
            if (!AddJSon(inputJsonSettings, jsonInfo, tpLicenseModel.strLicense))
            {
                MessageBox.Show("License registration failed.");
                return;
            }

            strUri = string.Format("{0}://{1}:{2}/{3}",
                Define.GetHttpType(deviceInfo.nHttpType), deviceInfo.IPADDR, deviceInfo.HTTPPort,
                HttpConnector.GetHttpProtocol(HTTP_GET_CGI.SET_ADBOX_LICENSE));
            // The whole edited array, not just the new entry, is sent with PUT to the same
            // endpoint the list was read from.
            tpInfo = new HttpSenderModel
            {
                type = HTTP_GET_CGI.SET_ADBOX_LICENSE,
                strUri = strUri,
                strID = mainWindow.GetAccountID(deviceInfo),
                strPasswd = mainWindow.GetAccountPass(deviceInfo),
                bySendBuffer = Encoding.UTF8.GetBytes(inputJsonSettings.ToString()),
                httpType = HTTP_TYPE.PUT,
                httpConType = HTTP_CONTYPE.JSON,
                httpAuth = HTTP_AUTH.DIGEST
            };

            if (!HttpConnector.HttpInterfaceRun(tpInfo, ref strRetResult)) // Get or Post
            {
                MessageBox.Show("License registration failed.");
                return;
            }
            MessageBox.Show("License upload successful");

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (m_selectedDeviceinfo.MACADDR.Equals(deviceInfo.MACADDR))
                {
                    SetSelectedDevice(m_selectedDeviceinfo);
                }
            }));
        }
    }
}
