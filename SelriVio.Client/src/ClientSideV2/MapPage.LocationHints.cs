/*
 * Fetches place autocomplete suggestions for the text in the search entry from a maps web API and
 * turns each returned prediction into a LocationHint. The results go into the page's shared
 * locationsHint list, which is cleared at the start of each unblocked call and then returned.
 * Callers therefore receive that same list instance rather than a new one.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using SelriVio.Client.ExtendedControlsV2;
using SelriVio.Client.IHelpers.GoogleAnalHelper;
using SelriVio.Core;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace SelriVio.Client.ClientSideV2
{
    public partial class MapPage : TrackedPage
    {
        private async Task<List<LocationHint>> GetLocationHint()
        {
            // When searching is blocked, the method returns null instead of a list, and it does so
            // before clearing, so the previous hints remain.
            if (blockSearch) return null;
            locationsHint.Clear();
            using (HttpClient client = new HttpClient())
            {
                // The search text is escaped so that spaces and symbols survive in the query. A
                // null entry text becomes an empty input, and with no current country setting the
                // region falls back to RU.
                Uri uri = new Uri(string.Format(MapApiHost + "/maps/api/place/autocomplete/json?" + "input={0}&types=geocode&region={1}&key={2}",
                    Uri.EscapeDataString(entrySearch.Text ?? string.Empty),
                    MFData.CurrentCountrySetting?.countryCode ?? "RU", MapApiKey));
                try
                {
                    var json = await client.GetStringAsync(uri).ConfigureAwait(continueOnCapturedContext: false);
                    dynamic search = JsonConvert.DeserializeObject(json);
                    if (json == null) return locationsHint;
                    // Get array of matches
                    if (Device.RuntimePlatform=="Android")
                    {
                    foreach (var preds in search["predictions"])
                    {
                        // Each prediction maps place_id, the main and secondary text of
                        // structured_formatting, and description onto the hint's fields.
                        locationsHint.Add(new LocationHint()
                        {
                            Id = preds["place_id"],
                                Name = preds["structured_formatting"]["main_text"],
                                SecondaryName = preds["structured_formatting"]["secondary_text"],
                                FullName = preds["description"]
                        });
                    }
                    }
                    else
                    {
                        foreach (var preds in search["predictions"])
                        {
                            locationsHint.Add(new LocationHint()
                            {
                                Id = preds["place_id"],
                                Name = preds["structured_formatting"]["main_text"],
                                SecondaryName = preds["structured_formatting"]["secondary_text"],
                                FullName = preds["description"]
                            });
                        }
                    }
                    
                    
                }
                catch (Exception ex)
                {
                    // Any failure, whether network or parsing, is only reported to analytics. The
                    // list is then returned with whatever hints were added before the error.
                    GoogleAnalyticsHelper.SendException("MapPage:GetLocationHint " + ex.Message, false);
                }
            }

            return locationsHint;
        }
    }
}
