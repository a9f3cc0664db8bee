using System;

namespace TurboCharger
{
    internal partial class TCSettings
    {
        public static string FormattedIP
        {
            get
            {
                string temp = IP;
                temp = temp.Replace(",", ".");
                temp = temp.Replace(" ", "");
                return temp;
            }
        }
    }
}
