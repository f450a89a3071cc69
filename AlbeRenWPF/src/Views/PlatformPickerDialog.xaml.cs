/*
 * Shows a platform picker backed by PlatformPickerViewModel. The dialog closes when the view model
 * reports a change to its DialogResult, and it copies that value onto the window. Cancel closes
 * with false.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AlbeRen.AlbeRenWPF.ViewModels;
using IGDB.Models;

namespace AlbeRen.AlbeRenWPF.Views
{
    /// <summary>
    /// Interaction logic for PlatformPickerDialog.xaml
    /// </summary>
    public partial class PlatformPickerDialog : Window
    {
        public PlatformPickerDialog(IEnumerable<Platform> platforms)
        {
            InitializeComponent();
            ViewModel = new PlatformPickerViewModel(platforms);
            // The view model never touches the window. It signals completion by raising
            // PropertyChanged for DialogResult, which this handler turns into the window's result
            // and a close.
            ViewModel.PropertyChanged += (sender, args) => {
                if (args.PropertyName == nameof(ViewModel.DialogResult))
                {
                    DialogResult = ViewModel.DialogResult;
                    Close();
                }
            };
            DataContext = ViewModel;
        }

        public PlatformPickerViewModel ViewModel { get; }
        /// <summary>
        /// Passes through the view model's current selection, so callers read it after the dialog
        /// returns.
        /// </summary>
        public IEnumerable<PlatformSelectionItem> SelectedPlatforms => ViewModel.SelectedPlatforms;

        public void CancelDialog()
        {
            DialogResult = false;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) => CancelDialog();
    }
}
