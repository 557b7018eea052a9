/*
 * Covers the map page of a signed-in phone: the device location and delivery areas, address
 * search, the order panel's volume checks, the delivery window calendar, placing, showing and
 * cancelling orders, the history and the areas list. The UI tests use AppFixture helpers such as
 * ToWindow and PlaceCashOrder, and some stop the server to see how the app behaves without it. The
 * last two tests call CustomArea.ParseCoords and OrdersListViewModel directly, with no phone.
 */
using System;
using System.Linq;
using SelriVio.Client.ClientSide.Pages.ClientPages.Models;
using SelriVio.Client.ExtendedControlsV2;
using SelriVio.Core;
using Xunit;

namespace SelriVio.Tests
{
    [Collection("App")]
    public class MapTests
    {
        readonly AppFixture app;

        public MapTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void M1_MapTakesTheDeviceLocationAndLoadsAreas()
        {
            using var phone = app.SignedIn();
            // The map line gives its centre and the number of areas loaded, so both the location
            // and the area loading are checked at once.
            app.Until(phone, "map Map at 55.7558,37.6173, 2 areas");
        }

        [Fact]
        public void M2_AddressSearchShowsAtMostFiveHintsAndSetsTheDeliveryPoint()
        {
            using var phone = app.SignedIn();
            // One letter gives no hints; two letters give exactly five hint lines, the limit named
            // in the test.
            Assert.DoesNotContain("label \"Moscow, Russia\"", phone.Do("type entrySearch m"));
            var hints = phone.Do("type entrySearch mo").Split('\n');
            Assert.Equal(5, hints.Count(l => l.Trim() == "label \"Moscow, Russia\""));
            // With the server stopped, a chosen hint can't be resolved and the map keeps its old
            // centre; after the restart a hint moves the map and fills the search entry with the
            // full address.
            app.Server.Stop();
            var notFound = phone.Do("tap Arbat Street 10");
            app.RestartServer();
            Assert.Contains("map Map at 55.7558,37.6173", notFound);
            phone.Do("type entrySearch mo");
            var chosen = phone.Do("tap Tverskaya Street 22");
            Assert.Contains("map Map at 55.7665,37.6005", chosen);
            Assert.Contains("entry entrySearch \"Tverskaya Street 22, Moscow, Russia\"", chosen);
        }

        [Fact]
        public void M3_OrderPanelChecksTheVolumeAndGoesToTheWindow()
        {
            using var phone = app.SignedIn();
            // The panel opens with the active car's fuel and the address of the current point
            // already filled in.
            var panel = phone.Do("tap btnFill");
            Assert.Contains("picker pkrFuel \"AI-95\"", panel);
            Assert.Contains("label pinSnippet \"Tverskaya Street 7, Moscow, Russia\"", panel);
            phone.Do("type lbFuelVolume 5");
            // Volumes 5 and 200 fall outside 10 to 100 l and each gives an alert, which is
            // answered before the next try.
            Assert.Contains("alert:  | The volume must not be less than 10 l", phone.Do("tap btnAction"));
            phone.Do("answer OK");
            phone.Do("type lbFuelVolume 200");
            Assert.Contains("alert:  | The volume must not be more than 100 l", phone.Do("tap btnAction"));
            phone.Do("answer OK");
            // For 20 l the price label shows 1298.00 RUB, that is 64.90 for each litre.
            Assert.Contains("label lbPrice \"1298.00 RUB\"", phone.Do("type lbFuelVolume 20"));
            app.Until(phone, "== MapPage");
            Assert.Contains("== NavigationPage: Delivery window", phone.Do("tap btnAction"));
            // Tapping the start date and confirming without changes is enough for a window that is
            // accepted.
            phone.Do("tap lbStartDate");
            phone.Do("tap btnConfirm");
            app.Until(phone, "== NavigationPage: Payment");
        }

