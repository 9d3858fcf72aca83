namespace DeviceManager.Model
{
    //  One line of an AIBox license file, or a typed license key
    public class AiboxLicenseModel
    {
        public string strMacAddr { get; set; }
        public string strModelNum { get; set; }
        public string strModelName { get; set; }
        public string strLicense { get; set; }
    }
}
