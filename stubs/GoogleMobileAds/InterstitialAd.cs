// Stand-in for Google Mobile Ads' GoogleMobileAds.Api.InterstitialAd (loads at once; a shown ad closes a few frames later).
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class InterstitialAd
    {
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        /// <summary>Never raised: nobody clicks an ad here.</summary>
#pragma warning disable 0067
        public event EventHandler<EventArgs> OnAdLeavingApplication;
#pragma warning restore 0067

        private readonly string adUnitId;
        private bool loaded;
        private bool destroyed;

        public InterstitialAd(string adUnitId)
        {
            this.adUnitId = adUnitId;
        }

        /// <summary>
        /// Answers at once: OnAdLoaded, or OnAdFailedToLoad when a test set MobileAds.testReady to false.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            if (destroyed)
            {
                return;
            }

            if (MobileAds.testReady)
            {
                loaded = true;
                if (OnAdLoaded != null)
                {
                    OnAdLoaded(this, EventArgs.Empty);
                }
            }
            else
            {
                loaded = false;
                if (OnAdFailedToLoad != null)
                {
                    OnAdFailedToLoad(this, new AdFailedToLoadEventArgs("No fill (test: network not ready)"));
                }
            }
        }

        public bool IsLoaded()
        {
            return loaded && !destroyed;
        }

        /// <summary>
        /// Raises OnAdOpening at once and OnAdClosed MobileAds.testCloseFrames frames later. An ad can be
        /// shown once; showing an ad that is not loaded does nothing.
        /// </summary>
        public void Show()
        {
            if (!IsLoaded())
            {
                return;
            }

            loaded = false;
            if (OnAdOpening != null)
            {
                OnAdOpening(this, EventArgs.Empty);
            }

            Engine.AfterFrames(Math.Max(1, MobileAds.testCloseFrames), () =>
            {
                if (OnAdClosed != null)
                {
                    OnAdClosed(this, EventArgs.Empty);
                }
            });
        }

        /// <summary>After Destroy the ad reports not loaded and raises no more load events.</summary>
        public void Destroy()
        {
            destroyed = true;
            loaded = false;
        }
    }
}