        [Fact]
        public void M4_WindowEndingNextMonthIsTakenInThatMonth()
        {
            using var phone = app.SignedIn();
            app.ToWindow(phone);
            phone.Do("tap lbEndDate");
            // The end is moved to day 1 of the next month, so the placed order's window must show
            // 01 with next month's number, not the current month.
            phone.Do("tap imgRightMonth");
            phone.Do("tap 1");
            phone.Do("tap btnConfirm");
            app.Until(phone, "== NavigationPage: Payment");
            phone.Do("tap lbPayByCashLater");
            phone.Do("tap btnPay");
            phone.Do("answer Yes");
            var next = DateTime.Now.AddMonths(1);
            app.Until(phone, $" - 01.{next:MM} ");
        }

        [Fact]
        public void M4_EndResetAfterAStartDayFollowsTheStartTime()
        {
            using var phone = app.SignedIn();
            app.ToWindow(phone);
            // With the start at 23:00 and the end open, the start day moves to the 15th of next
            // month; the end then resets to follow the new start, so confirming still reaches
            // Payment.
            phone.Do("type timePicker 23:00");
            phone.Do("tap lbEndDate");
            phone.Do("tap lbStartDate");
            phone.Do("tap imgRightMonth");
            phone.Do("tap 15");
            phone.Do("tap lbEndDate");
            phone.Do("tap btnConfirm");
            app.Until(phone, "== NavigationPage: Payment");
        }

        [Fact]
        public void M4_PastStartDayIsIgnored()
        {
            using var phone = app.SignedIn();
            app.ToWindow(phone);
            // Day 15 of the previous month is in the past, so the tap is ignored and the default
            // window stays valid.
            phone.Do("tap imgLeftMonth");
            phone.Do("tap 15");
            phone.Do("tap btnConfirm");
            app.Until(phone, "== NavigationPage: Payment");
        }

        [Fact]
        public void M4_EndBeforeOneAfterALateStartTodayIsTaken()
        {
            using var phone = app.SignedIn();
            app.ToWindow(phone);
            // After a 23:00 start today, an end of 00:30 is taken as the next day, so no refusal
            // text appears.
            phone.Do("type timePicker 23:00");
            phone.Do("tap lbEndDate");
            Assert.DoesNotContain("can't", phone.Do("type timePicker 00:30"));
        }

        [Fact]
        public void M4_WindowOfNoLengthIsRefused()
        {
            using var phone = app.SignedIn();
            app.ToWindow(phone);
            // Start and end both on the 15th of next month at 10:00 give a window of no length,
            // which confirm refuses.
            phone.Do("tap imgRightMonth");
            phone.Do("tap 15");
            phone.Do("type timePicker 10:00");
            phone.Do("tap lbEndDate");
            phone.Do("tap 15");
            phone.Do("type timePicker 10:00");
            Assert.Contains("alert: Incorrect delivery window | The end of the window must be after its start", phone.Do("tap btnConfirm"));
        }

        [Fact]
        public void M5_M8_M9_OrdersStripRefreshesDriversShowAndTheDriverIsCalled()
        {
            // This account's screen shows a driver at a position; the larger values passed to
            // Until go with steps that take longer here.
            using var phone = app.SignedIn("9990000003", "3333");
            app.Until(phone, "B456CD77 (55.72,37.55)", 75);
            app.PlaceCashOrder(phone);
            Assert.Contains("label \"New\"", phone.Screen());
            app.Server.OrderStep = TimeSpan.FromSeconds(25);
            // After the order is placed it shows as New; once a driver appears the strip shows the
            // arrival text, and the call icon asks the phone to open the driver's number, found in
            // phone.Log.
            var screen = app.Until(phone, "label \"Driver ", 90);
            Assert.Contains("Arrives in: less than a minute", screen);
            phone.Do("select svContent 0");
            phone.Do("tap imgCallBooster");
            Assert.Contains("[open] tel:89990001122", phone.Log);
        }

