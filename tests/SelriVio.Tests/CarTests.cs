/*
 * Checks the My cars screens of a signed-in phone: choosing the active car, adding a car with a
 * photo and its field checks, editing, deleting and the rule that one car must remain. AddCar
 * fills the add form with fixed picker choices and returns the screen after Add, leaving the
 * confirmation alert for the caller to answer. ReopenMyCars goes to the map and back so the list
 * is built again. Whether changes survive is checked by starting a second phone on the first one's
 * DataDir and reading MFData.ActiveClient.Cars.
 */
using System;
using System.IO;
using System.Linq;
using SelriVio.Core;
using Xunit;

namespace SelriVio.Tests
{
    [Collection("App")]
    public class CarTests
    {
        readonly AppFixture app;

        public CarTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Pickers are filled kind, brand, model in that order because each list depends on the
        /// choice before it; C2 shows the brand items appear only once a kind is picked.
        /// </summary>
        static string AddCar(Phone.Phone phone, string number, string tank)
        {
            phone.Do("tap lbRight");
            phone.Do("pick pkrKind 0");
            phone.Do("pick pkrBrand 1");
            phone.Do("pick pkrModel 1");
            phone.Do("pick pkrColor 2");
            phone.Do("pick pkrFuel 0");
            phone.Do("type tbTankVolume " + tank);
            phone.Do("type tbCarNumber " + number);
            return phone.Do("tap btnAdd");
        }

        [Fact]
        public void C1_MyCarsSelectsTheActiveCarAndFillsIt()
        {
            using var phone = app.SignedIn();
            phone.Do("tap imgMenu");
            phone.Do("select listView 1");
            AddCar(phone, "B222BB77", "50");
            phone.Do("answer OK");
            // Tapping the first car icon shows its number as the active car and sets
            // MFData.ActiveClient.ActiveCar to it.
            Assert.Contains("label lbCarNumber \"A001AA77\"", phone.Do("tap slCarsIco 0"));
            Assert.Equal("A001AA77", MFData.ActiveClient.ActiveCar.Number);
            phone.Do("tap slCarsIco 1");
            // After choosing the second car, reopening the list shows it is still the chosen one,
            // and Fill car opens the map with the order panel for that car.
            ReopenMyCars(phone);
            app.Until(phone, "label lbCarNumber \"B222BB77\"");
            var panel = phone.Do("tap btnFillCar");
            Assert.Contains("== MapPage", panel);
            app.Until(phone, "label lbCarName \"Lada Vesta\"");
        }

        /// <summary>
        /// From My cars to the map, then My cars again.
        /// </summary>
        static void ReopenMyCars(Phone.Phone phone)
        {
            phone.Do("tap imgHamburger");
            phone.Do("select listView 0");
            phone.Do("tap imgMenu");
            phone.Do("select listView 1");
        }

