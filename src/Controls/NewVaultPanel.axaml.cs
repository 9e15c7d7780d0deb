/*
 * Panel for assembling a new vault, where files dropped onto its list or chosen through its
 * buttons are collected and then saved. Drag-over admits only file drops, the drop handler passes
 * their names to AddPaths, and each button hands off to a routine that does the actual work.
 */
using System.Linq;

using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;

using MsBox.Avalonia;

using Zenvafen.App.Vault.Avalonia;

namespace Zenvafen.App.Vault.Avalonia.Controls
{
    public partial class NewVaultPanel : VaultPanelBase
    {

        public override ListBox VaultContentList
        {
            get
            {
                // Gives the base class this panel's own list control through the override.
                return this.vaultContentList;
            }
        }

        public NewVaultPanel()
        {
            // Loads the XAML markup, which must happen before the list control is used.
            this.InitializeComponent();
        }

        private void FilesListBox_DragOver(object? sender, DragEventArgs e)
        {
            // Только разрешаем Copy, если есть формат Files
            if (e.Data.Contains(DataFormats.Files))
            {
                // Copy marks the drop as accepted; None makes Avalonia refuse it, so non-file data
                // never reaches the drop handler.
                e.DragEffects = DragDropEffects.Copy;
            }
            else
            {
                e.DragEffects = DragDropEffects.None;
            }
        }

        private async void FilesListBox_Drop(object? sender, DragEventArgs e)
        {
            // Проверяем, есть ли в данных файлы
            if (e.Data.Contains(DataFormats.Files))
            {
                var files = e.Data.GetFileNames();
                // GetFileNames can return null, so the list is built only when names exist.
                if (files is not null)
                {
                    AddPaths(files.ToList()); // Добавляем пути в общий список
                }
            }
        }

        private async void Button_Save_Clicked(object? sender, RoutedEventArgs e)
        {
            // Awaiting keeps the UI thread free while the new vault is saved.
            await this.App.DoVaultSaveNew();
        }

        private async void Button_Add_Clicked(object? sender, RoutedEventArgs e)
        {
            await DoAddFiles();
        }

        private async void Button_Remove_Clicked(object? sender, RoutedEventArgs e)
        {
            await DoRemoveFiles();
        }

    }
}
