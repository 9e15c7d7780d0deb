/*
 * View model for a progress dialog that processes a file list on a worker thread. Percent and
 * status reach the bound properties through Progress<T>, which raises PropertyChanged.
 * CancelCommand cancels the shared token source. When RunAsync ends by success, cancellation or
 * error, it sets Result and StatusMessage and then raises Completed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using MsBox.Avalonia.ViewModels.Commands;

namespace Zenvafen.App.Vault.Avalonia.ViewModels
{
    public class ProgressDialogViewModel : INotifyPropertyChanged
    {
        private double _progress;
        private string _statusMessage = "Starting...";
        /// <summary>
        /// Created once per instance, so after a cancel any later RunAsync call stops at its first
        /// token check.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();

        public double Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                OnPropertyChanged();
            }
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set
            {
                _statusMessage = value;
                OnPropertyChanged();
            }
        }

        public ICommand CancelCommand { get; }

        public bool Result { get; private set; }
        public event Action? Completed;

        public ProgressDialogViewModel()
        {
            CancelCommand = new RelayCommand(_ => _cts.Cancel());
        }

        public async Task RunAsync(System.Collections.Generic.IList<string> files)
        {
            // Progress<T> captures the caller's synchronization context here, so worker reports
            // update the properties on that thread, normally the UI thread.
            var progress = new Progress<double>(p => Progress = p);
            var status = new Progress<string>(s => StatusMessage = s);

            try
            {
                // Passing the token means an already-cancelled source keeps the work from
                // starting, and the await throws OperationCanceledException.
                await Task.Run(() =>
                {
                    for (int i = 0; i < files.Count; i++)
                    {
                        // Checked before each file, so a cancel takes effect between files, not
                        // during one.
                        _cts.Token.ThrowIfCancellationRequested();

                        ((IProgress<string>)status).Report($"Processing: {System.IO.Path.GetFileName(files[i])}");
                        DoWorkOnFile(files[i]);

                        // Example: with 4 files, after the second (i = 1) this gives 2 * 100 / 4 =
                        // 50. The last file always reports 100. An empty list skips the loop and
                        // still succeeds.
                        var percent = (i + 1) * 100.0 / files.Count;
                        ((IProgress<double>)progress).Report(percent);
                    }

                    ((IProgress<string>)status).Report("Completed!");
                    Result = true;
                }, _cts.Token);
            }
            catch (OperationCanceledException)
            {
                StatusMessage = "Cancelled by user.";
                Result = false;
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error: {ex.Message}";
                Result = false;
            }

            // Raised in every outcome, after Result and StatusMessage are set.
            Completed?.Invoke();
        }

        /// <summary>
        /// Blocks 200 ms per file. A missing file does not raise an error here.
        /// </summary>
        private void DoWorkOnFile(string file)
        {
            // Simulate long work
            Thread.Sleep(200);

            System.IO.File.Exists(file);
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
