/*
 * Encodes a string as a QR code bitmap and keeps that string so the copy button can put it on the
 * clipboard. The cancel button calls App.DoCancelQrCodePolling.
 */
using System;
using System.IO;
using QRCoder;
using Avalonia;
using Avalonia.Media;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;

namespace Zenvafen.App.Vault.Avalonia.Controls;

public partial class QrPanel : ZenvafenViewBase
{
  /// <summary>
  /// The last text passed to SetQrCodeContent; stays null until that method is first called.
  /// </summary>
  private string? QrCodeContent;

  public QrPanel()
  {
    InitializeComponent();
  }

  public void SetQrCodeContent(string qrCodeContent)
  {
    QrCodeContent = qrCodeContent;
    QRCodeGenerator qrGenerator = new QRCodeGenerator();
    // Level L is the lowest error correction, leaving the most room for data.
    QRCodeData qrCodeData = qrGenerator.CreateQrCode(qrCodeContent, QRCodeGenerator.ECCLevel.L);
    PngByteQRCode qrCode = new PngByteQRCode(qrCodeData);
    // Draws each QR module as 3 by 3 pixels.
    byte[] imageData = qrCode.GetGraphic(3);
    using (MemoryStream ms = new MemoryStream(imageData))
    {
      Bitmap bitmap = new Bitmap(ms);
      QrImage.Source = bitmap;
      QrImage.IsVisible = true;
    }
  }

  public void OnCopyQrCodeClicked(object sender, RoutedEventArgs e)
  {
    // Queues the asynchronous clipboard write on the UI thread.
    Dispatcher.UIThread.Post(async () =>
     {
       await Window.Clipboard.SetTextAsync(QrCodeContent);
     });
  }

  private void Button_Cancel_Clicked(object? sender, RoutedEventArgs args)
  {
   App.DoCancelQrCodePolling();
  }

  public void SetTitle(string title, string subtitle)
  {
    Header.Title = title;
    Header.Subtitle = subtitle;
  }
}
