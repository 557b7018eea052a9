/*
 * Booster entity saved through SQLite. The fields marked Ignore are not stored: the derived name
 * and phone strings, the live location and the arrival and last-update times.
 */
using SQLite;
using SelriVio.Core.Helper;
using System;

namespace SelriVio.Core
{
    public class Booster : Entity
    {      
        public long? ServiceID { get; set; }
        public long PhoneNumber { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string CarNumber { get; set; }
        public byte[] Photo { get; set; }

        [Ignore]
        public string FIO => LastName + " " + (FirstName?.Length > 0 ? FirstName[0] + "." : "") + " " + (MiddleName?.Length > 0 ? MiddleName[0] + "." : "");

        [Ignore]
        public string FullPhoneNumber => PhoneHelper.FullPhoneNumber(PhoneNumber);

        [Ignore]
        public string ServicePhoneNumber => PhoneHelper.ServicePhoneNumber(PhoneNumber);

        [Ignore]
        public GeoLocation Location { get; set; }

        [Ignore]
        public DateTime DateArrival { get; set; }

        [Ignore]
        public DateTime DateLastLocationUpdate { get; set; }
    }
}
