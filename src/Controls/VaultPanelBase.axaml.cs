/*
 * Keeps an observable list of vault file names in step with Context.VaultHelper.Files and binds it
 * to the list control that a derived panel supplies. Files picked in the dialog go through
 * VaultHelper.AddPaths, and only the names it returns join the list. Removal drops each selected
 * name from both places. Each collection change raises PropertyChanged for FileCount, so a bound
 * count refreshes.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

using MsBox.Avalonia;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Platform.Storage;

namespace Zenvafen.App.Vault.Avalonia.Controls;

public class VaultPanelBase : ZenvafenViewBase, INotifyPropertyChanged
{
    public ObservableCollection<string> FileCollection { get; set; } = new ObservableCollection<string>();

    /// <summary>
    /// Returns null here, and OnInitialized dereferences it, so a derived panel must override it.
    /// </summary>
    public virtual ListBox VaultContentList 
    {
        get => null;
    }

    public string FileCount
    {
        get { return App.GetFileCount(FileCollection.Count); }
    }

    public void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        OnPropertyChanged(nameof(FileCount));
    }

    public VaultPanelBase()
    {
        this.FileCollection.CollectionChanged += OnItemsChanged;
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();

        VaultContentList.ItemsSource = FileCollection;
    }

    public void InitFileCollectionFromContext()
    {
        // Rebuilds from scratch in key order, so keys b then a are listed as a, b.
        FileCollection.Clear();

        foreach (var kvp in Context.VaultHelper.Files.OrderBy(x => x.Key))
        {
            FileCollection.Add(kvp.Key);
        }
    }

    protected void AddPaths(List<string> paths) 
    {
        // The list gets the values the helper returns, not the raw paths passed in.
        var choices = Context.VaultHelper.AddPaths(paths);

        foreach (var choice in choices) 
        {
            FileCollection.Add(choice);
        }
    }

    protected void RemovePaths(List<string> selected)
    {
        foreach (var sel in selected)
        {
            FileCollection.Remove(sel);
            // Removing from both keeps the displayed list and the helper's files matching.
            Context.VaultHelper.Files.Remove(sel);
        }
    }

    protected async Task DoAddFiles()
    {
        var storage = App.HomePage.Window!.StorageProvider;

        var result = await storage.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Select one or more files",
            AllowMultiple = true,
        });

        var paths = result.Select(f => f.TryGetLocalPath()).ToList();
        AddPaths(paths);
    }

    protected async Task DoRemoveFiles()
    {
        // The selection is copied first because RemovePaths changes the collection it comes from;
        // a null selection means nothing to remove.
        var selected = VaultContentList.SelectedItems?.Cast<string>().ToList();

        if (selected == null)
            return;

        RemovePaths(selected);
    }

    #region

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion
}
