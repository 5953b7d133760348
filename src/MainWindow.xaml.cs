/*
 * Sets up the main window with its view model as data context, opens the donation dialog as a
 * modal child, and scrolls the paragraph list to its newly selected item once pending layout has
 * run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using KatekizamCitalica.ViewModels;
using KatekizamCitalica.Views;

namespace KatekizamCitalica {
    public partial class MainWindow : Window {
        public MainWindow() {
            InitializeComponent();
            DataContext = new MainWindowViewModel();
        }

        private void Doniraj_Click(object sender, RoutedEventArgs e) {
            var donationWindow = new DonationWindow {
                Owner = this
            };
            donationWindow.ShowDialog();
        }

        private void ParagrafiListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is not ListBox listBox || listBox.SelectedItem == null)
                return;

            // Deferring to Loaded priority lets the list finish layout first, so the selected
            // item's container exists when the scroll runs.
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Loaded,
                new Action(() =>
                {
                    listBox.ScrollIntoView(listBox.SelectedItem);
                }));
        }
    }
}
