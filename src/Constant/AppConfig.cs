using System;
using Microsoft.Phone.Info;

namespace Pelretix.Constant
{
    public class AppConfig
    {
        // 设备唯一标识, 以十六进制串作为 udid 传给接口
        public static readonly string DEVICE_ID = BitConverter.ToString((byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId")).Replace("-", "");
    }
}