        [Fact]
        public void C2_AddCarWithPhotoSurvivesARestart()
        {
            // A temp file with four known bytes is given to the app through the SELRIVIO_PHOTO
            // environment variable, so Pick a photo loads it; finally clears the variable and
            // deletes the file even when an assert fails.
            var photo = Path.GetTempFileName();
            File.WriteAllBytes(photo, new byte[] { 1, 2, 3, 4 });
            Environment.SetEnvironmentVariable("SELRIVIO_PHOTO", photo);
            string dataDir;
            try
            {
                using (var phone = app.SignedIn())
                {
                    phone.Do("tap imgMenu");
                    phone.Do("select listView 1");
                    var form = phone.Do("tap lbRight");
                    Assert.Contains("picker pkrKind (Kind of vehicle) items: 0) Автомобиль, 1) Мотоцикл, 2) Лодка", form);
                    Assert.Contains("picker pkrBrand (Brand) items: 0) BMW, 1) Lada, 2) Toyota, 3) Другое", phone.Do("pick pkrKind 0"));
                    Assert.Contains("picker pkrModel \"Granta\" items: 0) Granta, 1) Vesta", phone.Do("pick pkrBrand 1"));
                    // Switching the kind away and back resets brand and model; tapping the model
                    // picker after the brand is picked again checks that it is enabled once more.
                    phone.Do("pick pkrKind 1");
                    phone.Do("pick pkrKind 0");
                    phone.Do("pick pkrBrand 1");
                    Assert.DoesNotContain("it is disabled", phone.Do("tap pkrModel"));
                    phone.Do("pick pkrModel 1");
                    phone.Do("pick pkrColor 2");
                    phone.Do("pick pkrFuel 0");
                    phone.Do("type tbTankVolume 50");
                    // Add without a car number gives the fill-every-field alert; a tank volume of
                    // 500 is outside 10 to 100 l and gives its own alert, and 50 passes.
                    Assert.Contains("alert:  | Please fill in every field", phone.Do("tap btnAdd"));
                    phone.Do("answer OK");
                    phone.Do("type tbCarNumber B222BB77");
                    phone.Do("type tbTankVolume 500");
                    Assert.Contains("alert:  | The tank volume must be from 10 to 100 l", phone.Do("tap btnAdd"));
                    phone.Do("answer OK");
                    phone.Do("type tbTankVolume 50");
                    Assert.Contains("alert: Photo |  | [Pick a photo] [Take a photo] [Cancel]", phone.Do("tap imgCarMask"));
                    Assert.Contains("image imgCar (picture)", phone.Do("answer Pick a photo"));
                    Assert.Contains("alert:  | The car is added", phone.Do("tap btnAdd"));
                    var list = phone.Do("answer OK");
                    Assert.Contains("label lbCarName \"Lada Vesta\"", list);
                    Assert.Contains("label lbCarNumber \"B222BB77\"", list);
                    dataDir = app.DataDir;
                }
                // No page is awaited on the second start; the car is read straight from MFData, so
                // its photo bytes, tank volume, model name and colour must have been stored.
                using (app.Start(dataDir))
                {
                    var car = MFData.ActiveClient.Cars.Single(c => c.Number == "B222BB77");
                    Assert.Equal(new byte[] { 1, 2, 3, 4 }, car.Photo);
                    Assert.Equal(50, car.TankVolume);
                    Assert.Equal("Lada Vesta", car.ModelFullName);
                    Assert.Equal("Silver", car.Color.Name);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("SELRIVIO_PHOTO", null);
                File.Delete(photo);
            }
        }

        [Fact]
        public void C3_EditAndDeleteCarsButNotTheLast()
        {
            string dataDir;
            using (var phone = app.SignedIn())
            {
                phone.Do("tap imgMenu");
                phone.Do("select listView 1");
                AddCar(phone, "B222BB77", "50");
                phone.Do("answer OK");
                AddCar(phone, "C333CC77", "60");
                phone.Do("answer OK");
                // The signed-in account already has a car at index 0, so the two added cars sit at
                // 1 and 2 and must get different ids.
                Assert.NotEqual(MFData.ActiveClient.Cars[1].Id, MFData.ActiveClient.Cars[2].Id);

                // The first tap selects the car and a second tap on the selected car opens the
                // form in edit mode, with Save on the button.
                phone.Do("tap slCarsIco 2");
                Assert.Contains("button btnAdd [Save]", phone.Do("tap slCarsIco 2"));
                phone.Do("type tbCarNumber C334CC77");
                phone.Do("tap btnAdd");
                Assert.Contains("label lbCarNumber \"C334CC77\"", phone.Do("answer OK"));

                // Holding a car icon shows its Close1x delete control and Yes deletes it; removing
                // the middle car leaves the first one and the edited one.
                phone.Do("hold slCarsIco 1");
                phone.Do("tap Close1x");
                phone.Do("answer Yes");
                Assert.Equal(new[] { "A001AA77", "C334CC77" }, MFData.ActiveClient.Cars.Select(c => c.Number));
                ReopenMyCars(phone);
                Assert.Contains("label lbCarNumber \"A001AA77\"", phone.Screen());
                phone.Do("tap btnFillCar");
                app.Until(phone, "label lbCarName \"Toyota Camry\"");
                phone.Do("sleep");
                dataDir = app.DataDir;
            }
            using (var phone = app.Start(dataDir))
            {
                // Waiting for the map with two areas shows the restarted app is ready before the
                // car list is checked for the stored edit and deletion.
                app.Until(phone, "map Map at 55.7558,37.6173, 2 areas");
                Assert.Equal(new[] { "A001AA77", "C334CC77" }, MFData.ActiveClient.Cars.Select(c => c.Number));
                phone.Do("tap imgMenu");
                phone.Do("select listView 1");
                phone.Do("hold slCarsIco 1");
                phone.Do("tap Close1x");
                phone.Do("answer Yes");
                phone.Do("hold slCarsIco 0");
                phone.Do("tap Close1x");
                // When only one car is left, deleting it gives an error alert instead of removing
                // it.
                Assert.Contains("alert: Error | The last car can't be deleted", phone.Do("answer Yes"));
            }
        }
    }
}
