namespace DeviceManager.Model
{
    //  One row of the license list
    public class LicenseModel
    {
        public int No { get; set; }
        public string Name { get; set; }
        public string Key { get; set; }
        public bool Valid { get; set; }
    }
}
