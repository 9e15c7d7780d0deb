/*
 * Closes the window with the view model's result once a ProgressDialogViewModel set as its
 * DataContext raises Completed.
 */
using System;
using Avalonia.Controls;
using Avalonia.Threading;
using Zenvafen.App.Vault.Avalonia.ViewModels;

namespace Zenvafen.App.Vault.Avalonia.Dialogs
{
    public partial class ProgressDialog : Window
    {
        public ProgressDialog()
        {
            InitializeComponent();
        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);

            if (DataContext is ProgressDialogViewModel vm)
            {
                vm.Completed += () =>
                {
                    // Posting to the UI thread lets Completed be raised from any thread.
                    Dispatcher.UIThread.Post(() => Close(vm.Result));
                };
            }
        }
    }
}
