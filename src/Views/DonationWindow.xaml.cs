using System;
using System.Diagnostics;
using System.Windows;

namespace KatekizamCitalica.Views {
    public partial class DonationWindow : Window {
        public DonationWindow() {
            InitializeComponent();

            ThankYouText.Text = "Sve aplikacije, programi i pomagala našeg portala su besplatne i razvijene s ljubavlju prema braći i Isusu Kristu. Doniranjem će te pomoći i ubrzati razvoj drugih programa. Posjetite nas na našem kršćanskom portalu https://portal.example. Hvaljen Isus.";
            AccountHolderText.Text = "Marko i Ana Primjer";
            BankNameText.Text = "Volksbank Raiffeisenbank eG";
            IbanText.Text = "DE00 0000 0000 0000 0000 00";
        }

        private void OpenPayPal_Click(object sender, RoutedEventArgs e) {
            try {
                var paypalAddress = "https://www.paypal.com/paypalme/primjer";

                // UseShellExecute hands the link to the default browser; without it the URL would
                // be treated as an executable path.
                Process.Start(new ProcessStartInfo {
                    FileName = paypalAddress,
                    UseShellExecute = true
                });
            }
            catch (Exception ex) {
                MessageBox.Show(
                    $"Nije moguće otvoriti PayPal:\n\n{ex.Message}",
                    "Greška",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void CopyIban_Click(object sender, RoutedEventArgs e) {
            try {
                // The clipboard gets the IBAN without the grouping spaces used for display, so it
                // pastes as one unbroken string.
                var iban = "DE00 0000 0000 0000 0000 00".Replace(" ", string.Empty);
                Clipboard.SetText(iban);
                CopyConfirmationText.Visibility = Visibility.Visible;
            }
            catch {
                // ignorira bez pucanja
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e) {
            Close();
        }
    }
}
