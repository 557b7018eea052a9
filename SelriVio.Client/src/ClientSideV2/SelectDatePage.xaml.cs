/*
 * Lets the user pick an order's start and end day and time on a hand-built month grid that shares
 * one time picker, then writes the period into the Order and opens the payment page. The two date
 * labels act as a mode switch: the one with opacity 1 is the endpoint being edited, and calendar
 * taps, picker changes and circle markers all follow it. Days and times are kept in separate
 * fields. The picker's value is copied into StartTime or EndTime when the mode switches or on
 * confirm, while its change handler mostly moves the other endpoint to keep the period valid.
 * CreateCalendar rebuilds the grid for a month and then SetCalendarData redraws the circles and
 * loads the active time into the picker.
 */
using SelriVio.Client.ExtendedControlsV2;
using SelriVio.Client.IHelpers.GoogleAnalHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelriVio.Core;

namespace SelriVio.Client.ClientSideV2
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectDatePage : TrackedPage
    {
        public override string Tag => "Страница выбора времени и даты заказа";

        /// <summary>
        /// Month on display, stored by CreateCalendar; taps and the month arrows use only its Year
        /// and Month.
        /// </summary>
        private DateTime CurrentDate;
        /// <summary>
        /// Calendar days of the two endpoints; building the period reads only their Year, Month and
        /// Day, but comparisons such as StartDate &gt; EndDate also see any time part they carry.
        /// </summary>
        private DateTime? StartDate = null;
        private DateTime? EndDate = null;
        /// <summary>
        /// Times of the two endpoints; only Hour and Minute are read, so the date part (2001-01-01
        /// when read from the Android picker) never matters.
        /// </summary>
        private DateTime? StartTime = null;
        private DateTime? EndTime = null;
        /// <summary>
        /// The caller's order, filled in place on confirm and then passed to the payment page.
        /// </summary>
        private Order order = null;

        /// <summary>
        /// Typed view of the timePicker element; non-Android branches read and set the time through
        /// it, while Android branches use the TimePicker held in its Content.
        /// </summary>
        public NativePicker NativePicker => timePicker;

        public SelectDatePage(Order _order)
        {
            order = _order;

            InitializeComponent();
            // Initialize touches the XAML elements, so it must follow InitializeComponent;
            // CreateCalendar comes last because SetCalendarData needs the default dates and the
            // picker that Initialize sets up.
            Initialize();
            CreateCalendar(DateTime.Now, true);
        }

        private void Initialize()
        {
            btnConfirm.WidthRequest = StaticDeviceInfo.Width * 0.7;
            lbCurrentMY.Text = DateTime.Now.ToString("MMMM").ToUpper() + " " + DateTime.Now.ToString("yyyy");

            // One recognizer serves both arrows, and ChangeMonth tells them apart by sender.
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += ChangeMonth;
            imgLeftMonth.GestureRecognizers.Add(tapGestureRecognizer);
            imgRightMonth.GestureRecognizers.Add(tapGestureRecognizer);

            // Likewise one recognizer for both labels, told apart by sender in
            // StartEndDateChanged.
            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += StartEndDateChanged;
            lbStartDate.GestureRecognizers.Add(tapGestureRecognizer);
            lbEndDate.GestureRecognizers.Add(tapGestureRecognizer);

            // iOS keeps the XAML NativePicker and listens to it; every other platform gets a
            // CustomTimePicker inside timePicker, which the Android branches later read back as a
            // TimePicker.
            if (Device.RuntimePlatform == Device.iOS)
            {
                btnConfirm.HeightRequest = 50;
                btnConfirm.Margin = new Thickness(0, 10, 0, 0);
                NativePicker.NativeValueChanged += TimePicker_DateChanged;
            }
            else
            {
                CustomTimePicker picker = new CustomTimePicker
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    WidthRequest = StaticDeviceInfo.Width * 0.5,
                    HeightRequest = 60,
                };

                timePicker.Content = picker;
                // The first time shown is the next hour with the current minute; at 23:40 this
                // gives 00:40, since Hour wraps to 0.
                picker.Time = new TimeSpan(DateTime.Now.AddHours(1).Hour, DateTime.Now.Minute, 0);
                picker.DateChanged += TimePicker_DateChanged;
            }

            btnConfirm.Clicked += BtnConfirm_Clicked;

            // Opacity 1 marks the label whose endpoint the picker and taps edit and 0.5 marks the
            // other; this is the page's only mode state, and start editing is the initial mode.
            lbEndDate.Opacity = 0.5;

            // The default period runs from one to two hours from now, and the date fields keep the
            // full DateTime including that time.
            StartTime = StartDate = DateTime.Now.AddHours(1);
            EndTime = EndDate = DateTime.Now.AddHours(2);

            lbStartDate.Text = "order-datestart".Translate();
            lbEndDate.Text = "order-dateend".Translate();
            btnConfirm.Text = "dialog-accept".Translate();
        }

        /// <summary>
        /// Runs on each picker change and only keeps the other endpoint consistent; the edited
        /// endpoint's own time is read from the picker later, on mode switch or confirm.
        /// </summary>
        private void TimePicker_DateChanged(DateTime time)
        {
            double? timeEnd = EndTime?.TimeOfDay.TotalHours;
            double timeStart = time.TimeOfDay.TotalHours;
            double? timeHoursStart;

            if (lbStartDate.Opacity == 1)
            {
                // While editing the start, the end is moved only if its time of day is not after
                // the new start, or the start is at 23:00 or later.
                if (EndTime != null && ((timeEnd <= timeStart) || timeStart + 1 >= 24))
                {
                    // A start of 23:30 gives 23.5 + 1 >= 24, so the end becomes 00:30 on the next
                    // day and the stroke circle follows it.
                    if (timeStart + 1 >= 24)
                    {
                        EndTime = time.AddHours(1);
                        EndDate = StartDate.Value.AddDays(1);
                        // Day fields are added before the grey filler days, so a match on the
                        // number finds the shown month's day first.
                        var view = Calendar.Children.FirstOrDefault(x => (x as CalendarDayNumberField)?.DayNumber.Text == EndDate.Value.Day.ToString());

                        // If the end falls in another month there is no field for it, and
                        // ChangeCircleDay then only clears the stroke circle.
                        if (EndDate.Value.Month != StartDate.Value.Month) view = null;

                        ChangeCircleDay(view as CalendarDayNumberField, CalendarDayNumberField.CircleType.Stroke);
                        return;
                    }

                    // Same day: a start of 14:00 with the end at 13:00 moves the end to 15:00.
                    EndTime = time.AddHours(1);
                }

                return;
            }

            // While editing the end, only an end at or before 01:00 is acted on; an end before the
            // start but later than 01:00 is left as picked.
            double timeHoursEnd = time.TimeOfDay.TotalHours;
            timeHoursStart = StartTime?.TimeOfDay.TotalHours;

            if (EndTime != null && (timeHoursEnd <= timeHoursStart || timeHoursEnd - 1 <= 0))
            {
                if (timeHoursEnd - 1 <= 0)
                {
                    // When the start is today, the start is moved one hour later, and the picker
                    // is set to that new start time plus one hour.
                    if ((StartDate.Value.Date == DateTime.Today.Date))
                    {
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            (timePicker.Content as TimePicker).Time = StartTime.Value.AddHours(1).TimeOfDay;
                        }
                        else
                        {
                            NativePicker.OnValueChanged(DateTime.Today.Add(StartTime.Value.AddHours(1).TimeOfDay));
                        }

                        StartTime = StartTime.Value.AddHours(1);
                        return;
                    }

                    // On a later day the start moves back across midnight instead: an end of 00:30
                    // on the 11th puts the start at 23:30 on the 10th.
                    StartTime = time.AddHours(-1);
                    StartDate = EndDate.Value.AddDays(-1);
                    var view = Calendar.Children.FirstOrDefault(x => (x as CalendarDayNumberField)?.DayNumber.Text == StartDate.Value.Day.ToString());

                    if (EndDate.Value.Month != StartDate.Value.Month) view = null;

                    ChangeCircleDay(view as CalendarDayNumberField, CalendarDayNumberField.CircleType.Stroke);
                }
            }
        }

        private void UpdateContent(DateTime date)
        {
            // Header shows the upper-cased month name and the year of the given date.
            lbCurrentMY.Text = date.ToString("MMMM").ToUpper() + " " + date.ToString("yyyy");
        }

        void ChangeMonth(object sender, EventArgs e)
        {
            // Both directions rebuild the whole grid; CreateCalendar resets CurrentDate before the
            // header is refreshed.
            if (sender == imgRightMonth)
            {
                CreateCalendar(CurrentDate.AddMonths(1));
            }
            else
            {
                CreateCalendar(CurrentDate.AddMonths(-1));
            }

            UpdateContent(CurrentDate);
        }

        /// <summary>
        /// Fills the Calendar grid for the month of date: row 0 holds weekday names, and rows from
        /// 1 hold days in Monday-first columns, padded with greyed, unpickable days from the
        /// neighbouring months.
        /// </summary>
        private void CreateCalendar(DateTime date, bool isFirst = false)
        {
            Calendar.Margin = new Thickness(10,0,10,0);

            if (Device.RuntimePlatform == Device.iOS) Calendar.Margin = new Thickness(10,0,10,5);

            CurrentDate = date;
            // Clearing drops every old day field, so any circle markers must be redrawn by
            // SetCalendarData at the end.
            Calendar.Children.Clear();

            // Weekday headers occupy row 0, columns 0 to 6, Monday first.
            var labelMonday = new CalendarDayNameLabel
            {
                Text = "day-mon".Translate(),
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)Application.Current.Resources["BoldGrayColor"]
            };
            Calendar.Children.Add(labelMonday);
            Grid.SetColumn(labelMonday, 0);

            var labelTuesday = new CalendarDayNameLabel
            {
                Text = "day-tue".Translate(),
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)Application.Current.Resources["BoldGrayColor"]
            };
            Calendar.Children.Add(labelTuesday);
            Grid.SetColumn(labelTuesday, 1);

            var labelWednesday = new CalendarDayNameLabel
            {
                Text = "day-wen".Translate(),
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)Application.Current.Resources["BoldGrayColor"]
            };
            Calendar.Children.Add(labelWednesday);
            Grid.SetColumn(labelWednesday, 2);

            var labelThursday = new CalendarDayNameLabel
            {
                Text = "day-thu".Translate(),
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)Application.Current.Resources["BoldGrayColor"]
            };
            Calendar.Children.Add(labelThursday);
            Grid.SetColumn(labelThursday, 3);

            var labelFriday = new CalendarDayNameLabel
            {
                Text = "day-fri".Translate(),
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)Application.Current.Resources["BoldGrayColor"]
            };
            Calendar.Children.Add(labelFriday);
            Grid.SetColumn(labelFriday, 4);

            var labelSaturday = new CalendarDayNameLabel
            {
                Text = "day-sat".Translate(),
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)Application.Current.Resources["BoldGrayColor"]
            };
            Calendar.Children.Add(labelSaturday);
            Grid.SetColumn(labelSaturday, 5);

            var labelSunday = new CalendarDayNameLabel
            {
                Text = "day-sun".Translate(),
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)Application.Current.Resources["BoldGrayColor"]
            };
            Calendar.Children.Add(labelSunday);
            Grid.SetColumn(labelSunday, 6);

            var daysInMonth = DateTime.DaysInMonth(date.Year, date.Month);
            // DayOfWeek counts from Sunday as 0; the shift below makes Monday column 0 and Sunday
            // column 6, so a month starting on Wednesday (3) starts in column 2.
            var DayFirstMonth = (int)new DateTime(date.Year, date.Month, 1).DayOfWeek;

            if (DayFirstMonth == 0) DayFirstMonth = 6;
            else DayFirstMonth--;

            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += CalendarDayTapped;

            // x is the next free column and y the row; day 1 starts in the first day's column on
            // row 1.
            int x = DayFirstMonth, y = 1;
            for (int i = 0; i < daysInMonth; i++)
            {
                var lbDay = new Label()
                {
                    Text = (i + 1).ToString(),
                    HorizontalOptions = LayoutOptions.Fill,
                    FontSize = 12,
                };
                lbDay.BackgroundColor = Color.Transparent;
                lbDay.HorizontalTextAlignment = TextAlignment.Center;
                lbDay.VerticalTextAlignment = TextAlignment.Center;
                lbDay.TextColor = (Color)Application.Current.Resources["MediumGrayColor"];

                var dayField = new CalendarDayNumberField(lbDay)
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Center,
                    Type = CalendarDayNumberField.DayType.Pickable
                };
                dayField.GestureRecognizers.Add(tap);

                Calendar.Children.Add(dayField);

                Grid.SetColumn(dayField, x);
                Grid.SetRow(dayField, y);

                // x never passes 6, so this is the Sunday column: the next day wraps to column 0
                // of a new row.
                if (x % 6 == 0 && x != 0)
                {
                    y++;
                    x = 0;
                }
                else
                {
                    x++;
                }
            }

            // A last row that is not full is padded with next month's 1, 2, ...; if the last day
            // lands in column 3, x is 4 and days 1 to 3 fill columns 4 to 6.
            if (x != 0)
            {
                int i = x;
                for (int j = 0; j < 6 - x + 1; j++)
                {
                    var lbDay = new Label()
                    {
                        Text = (j + 1).ToString(),
                        HorizontalOptions = LayoutOptions.Fill,
                        FontSize = 12,
                    };
                    lbDay.Opacity = 0.7;
                    lbDay.HorizontalTextAlignment = TextAlignment.Center;
                    lbDay.VerticalTextAlignment = TextAlignment.Center;
                    lbDay.TextColor = (Color)Application.Current.Resources["MediumGrayColor"];

                    var dayField = new CalendarDayNumberField(lbDay)
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        Type = CalendarDayNumberField.DayType.NotPickable
                    };
                    dayField.GestureRecognizers.Add(tap);

                    Calendar.Children.Add(dayField);

                    Grid.SetColumn(dayField, i);
                    Grid.SetRow(dayField, y);

                    i++;
                }
            }

            // Leading cells count down from the previous month's last day, right to left: with a
            // Wednesday start after a 31-day month, 31 goes in column 1 and 30 in column 0.
            int previousDays = DateTime.DaysInMonth(date.AddMonths(-1).Year, date.AddMonths(-1).Month);

            for (int i = 0; i < DayFirstMonth; i++)
            {
                var lbDay = new Label()
                {
                    Text = (previousDays--).ToString(),
                    HorizontalOptions = LayoutOptions.Fill,
                    FontSize = 12,
                    Opacity = 0.7,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = (Color)Application.Current.Resources["MediumGrayColor"]
                };

                var dayField = new CalendarDayNumberField(lbDay)
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    Type = CalendarDayNumberField.DayType.NotPickable
                };
                dayField.GestureRecognizers.Add(tap);

                Calendar.Children.Add(dayField);

                Grid.SetColumn(dayField, DayFirstMonth - 1 - i);
                Grid.SetRow(dayField, 1);
            }

            // Circles and the picker time depend on the fresh grid, so this must run after it is
            // built.
            SetCalendarData(date);
        }

        /// <summary>
        /// Marks the start and end days in the shown month: the edited endpoint gets a Fill circle
        /// and the other a Stroke, and only Pickable fields of the same month and year are marked.
        /// </summary>
        private void SetCalendarData(DateTime date)
        {
            bool isOneDay = false;

            if (EndDate != null || StartDate != null)
            {
                foreach (var child in Calendar.Children)
                {
                    if (child is CalendarDayNumberField)
                    {
                        // Once the end is being edited and both endpoints share a date, the flag
                        // stays set for the rest of the loop.
                        if (StartDate.Value.Date == EndDate.Value.Date && lbEndDate.Opacity == 1) isOneDay = true;

                        var day = child as CalendarDayNumberField;

                        if (EndDate != null)
                        {
                            if (day.DayNumber.Text == EndDate?.Day.ToString())
                            {
                                if (date.Month == EndDate.Value.Month && date.Year == EndDate.Value.Year && day.Type == CalendarDayNumberField.DayType.Pickable)
                                {
                                        // The shared day gets both circles and the loop ends
                                        // there, since no other day needs marking.
                                        if (isOneDay)
                                        {
                                            day.AddCircle(CalendarDayNumberField.CircleType.Stroke);
                                            day.AddCircle(CalendarDayNumberField.CircleType.Fill);
                                            break;
                                        }
                                        else
                                        {
                                            // End day: Stroke while the start is edited, Fill
                                            // while the end is edited.
                                            if (lbStartDate.Opacity == 1)
                                            {
                                                day.AddCircle(CalendarDayNumberField.CircleType.Stroke);
                                            }
                                            else
                                            {
                                                day.AddCircle(CalendarDayNumberField.CircleType.Fill);
                                            }
                                        }
                                }
                            }
                        }

                        if (StartDate != null)
                        {
                            if (day.DayNumber.Text == StartDate?.Day.ToString())
                            {
                                if (date.Month == StartDate.Value.Month && date.Year == StartDate.Value.Year && day.Type == CalendarDayNumberField.DayType.Pickable)
                                {
                                        // Start day follows the opposite rule: Fill while it is
                                        // edited, Stroke otherwise.
                                        if (lbStartDate.Opacity != 1)
                                        {
                                            day.AddCircle(CalendarDayNumberField.CircleType.Stroke);
                                        }
                                        else
                                        {
                                            day.AddCircle(CalendarDayNumberField.CircleType.Fill);
                                        }
                                }
                            }
                        }
                    }
                }
            }

            // The picker always shows the time of the endpoint being edited; only one of these two
            // blocks applies, as one label has opacity 1.
            if (StartTime != null && lbStartDate.Opacity == 1)
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    (timePicker.Content as TimePicker).Time = new System.TimeSpan(StartTime.Value.Hour, StartTime.Value.Minute, 0);
                }
                else
                {
                    NativePicker.OnValueChanged(StartTime.Value);
                }
            }

            if (EndTime != null && lbEndDate.Opacity == 1)
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    (timePicker.Content as TimePicker).Time = new System.TimeSpan(EndTime.Value.Hour, EndTime.Value.Minute, 0);
                }
                else
                {
                    NativePicker.OnValueChanged(EndTime.Value);
                }
            }

            UpdateContent(date);
        }

        /// <summary>
        /// Completes the period: saves the picker's time, writes both endpoints into the order,
        /// checks them, and on success replaces the main page with a payment flow that uses the
        /// same order.
        /// </summary>
        async void BtnConfirm_Clicked(object sender, EventArgs e)
        {
            DateTime maxAllowedDate;

            // Only the endpoint being edited has its time taken from the picker; the other was
            // saved when the mode last switched.
            if (lbStartDate?.Opacity == 1)
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    var timePickerTmp = (timePicker.Content as TimePicker);
                    StartTime = new DateTime(2001, 1, 1, timePickerTmp.Time.Hours, timePickerTmp.Time.Minutes, 0);
                }
                else
                {
                    StartTime = NativePicker.Value;
                }
            }
            else
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    var timePickerTmp = (timePicker.Content as TimePicker);
                    EndTime = new DateTime(2001, 1, 1, timePickerTmp.Time.Hours, timePickerTmp.Time.Minutes, 0);
                }
                else
                {
                    EndTime = NativePicker.Value;
                }
            }

            // The period is written to the order before any check, so it keeps these values even
            // when rejected below.
            order.FromDate = new DateTime(StartDate.Value.Year, StartDate.Value.Month, StartDate.Value.Day, StartTime.Value.Hour, StartTime.Value.Minute, 0);
            order.ToDate = new DateTime(EndDate.Value.Year, EndDate.Value.Month, EndDate.Value.Day, EndTime.Value.Hour, EndTime.Value.Minute, 0);
            // A start up to 105 minutes in the past is accepted: at 12:00 the cutoff is 10:15, so
            // 10:15 passes and 10:14 is refused.
            maxAllowedDate = DateTime.Now.AddMinutes(-105);

            if ((order.FromDate >= order.ToDate) || (order.FromDate < maxAllowedDate))
            {
                await App.Current.MainPage.DisplayAlert("order-incorrctperiod".Translate(), "order-incorrctperiod-error".Translate(), "dialog-ok".Translate());
                return;
            }

            // When MFService.IsOrg is false the period is also checked by the service; a non-empty
            // string means it was refused and is shown as the message.
            if (!MFService.IsOrg)
            {
                App.ClearTestLog();

                var error = await MFService.ValidateOrderDeliveryPeriod(order);

                await App.ShowTestLog(App.Current.MainPage);

                if (!string.IsNullOrEmpty(error))
                {
                    await App.Current.MainPage.DisplayAlert("dialog-error".Translate(), error, "dialog-ok".Translate());
                    return;
                }
            }

            // The new NavigationPage is stored on App before MainPage is replaced, so this page is
            // left behind.
            App.NavPage = new NavigationPage(new PaymentCardPage(order), false) { Title = "order-additionalparams".Translate() };
            App.NavPage.ShowBackButton();

            App.Current.MainPage = new MainPage(App.NavPage);
        }

        /// <summary>
        /// Switches the edited endpoint: saves the picker's time into the endpoint being left,
        /// swaps the label opacities, then rebuilds the calendar on the newly edited endpoint's
        /// month so circles and picker follow the new mode.
        /// </summary>
        void StartEndDateChanged(object sender, EventArgs e)
        {
            // A tap on the label already being edited changes nothing.
            if ((sender as View)?.Opacity == 1)
                return;
            if (sender == lbStartDate)
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    var timePickerTmp = (timePicker.Content as TimePicker);
                    EndTime = new DateTime(2001, 1, 1, timePickerTmp.Time.Hours, timePickerTmp.Time.Minutes, 0);
                }
                else
                {
                    EndTime = NativePicker.Value;
                }

                lbEndDate.Opacity = 0.5;
                lbStartDate.Opacity = 1;
                // Rebuilding, not just redrawing, also moves the view to the start's month if
                // another month was on display.
                CreateCalendar(StartDate ?? CurrentDate);
            }
            else
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    var timePickerTmp = (timePicker.Content as TimePicker);
                    StartTime = new DateTime(2001, 1, 1, timePickerTmp.Time.Hours, timePickerTmp.Time.Minutes, 0);
                }
                else
                {
                    StartTime = NativePicker.Value;
                }

                lbStartDate.Opacity = 0.5;
                lbEndDate.Opacity = 1;

                // The end's time and date fall back to two hours from now if never set.
                if (EndTime == null)
                {
                    EndTime = DateTime.Now.AddHours(2);
                    EndDate = EndTime;
                }

                // Full start and end instants are built from the separate date and time fields so
                // they can be compared.
                DateTime startDate = new DateTime(StartDate.Value.Year,
                                                  StartDate.Value.Month,
                                                  StartDate.Value.Day,
                                                  StartTime.Value.Hour,
                                                  StartTime.Value.Minute,
                                                  0);

                DateTime endDate = new DateTime(EndDate.Value.Year,
                                                EndDate.Value.Month,
                                                EndDate.Value.Day,
                                                EndTime.Value.Hour,
                                                EndTime.Value.Minute,
                                                0);

                // If the saved end is not after the start, it is reset to one hour after the start
                // day and time.
                if (startDate >= endDate)
                {
                    // For example, a start of 23:30 on the 10th gives an end of 00:30 on the 11th,
                    // as AddHours crosses midnight.
                    EndTime = EndDate = endDate = startDate.AddHours(1);
                }

                // Android rebuilds the month of EndDate. Other platforms use the local endDate,
                // which follows any reset above.
                if (Device.RuntimePlatform == Device.Android) CreateCalendar(EndDate ?? CurrentDate);
                else CreateCalendar(endDate);
            }
        }

        /// <summary>
        /// Moves one kind of circle: removes it from every day field, then adds it to dayField; a
        /// null dayField leaves that kind cleared.
        /// </summary>
        private void ChangeCircleDay(CalendarDayNumberField dayField, CalendarDayNumberField.CircleType type)
        {
            foreach (var child in Calendar.Children)
            {
                if (child is CalendarDayNumberField)
                {
                    (child as CalendarDayNumberField).RemoveCircle(type);
                }
            }

            dayField?.AddCircle(type);
        }

        /// <summary>
        /// Handles taps on day cells; greyed neighbour-month days are ignored, and the tap sets the
        /// day of whichever endpoint is being edited.
        /// </summary>
        private void CalendarDayTapped(object sender, EventArgs e)
        {
            var day = sender as CalendarDayNumberField;

            if (day is CalendarDayNumberField && day.Type == CalendarDayNumberField.DayType.Pickable)
            {
                if (lbStartDate.Opacity != 1)
                {
                    // While editing the end, both candidates are full instants built from the
                    // stored times, missing parts counting as zero.
                    DateTime StartDateT = new DateTime(StartDate.Value.Year, StartDate.Value.Month, StartDate.Value.Day, StartTime?.Hour ?? 0, StartTime?.Minute ?? 0, StartTime?.Second ?? 0);
                    // The tapped number is put into the shown month, as when EndDate is stored
                    // below.
                    DateTime EndDateT = new DateTime(CurrentDate.Year, CurrentDate.Month, Convert.ToInt32(day.DayNumber.Text),
                                                                                                                EndTime?.Hour ?? 0, EndTime?.Minute ?? 0,
                                                                                                                EndTime?.Second ?? 0);
                    // Only the day of month is compared for the same-day case: with a start of the
                    // 10th at 14:00 and an end time of 16:00, tapping the 12th gives 12th 16:00
                    // and is accepted, tapping the 8th is ignored, and tapping the 10th is
                    // accepted.
                    if ((StartDateT < EndDateT) || (StartDateT.Day == EndDateT.Day))
                    {
                        if (StartDateT.Day == EndDateT.Day)
                        {
                            // On the start's day the end time is pushed one hour later and shown
                            // in the picker: an end of 16:00 becomes 17:00.
                            EndTime = EndDateT.AddHours(1);

                            if (Device.RuntimePlatform == Device.Android)
                            {
                                (timePicker.Content as TimePicker).Time = new System.TimeSpan(EndTime.Value.Hour, EndTime.Value.Minute, 0);
                            }
                            else
                            {
                                NativePicker.OnValueChanged(EndTime.Value);
                            }
                        }

                        ChangeCircleDay(day, CalendarDayNumberField.CircleType.Fill);
                        // EndDate is stored at midnight of the tapped day; the time stays in
                        // EndTime.
                        EndDate = new DateTime(CurrentDate.Year, CurrentDate.Month, Convert.ToInt32(day.DayNumber.Text));
                    }
                }
                else
                {
                    // The tapped number is taken as a day of the shown month, which is safe
                    // because only Pickable fields, all from that month, reach here.
                    DateTime tappedDay = new DateTime(CurrentDate.Year, CurrentDate.Month, Convert.ToInt32(day.DayNumber.Text));
                    // A past day is ignored and the start stays as it was.
                    if (tappedDay < DateTime.Today) return;
                    StartDate = tappedDay;

                    ChangeCircleDay(day, CalendarDayNumberField.CircleType.Fill);

                    // EndDate may carry a time, so tapping the end's own day does not move it;
                    // with an end of the 15th at 14:00, tapping the 16th gives an EndDate of the
                    // 16th at 01:00.
                    if (StartDate > EndDate)
                    {
                        EndDate = StartDate.Value.AddHours(1);

                        foreach (var child in Calendar.Children)
                        {
                            if (child is CalendarDayNumberField)
                            {
                                (child as CalendarDayNumberField).RemoveCircle(CalendarDayNumberField.CircleType.Stroke);

                                // The stroke circle is redrawn over the number label on the end's
                                // new day, matched by number among Pickable fields only.
                                if ((child as CalendarDayNumberField).DayNumber.Text == EndDate.Value.Day.ToString() && (child as CalendarDayNumberField).Type == CalendarDayNumberField.DayType.Pickable)
                                {
                                    (child as CalendarDayNumberField).AddCircle(CalendarDayNumberField.CircleType.Stroke, true);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Separate Label type for the weekday headers in row 0; it adds no behaviour.
        /// </summary>
        internal class CalendarDayNameLabel : Label
        {
            public CalendarDayNameLabel()
            {
            }
        }

        /// <summary>
        /// One calendar cell: a Grid holding the day's number label and, on demand, circle images
        /// drawn before or after it.
        /// </summary>
        internal class CalendarDayNumberField : Grid
        {
            public Label DayNumber { get; }

            public DayType Type { get; set; }

            /// <summary>
            /// Both images are created once per cell on first use and then reused by AddCircle and
            /// RemoveCircle.
            /// </summary>
            private Image BackCircle { get; set; }

            private Image BackStrokeCircle { get; set; }

            public CalendarDayNumberField(Label dayNumber)
            {
                DayNumber = dayNumber;
                Children.Add(dayNumber);
            }

            /// <summary>
            /// Inserting at index 0 puts a circle first among the cell's children, behind the
            /// label; a Stroke with onTop is added last and drawn over it.
            /// </summary>
            public void AddCircle(CircleType type, bool onTop = false)
            {
                switch (type)
                {
                    case CircleType.Fill:
                        if (BackCircle == null)
                        {
                            BackCircle = new Image { Source = "RadioButtonImageCheked.png" };
                        }

                        // Adding a circle that is already shown does nothing, so repeated calls
                        // cannot stack images.
                        if (Children.Contains(BackCircle)) return;

                        Children.Insert(0, BackCircle);
                        break;

                    case CircleType.Stroke:
                        if (BackStrokeCircle == null)
                        {
                            BackStrokeCircle = new Image { Source = "RadioButtonImageUnchekedOrange.png" };
                        }

                        if (Children.Contains(BackStrokeCircle)) return;

                        if (onTop)
                        {
                            Children.Add(BackStrokeCircle);
                        }
                        else
                        {
                            Children.Insert(0, BackStrokeCircle);
                        }
                        break;
                }
            }

            /// <summary>
            /// A circle never created, or not currently shown, leaves the cell unchanged.
            /// </summary>
            public void RemoveCircle(CircleType type)
            {
                switch (type)
                {
                    case CircleType.Fill:
                        if (BackCircle != null) Children.Remove(BackCircle);
                        break;

                    case CircleType.Stroke:
                        if (BackStrokeCircle != null) Children.Remove(BackStrokeCircle);
                        break;
                }
            }

            /// <summary>
            /// Fill marks the endpoint being edited, Stroke the other endpoint.
            /// </summary>
            public enum CircleType
            {
                Fill = 0,
                Stroke = 1,
            }

            /// <summary>
            /// Pickable days belong to the shown month; NotPickable ones are greyed neighbour-month
            /// fillers that taps ignore.
            /// </summary>
            public enum DayType
            {
                Pickable = 0,
                NotPickable = 1,
            }
        }
    }
}
