/*
 * Lets the user choose, through an action sheet, between picking a gallery photo and taking a
 * camera photo, and returns the resulting MediaFile from the media plugin. It returns null on
 * cancel, after an alert when the gallery or camera is unsupported, after an error alert and
 * analytics report when an exception occurs, or at once when another request is still running. The
 * static _gettingImage flag blocks those overlapping calls and is cleared in finally on every exit
 * path.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Threading.Tasks;
using SelriVio.Core;
using Xamarin.Forms;

namespace SelriVio.Client.Helpers
{
    public static class MediaHelper
    {
        static bool _gettingImage;

        public static async Task<MediaFile> GetMedia()
        {
            if (_gettingImage) return null;
            _gettingImage = true;

            MediaFile res = null;
            try
            {
                string action = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("media-selectaction".Translate(), "dialog-cancel".Translate(), null, "media-pickphoto".Translate(), "media-takephoto".Translate());
                // Waits 300 ms after the sheet closes before opening a picker or alert.
                await Task.Delay(300);
                // The choice is compared with the same translated labels shown in the sheet;
                // choosing cancel or dismissing the sheet matches neither branch, so res stays
                // null.
                if (action == "media-pickphoto".Translate())
                {
                    if (!CrossMedia.Current.IsPickPhotoSupported)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("media-galleryunavailable".Translate(), "media-galleryunavailable-text".Translate(), "dialog-ok".Translate());
                        return null;
                    }
                    res = await CrossMedia.Current.PickPhotoAsync();

                    if (res == null)
                    {
                        return null;
                    }
                }
                else if (action == "media-takephoto".Translate())
                {
                    if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("media-cameraunavailable".Translate(), "media-cameraunavailable-text".Translate(), "dialog-ok".Translate());
                        return null;
                    }
                    // Camera photos are stored under the fixed directory and file name given here.
                    res = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        Directory = "Sample",
                        Name = "CarImage.jpg"
                    });

                    if (res == null)
                    {
                        return null;
                    }
                }
                return res;
            }
            catch (Exception e)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("dialog-error".Translate(), e.Message, "dialog-ok".Translate());
                // Reports the message with a fixed prefix before returning null.
                GoogleAnalyticsHelper.SendException("AddCarPage:ImageButton_Clicked " + e.Message, false);
                return null;
            }
            finally
            {
                _gettingImage = false;
            }
        }
    }
}