        [Fact]
        public void M6_M7_OrderPopupShowsTheOrderAndCancelsIt()
        {
            using var phone = app.SignedIn();
            app.PlaceCashOrder(phone);
            // Selecting the first order in the strip opens its popup with status, car, litres,
            // payment and address.
            var popup = phone.Do("select svContent 0");
            Assert.Contains("== OrderDetailInfoPopup", popup);
            Assert.Contains("label lbOrderStatus \"New\"", popup);
            Assert.Contains("label lbCarNumber \"A001AA77\"", popup);
            Assert.Contains("label lbOrderLiters \"20 l\"", popup);
            Assert.Contains("label lbPaymentType \"Cash\"", popup);
            Assert.Contains("label lbOrderAddress \"Tverskaya Street 7, Moscow, Russia\"", popup);
            phone.Do("tap btnCancel");
            phone.Do("answer Yes");
            app.Until(phone, "== MapPage");
            Assert.DoesNotContain("OrderDetailInfoPopup", phone.Screen());
            // After cancelling, the last order has status id 2, the id that
            // OnlyActiveStatusesCountAsCurrentOrders marks as not active.
            Assert.Equal(2, MFData.ActiveClient.Orders.Last().Status.Id);
        }

        [Fact]
        public void M7_AnOrderOnItsWayCanNotBeCancelled()
        {
            using var phone = app.SignedIn();
            app.PlaceCashOrder(phone);
            // The status is changed in memory to id 5, which the test name treats as an order on
            // its way, and the cancel tap is then refused.
            MFData.ActiveClient.Orders.Last().Status = MFData.OrderStatuses.First(x => x.Id == 5);
            phone.Do("select svContent 0");
            Assert.Contains("alert: Error | The order can no longer be cancelled", phone.Do("tap btnCancel"));
        }

        [Fact]
        public void M10_HistoryListsTheOrders()
        {
            using var phone = app.SignedIn();
            app.PlaceCashOrder(phone);
            phone.Do("tap imgMenu");
            // The history row joins car, today's date in dd.MM.yyyy and the order total with " |
            // ".
            Assert.Contains("Toyota Camry | " + DateTime.Now.ToString("dd.MM.yyyy") + " | 1266.60", phone.Do("select listView 4"));
        }

        [Fact]
        public void M11_DeliveryAreasAndTheirSwitch()
        {
            using var phone = app.SignedIn();
            phone.Do("tap imgMenu");
            var areas = phone.Do("select listView 5");
            Assert.Contains("label \"250 RUB\"", areas);
            Assert.Contains("label \"450 RUB\"", areas);
            // The switch hides the areas, so the map shows 0 areas until the switch is turned back
            // on.
            phone.Do("toggle swShowMapAreas");
            phone.Do("tap imgHamburger");
            Assert.Contains("0 areas", phone.Do("select listView 0"));
            phone.Do("tap imgMenu");
            phone.Do("select listView 5");
            phone.Do("toggle swShowMapAreas");
            phone.Do("tap imgHamburger");
            phone.Do("select listView 0");
            app.Until(phone, "2 areas");
        }

        [Fact]
        public void ParseCoordsReadsRingsAndHoles()
        {
            // The input holds two rings; "x" as a latitude is read as 0 instead of failing the
            // whole parse, spaces after commas are accepted, and null gives null.
            var rings = CustomArea.ParseCoords("[[[55.1,37.2],[55.3, 37.4],[55.5,37.6]],[[55.2,37.3],[x,37.5]]]");
            Assert.Equal(2, rings.Count);
            Assert.Equal(3, rings[0].Count);
            Assert.Equal(37.4, rings[0][1].Longitude);
            Assert.Equal(0, rings[1][1].Latitude);
            Assert.Null(CustomArea.ParseCoords(null));
        }

        [Fact]
        public void OnlyActiveStatusesCountAsCurrentOrders()
        {
            // Ids 0, 2 and 5 with only 2 inactive, plus one order with no status; only 0 and 5
            // count as current and come out as 5 then 0, the reverse of their input order.
            var orders = new[] { 0, 2, 5 }.Select(id => new Order { Number = id, Status = new OrderStatus { Id = id, IsActive = id != 2 } }).ToList();
            orders.Add(new Order { Number = 9 });
            var current = new OrdersListViewModel(orders, true).Orders.Select(x => x.Order.Number);
            Assert.Equal(new[] { 5, 0 }, current);
        }
    }
}
