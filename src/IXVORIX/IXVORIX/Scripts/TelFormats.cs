using System.Collections.Generic;

namespace IXVORIX.Scripts
{
    public static class TelFormats
    {
        public class TelFormat
        {
            public string tel_country_code;
            public string name_zh;
            public int tel_length;
        }

        public static List<TelFormat> GetTelFormats()
        {
            // A new list is built on every call, so a caller may change it freely. tel_length
            // counts only the local digits, e.g. 8 after "852".
            return new List<TelFormat>
            {
                new TelFormat { tel_country_code = "852", name_zh = "香港", tel_length = 8 },
                new TelFormat { tel_country_code = "853", name_zh = "澳門", tel_length = 8 },
                new TelFormat { tel_country_code = "86", name_zh = "中國大陸", tel_length = 11 },
            };
        }
    }
}
