/*
 * Displays one History record as prefixed text in controls declared in the page's XAML, filled
 * once by the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZalvaZo.ViewModels;
using ZalvaZo.Models;
namespace ZalvaZo.Views
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryDetailPage : ContentPage
    {
        public HistoryDetailPage(History history = null)
        {
            InitializeComponent();

            // With no record, the controls keep their XAML text, and none of the History members
            // below are read.
            if (history == null)
                return;

            // String concatenation writes each value in its default text form.
            TDate.Text = "Date: "+history.TransactionDate;
            Amount.Text = "Amount: "+history.Amount;
            Description.Text = "Description: "+history.Description;
            Balance.Text = "Final Balance: "+history.final_bal;
        }
    }
}
