/*
 * Lists the active client's payment cards in lvCards. With selection true it also shows the
 * new-card and cancel buttons and reports a tapped card through OnSelectCard. Otherwise the
 * buttons stay hidden and picking a row raises nothing. Events with no subscriber are skipped.
 */
using SelriVio.Client.IHelpers.GoogleAnalHelper;
using SelriVio.Core;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelriVio.Client.ClientSideV2
{
    /// <summary>
    /// The client's saved cards: a list from the menu, or a choice of card for a payment.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentCardsPage : TrackedPage
    {
        public override string Tag => "Мои карты";

        public event Action<PaymentCard> OnSelectCard;
        public event Action OnNewCard;
        public event Action OnCancel;

        public PaymentCardsPage() : this(false)
        {
        }

        public PaymentCardsPage(bool selection)
        {
            InitializeComponent();
            lvCards.ItemsSource = MFData.ActiveClient.PaymentCards;
            btnNewCard.IsVisible = btnCancel.IsVisible = selection;
            btnNewCard.Text = "mycards-newcard".Translate();
            btnCancel.Text = "dialog-cancel".Translate();
            btnNewCard.Clicked += (s, e) => OnNewCard?.Invoke();
            btnCancel.Clicked += (s, e) => OnCancel?.Invoke();
            if (selection)
                lvCards.ItemSelected += (s, e) =>
                {
                    // A cleared selection gives null and is skipped; picking the card that is
                    // already selected raises no ItemSelected, so nothing is reported.
                    if (e.SelectedItem is PaymentCard card)
                        OnSelectCard?.Invoke(card);
                };
        }
    }
}
