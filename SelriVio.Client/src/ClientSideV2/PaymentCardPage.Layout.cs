/*
 * Builds a payment screen in code and fetches the customer's saved cards from the data-processor
 * server. The constructor lays out three payment options, a comment editor, cost-breakdown rows, a
 * promo-code entry, a summary and a pay button, with an activity indicator overlaid on a scroll
 * view; every label starts with no text. GetCustomerCardsAsync sends an authorized GET and parses
 * the body as either a card list or an error. It hands the outcome to a success or failure
 * callback: both log to the analytics helper, and the failure callback also shows an error popup
 * on the main thread. The _isPending flag lets only one request run at a time.
 */
using SelriVio.Client.AppSettings;
using SelriVio.Client.ExtendedControlsV2;
using SelriVio.Client.Helpers;
using SelriVio.Client.IHelpers;
using SelriVio.Client.IHelpers.GoogleAnalHelper;
using SelriVio.Client.IHelpers.Networking;
using SelriVio.Core.SharedResources;
using SelriVio.Core.SharedResources.Helpers.UrlHelpers;
using SelriVio.Core.SharedResources.MobileServicesModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelriVio.Client.ClientSideV2
{
    public partial class PaymentCardPage : TrackedPage
    {
        /// <summary>
        /// Fields with the same index are filled by one CreatePaymentOption call, so checkBox0
        /// wraps imgAcceptConditionCheck0, imgAcceptConditionRect0 and lbPayByCard.
        /// </summary>
        private Grid checkBox0;
        private CheckedImage imgAcceptConditionCheck0;
        private CheckedImage imgAcceptConditionRect0;
        private Label lbPayByCard;
        private Grid checkBox1;
        private CheckedImage imgAcceptConditionCheck1;
        private CheckedImage imgAcceptConditionRect1;
        private Label lbPayByCashLater;
        private Grid checkBox2;
        private CheckedImage imgAcceptConditionCheck2;
        private CheckedImage imgAcceptConditionRect2;
        private Label lbPayByCardLater;
        private Grid gridComment;
        private Label lbComment;
        private BaseEditor editorComment;
        private StackLayout slCostCalculation;
        private Label lbCostCalc;
        private StackLayout BaseCostSL;
        private Label FuelBaseNameLb;
        private Label FuelBaseCostLb;
        private Label ServiceBaseNameLb;
        private Label ServiceBaseCostLb;
        private StackLayout slPersonalDiscount;
        private Label lbPersonalDiscount;
        private Label PersonalDiscountLb;
        /// <summary>
        /// Added to the cost section as an empty container; no rows are created for it during
        /// layout.
        /// </summary>
        private StackLayout slTimeDiscount;
        private StackLayout PromoSL;
        private Label lbPromo;
        private Grid gridPromo;
        private BaseEntry lbPromoCode;
        private Image ValidatePromoImg;
        private Label promoValidationLb;
        private StackLayout slSummary;
        private Label lbTotalCost;
        private StackLayout FinalCostSL;
        private Label FuelByLiterFinalNameLb;
        private Label FuelByLiterFinalCostLb;
        private Label LitersFinalNameLb;
        private Label LitersFinalCostLb;
        private Label FuelFinalNameLb;
        private Label FuelFinalCostLb;
        private Label ServiceFinalNameLb;
        private Label ServiceFinalCostLb;
        private Label TotalFinalNameLb;
        private Label TotalFinalCostLb;
        private Button btnPay;
        private ActivityIndicator indicator;

        public PaymentCardPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// GetCustomerCardsAsync sends nothing while this is null; it returns a result with no
        /// cards and no queued error.
        /// </summary>
        private object _userLoginInfo;
        /// <summary>
        /// True while a request runs; a second call in that window returns at once with a
        /// RepeatableTaskIsNotFinishedYetException queued.
        /// </summary>
        private bool _isPending;
        /// <summary>
        /// Sent unchanged as the Authorization header value; no scheme prefix is added.
        /// </summary>
        private string _responseToken;
        private JsonSerializer _serializer = new JsonSerializer();

        /// <summary>
        /// Resolved from DependencyService on every access rather than held in a field.
        /// </summary>
        private IGoogleAnalHelper _GAHelper
        {
            get { return Xamarin.Forms.DependencyService.Get<IGoogleAnalHelper>(); }
        }

        /// <summary>
        /// Returns the operation result in every path that finishes: cards on a 200 response, or
        /// queued errors otherwise. Every path that reaches the HTTP call also runs exactly one of
        /// _successCallback or _failCallback before returning.
        /// </summary>
        public async Task<IOperationResult<List<PaymentCardResponse>>> GetCustomerCardsAsync()
        {
            var result = new OperationResult<List<PaymentCardResponse>>();
            string localHttpResponse = "";

            try
            {
                if (_userLoginInfo == null || _isPending)
                {
                    if (_isPending)
                        result.EnqueueError(new RepeatableTaskIsNotFinishedYetException());
                    return result;
                }

                _isPending = true;

                var client = new HttpClient();
                client.DefaultRequestHeaders.Add("Authorization", _responseToken);
                var uri = new Uri(UrlHelper.GenerateUrl(AppConstant.CLIENT_GET_ALL_CARDS, AppConstant.DATA_PROCESSOR_SERVER_HOST_NAME_URL, ""));

                var response = await client.GetAsync(uri);

                localHttpResponse = await response.Content.ReadAsStringAsync();

                // Any status other than 200 counts as failure, and the body is read as a
                // serialized Exception. If that parse throws, the parse error is queued instead
                // and the raw body is logged, so the popup shows either the server's error or the
                // parse failure.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    try
                    {
                        result.EnqueueError(this._serializer.Deserialize<Exception>(new JsonTextReader(new System.IO.StringReader(localHttpResponse))));
                    }
                    catch (Exception e)
                    {
                        result.EnqueueError(e);
                        _GAHelper.CreateMessageHitEvent(localHttpResponse, false);
                    }

                    _GAHelper.CreateMessageHitEvent(result.GetErrorsString(), false);
                    await _failCallback(result);
                }
                else
                {
                    // A 200 body that is not a JSON array of cards throws here and falls to the
                    // general catch below, which retries the same body as an Exception.
                    result.Result = this._serializer.Deserialize<List<PaymentCardResponse>>(new JsonTextReader(new System.IO.StringReader(localHttpResponse)));
                    await _successCallback(result);
                }

                return result;
            }
            catch (System.Net.WebException we)
            {
                result.EnqueueError(we);
                _GAHelper.CreateMessageHitEvent(we.Message);
                await _failCallback(result);
                return result;
            }
            catch (Exception e)
            {
                // If the body parses as an Exception, that error is queued in place of e; if the
                // parse throws, e itself is queued and its message logged.
                try
                {
                    result.EnqueueError(this._serializer.Deserialize<Exception>(new JsonTextReader(new System.IO.StringReader(localHttpResponse))));
                }
                catch (Exception e1)
                {
                    result.EnqueueError(e);
                    _GAHelper.CreateMessageHitEvent(e.Message);
                }

                await _failCallback(result);
                return result;
            }
            finally
            {
                // Cleared in finally, so a request that throws does not leave later calls refused
                // as pending.
                _isPending = false;
            }
        }

        /// <summary>
        /// Awaits the fetch and returns true whatever the outcome. Failures that reach the HTTP
        /// request are already reported to the user by _failCallback.
        /// </summary>
        private async Task<bool> GetCustomerCards()
        {
            var getCardsResponseAsync = await GetCustomerCardsAsync();

            if (getCardsResponseAsync != null)
            {
                var paymentCardResponse = getCardsResponseAsync.Result;
            }
            return true;
        }

        /// <summary>
        /// Logs a success event to analytics before dispatching to the main thread.
        /// </summary>
        private async Task _successCallback(IOperationResult<List<PaymentCardResponse>> requestResult)
        {
            _GAHelper.CreateMessageHitEvent("GetUserCustomerCards Success", false);
            await Task.Run(delegate
           {
               Device.BeginInvokeOnMainThread(() =>
               {

               });
           });
        }

        /// <summary>
        /// Logs the joined error text and a generic Fail event. The popup push is posted to the
        /// main thread because Xamarin.Forms navigation runs on the UI thread. The popup's title is
        /// the localized ERROR string and its body is the same joined error text.
        /// </summary>
        private async Task _failCallback(IOperationResult<List<PaymentCardResponse>> requestResult)
        {
            _GAHelper.CreateMessageHitEvent(requestResult.GetErrorsString(), false);
            _GAHelper.CreateMessageHitEvent("Fail");
            await Task.Run(delegate
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    string errorMessage = requestResult.GetErrorsString();
                    NavigationHelper.PushAsync<MessagePopUpPage>(new PopupNavigationConfiguration(new MessagePopUpPage(false), PopupNavigationConfiguration.AnimationNames.Custom) { CustomAnimation = new PopUpAnimation() },
                    delegate (MessagePopUpPage popUpPage)
                    {
                        popUpPage.SetMessage(LocalzationHelper.Instance.GetLocalizedStringByKey(XamarinTranslationKeys.ERROR), errorMessage);
                    });
                });
            });
        }

        /// <summary>
        /// Opens the message popup with a fixed "Test" title and message, using the Custom
        /// animation name but, unlike _failCallback, no CustomAnimation object.
        /// </summary>
        void Handle_Clicked(object sender, EventArgs e)
        {
            NavigationHelper.PushAsync<MessagePopUpPage>(new PopupNavigationConfiguration(new MessagePopUpPage(false), PopupNavigationConfiguration.AnimationNames.Custom),
                    delegate (MessagePopUpPage popUpPage)
                    {
                        popUpPage.SetMessage("Test", "Test");
                    });
         }

        /// <summary>
        /// Builds the visual tree top to bottom: the three payment options, the framed comment
        /// editor, and the cost section. The cost section holds base-cost rows, the personal
        /// discount row, the time-discount container and the promo entry with its validate image.
        /// The summary's five cost rows and the pay button follow. Everything sits in a scroll
        /// view, and a hidden, already-running indicator shares the root grid cell so that showing
        /// it overlays the page.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = Color.White;

            var contentStack = new StackLayout();

            checkBox0 = CreatePaymentOption(out imgAcceptConditionCheck0, out imgAcceptConditionRect0, out lbPayByCard);
            contentStack.Children.Add(checkBox0);

            checkBox1 = CreatePaymentOption(out imgAcceptConditionCheck1, out imgAcceptConditionRect1, out lbPayByCashLater);
            contentStack.Children.Add(checkBox1);

            checkBox2 = CreatePaymentOption(out imgAcceptConditionCheck2, out imgAcceptConditionRect2, out lbPayByCardLater);
            contentStack.Children.Add(checkBox2);

            lbComment = CreateLabel(15, "BoldGrayColor");
            editorComment = new BaseEditor
            {
                BackgroundColor = Color.White,
                FontSize = 14,
                HeightRequest = 100,
                HorizontalOptions = LayoutOptions.Fill
            };
            var editorFrame = new StackLayout
            {
                BackgroundColor = GetResourceColor("LigthGrayColor"),
                Padding = new Thickness(1)
            };
            editorFrame.Children.Add(editorComment);
            var commentStack = new StackLayout
            {
                Margin = new Thickness(30, 10, 30, 10),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            commentStack.Children.Add(lbComment);
            commentStack.Children.Add(editorFrame);
            gridComment = new Grid();
            gridComment.Children.Add(commentStack);
            contentStack.Children.Add(gridComment);

            slCostCalculation = new StackLayout { Margin = new Thickness(30, 0, 30, 0) };
            lbCostCalc = CreateLabel(15, "BoldGrayColor");
            slCostCalculation.Children.Add(lbCostCalc);

            BaseCostSL = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 5),
                Orientation = StackOrientation.Vertical
            };
            BaseCostSL.Children.Add(CreateCostRow(12, "BoldGrayColor", out FuelBaseNameLb, out FuelBaseCostLb));
            BaseCostSL.Children.Add(CreateCostRow(12, "BoldGrayColor", out ServiceBaseNameLb, out ServiceBaseCostLb));
            slCostCalculation.Children.Add(BaseCostSL);

            slPersonalDiscount = CreateCostRow(15, "BoldGrayColor", out lbPersonalDiscount, out PersonalDiscountLb);
            slPersonalDiscount.Margin = new Thickness(0, 0, 0, 5);
            slCostCalculation.Children.Add(slPersonalDiscount);

            slTimeDiscount = new StackLayout { Margin = new Thickness(0, 0, 0, 5) };
            slCostCalculation.Children.Add(slTimeDiscount);

            PromoSL = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 5),
                Orientation = StackOrientation.Vertical
            };
            lbPromo = CreateLabel(15, "BoldGrayColor");
            lbPromo.Margin = new Thickness(0, 0, 0, 5);
            PromoSL.Children.Add(lbPromo);

            gridPromo = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 40
            };
            gridPromo.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gridPromo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15) });
            gridPromo.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            lbPromoCode = new BaseEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = GetResourceColor("BoldGrayColor"),
                FontSize = 13,
                PlaceholderColor = GetResourceColor("LigthGrayColor")
            };
            lbPromoCode.SetValue(BaseEntry.PaddingProperty, new Thickness(20, 0, 0, 0));
            Grid.SetColumn(lbPromoCode, 0);
            gridPromo.Children.Add(lbPromoCode);

            ValidatePromoImg = new Image
            {
                Source = ImageSource.FromFile("validate.png"),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };
            Grid.SetColumn(ValidatePromoImg, 2);
            gridPromo.Children.Add(ValidatePromoImg);
            PromoSL.Children.Add(gridPromo);

            promoValidationLb = CreateLabel(12, "MediumGrayColor");
            PromoSL.Children.Add(promoValidationLb);
            slCostCalculation.Children.Add(PromoSL);
            contentStack.Children.Add(slCostCalculation);

            slSummary = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(30, 0, 30, 0)
            };
            lbTotalCost = CreateLabel(15, "BoldGrayColor");
            lbTotalCost.Margin = new Thickness(0, 0, 0, 5);
            slSummary.Children.Add(lbTotalCost);

            FinalCostSL = new StackLayout { Orientation = StackOrientation.Vertical };
            FinalCostSL.Children.Add(CreateCostRow(12, "MediumGrayColor", out FuelByLiterFinalNameLb, out FuelByLiterFinalCostLb));
            FinalCostSL.Children.Add(CreateCostRow(12, "MediumGrayColor", out LitersFinalNameLb, out LitersFinalCostLb));
            FinalCostSL.Children.Add(CreateCostRow(12, "MediumGrayColor", out FuelFinalNameLb, out FuelFinalCostLb));
            FinalCostSL.Children.Add(CreateCostRow(12, "BoldGrayColor", out ServiceFinalNameLb, out ServiceFinalCostLb));
            FinalCostSL.Children.Add(CreateCostRow(14, "BoldGrayColor", out TotalFinalNameLb, out TotalFinalCostLb));
            slSummary.Children.Add(FinalCostSL);
            contentStack.Children.Add(slSummary);

            btnPay = new Button
            {
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 10, 0, 30),
                BackgroundColor = Color.Green,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                TextColor = Color.White
            };
            contentStack.Children.Add(btnPay);

            var outerStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill
            };
            outerStack.Children.Add(contentStack);

            var scrollView = new ScrollView { Content = outerStack };

            indicator = new ActivityIndicator
            {
                IsVisible = false,
                IsRunning = true,
                HeightRequest = 70,
                WidthRequest = 70,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var rootGrid = new Grid();
            rootGrid.Children.Add(scrollView);
            rootGrid.Children.Add(indicator);

            Content = rootGrid;
        }

        /// <summary>
        /// Creates one selectable option and returns its wrapper grid; the two images and the label
        /// come back through out parameters so the caller can keep them in fields. The check image
        /// gets no source here.
        /// </summary>
        private static Grid CreatePaymentOption(out CheckedImage checkImage, out CheckedImage rectangleImage, out Label optionLabel)
        {
            checkImage = new CheckedImage
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill
            };
            rectangleImage = new CheckedImage
            {
                Source = ImageSource.FromFile("LightGrayRectangle"),
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill
            };

            var imageGrid = new Grid
            {
                HeightRequest = 20,
                WidthRequest = 20,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            // The rectangle is added after the check image, so it draws above it in the same 20x20
            // cell.
            imageGrid.Children.Add(checkImage);
            imageGrid.Children.Add(rectangleImage);

            optionLabel = CreateLabel(14, "MediumGrayColor");
            optionLabel.Margin = new Thickness(5, 0, 0, 0);
            optionLabel.VerticalOptions = LayoutOptions.Center;

            var optionStack = new StackLayout
            {
                Margin = new Thickness(30, 10, 30, 10),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center
            };
            optionStack.Children.Add(imageGrid);
            optionStack.Children.Add(optionLabel);

            var optionGrid = new Grid();
            optionGrid.Children.Add(optionStack);
            return optionGrid;
        }

        /// <summary>
        /// Returns a horizontal row with the name label at the left and the cost label pushed to
        /// the right edge by EndAndExpand; both use the same font size and color key.
        /// </summary>
        private static StackLayout CreateCostRow(double fontSize, string colorKey, out Label nameLabel, out Label costLabel)
        {
            nameLabel = CreateLabel(fontSize, colorKey);
            costLabel = CreateLabel(fontSize, colorKey);
            costLabel.HorizontalOptions = LayoutOptions.EndAndExpand;

            var row = new StackLayout { Orientation = StackOrientation.Horizontal };
            row.Children.Add(nameLabel);
            row.Children.Add(costLabel);
            return row;
        }

        private static Label CreateLabel(double fontSize, string colorKey)
        {
            return new Label
            {
                FontSize = fontSize,
                TextColor = GetResourceColor(colorKey)
            };
        }

        /// <summary>
        /// Indexes the application resources and casts the value to Color, so the key must exist
        /// there and hold a Color when the page is built.
        /// </summary>
        private static Color GetResourceColor(string key)
        {
            return (Color)Application.Current.Resources[key];
        }
    }
}
