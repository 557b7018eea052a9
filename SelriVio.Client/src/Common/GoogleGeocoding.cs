/*
 * Turns a map position into a place name by sending its coordinates to the Yandex geocoder over
 * HTTP and reading the first returned object's name from the JSON reply.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms.Maps;

namespace SelriVio.Client.Common
{
    public class GoogleGeocoding
    {
        public static async Task<string> GetAdressByPosition(Position loc)
        {
            using (HttpClient client = new HttpClient())
            {
                // Longitude goes first, then latitude; commas become dots because ToString follows
                // the current culture, so 37,61 would otherwise be sent instead of 37.61.
                var uri = new Uri("https://geocode-maps.yandex.ru/1.x/?format=json&geocode=" + loc.Longitude.ToString().Replace(",", ".") + "," +  loc.Latitude.ToString().Replace(",", ".") + "&lang=ru_RU");
                try
                {
                    var resultString = await client.GetStringAsync(uri).ConfigureAwait(false);
                    dynamic result = JsonConvert.DeserializeObject(resultString);

                    if (resultString == null)
                        return null;

                    string ret = "";
                    // Only the first feature member is read; an empty collection leaves the result
                    // as an empty string.
                    foreach (dynamic r in result.response.GeoObjectCollection.featureMember)
                    {
                        ret = r.GeoObject.name;
                        break;
                    }
                    return ret;
                }
                catch
                {
                    // Any failure, such as a network error or a JSON member missing at dynamic
                    // binding, returns null.
                    return null;
                }


            }
        }
    }
}
