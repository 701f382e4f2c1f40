namespace MelriZa
{
    /// <summary>
    /// The device a page is updating.
    /// </summary>
    public class BleTemplate
    {
        public bleInterface.BleDevice BleDevice { get; set; }
    }
}
