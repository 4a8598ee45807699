// Stand-in for Google Mobile Ads' GoogleMobileAds.Api.AdFailedToLoadEventArgs.
using System;

namespace GoogleMobileAds.Api
{
    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }

        public AdFailedToLoadEventArgs(string message)
        {
            Message = message;
        }
    }
}
