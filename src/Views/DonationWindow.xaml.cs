/*
 * Fills text blocks with DonationInfo's static values when constructed, then lets the user open
 * the PayPal address in its default handler or copy the IBAN. A failed launch is shown in an error
 * box; a failed copy is ignored and the confirmation stays hidden.
 */
using System;
using System.Diagnostics;
using System.Windows;
using KatekizamCitalica.Services;

namespace KatekizamCitalica.Views {
    public partial class DonationWindow : Window {
        public DonationWindow() {
            InitializeComponent();

            ThankYouText.Text = DonationInfo.ThankYouMessage;
            AccountHolderText.Text = DonationInfo.AccountHolderName;
            BankNameText.Text = DonationInfo.BankName;
            IbanText.Text = DonationInfo.Iban;
        }

        private void OpenPayPal_Click(object sender, RoutedEventArgs e) {
            try {
                // UseShellExecute makes the shell open the URL with its associated handler rather
                // than run it as a program.
                Process.Start(new ProcessStartInfo {
                    FileName = DonationInfo.PayPalUrl,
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
                // Spaces are stripped for pasting, e.g. "AB12 3456" becomes "AB123456"; the
                // displayed IBAN keeps them.
                var iban = DonationInfo.Iban.Replace(" ", string.Empty);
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
