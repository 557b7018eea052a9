/*
 * Walks the side menu of a signed-in phone: each entry opens its page, share, help, support and
 * about act through the phone, and the back key pops pages and at last asks to close the app.
 * Results are read from the screen text Do returns and from phone.Log, which holds what the app
 * asked the phone to open, share or call.
 */
using System.Linq;
using Xunit;

namespace SelriVio.Tests
{
    [Collection("App")]
    public class MenuTests
    {
        readonly AppFixture app;

        public MenuTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void N1_SideMenuOpensEveryEntry()
        {
            using var phone = app.SignedIn();
            var menu = phone.Do("tap imgMenu");
            Assert.Contains("== MasterPage", menu);
            Assert.Contains("label lbFio \"Petrov Ivan \"", menu);
            // Index i is the menu row; row 0 is the map, so its slot is null and the loop starts
            // at 1, while rows 7 and 8 share and open help and are checked in the log instead.
            string[] titles = { null, "Your cars", "My cards", "Fuel prices", "History", "Delivery areas", "Settings" };
            for (int i = 1; i < titles.Length; i++)
            {
                phone.Do("tap imgHamburger");
                Assert.Contains("== NavigationPage: " + titles[i], phone.Do("select listView " + i));
            }
            phone.Do("tap imgHamburger");
            phone.Do("select listView 7");
            Assert.Contains(phone.Log, l => l == "[share] SelriVio: Fuel delivered to your car https://fuelapp.example");
            phone.Do("tap imgHamburger");
            phone.Do("select listView 8");
            Assert.Contains(phone.Log, l => l == "[open] https://sellezo.example/help.html");
            phone.Do("tap imgHamburger");
            Assert.Contains("== MapPage", phone.Do("select listView 0"));

            // Saving the profile without changes and opening the menu again shows the discount
            // label under the name.
            phone.Do("tap imgMenu");
            phone.Do("tap imgAvatarMask");
            phone.Do("tap btnAccept");
            phone.Do("answer OK");
            Assert.Contains("label lbDiscount \"Gold - discount 3%\"", phone.Do("tap imgHamburger"));
        }

        [Fact]
        public void N2_SupportCallsTheSupportPhone()
        {
            using var phone = app.SignedIn();
            phone.Do("tap imgMenu");
            // Row 9 is support, and Call logs a call to the number shown on that page.
            Assert.Contains("label lbCall \"+7 800 555-35-35\"", phone.Do("select listView 9"));
            phone.Do("tap btnCall");
            Assert.Contains("[call] +7 800 555-35-35", phone.Log);
        }

        [Fact]
        public void N3_AboutShowsTheCompanyPage()
        {
            using var phone = app.SignedIn();
            phone.Do("tap imgMenu");
            Assert.Contains("web view wv https://fuelapp.example/about", phone.Do("select listView 10"));
        }

        [Fact]
        public void NavigationPagePushPopAndTheBackKey()
        {
            using var phone = app.SignedIn();
            phone.Do("tap imgMenu");
            phone.Do("select listView 1");
            var added = phone.Do("tap lbRight");
            // Pushing the add-car page turns the hamburger into a back arrow; back pops to the
            // list and restores it, and a second back returns to the map.
            Assert.Contains("image imgHamburger ArrowLeft1x", added);
            Assert.Contains("button btnAdd [Add car]", added);
            var back = phone.Do("back");
            Assert.Contains("== NavigationPage: Your cars", back);
            Assert.Contains("image imgHamburger HamburgerMap", back);
            Assert.Contains("== MapPage", phone.Do("back"));

            // Back on the map asks to close the app; No keeps it open and Yes closes it, as
            // IsClosed shows.
            Assert.Contains("alert:  | Close the app? | [Yes] [No]", phone.Do("back"));
            phone.Do("answer No");
            Assert.False(phone.IsClosed);
            phone.Do("back");
            phone.Do("answer Yes");
            Assert.True(phone.IsClosed);
        }
    }
}
