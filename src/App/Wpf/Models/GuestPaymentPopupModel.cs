/*
 * Data for the QR payment window shown to the guest. It holds fixed order details, a QR image of
 * the payment link, and a status message and QR visibility that change as the payment goes on.
 * Each Show method sets the message and either shows the QR (scan prompt) or collapses it (no
 * connection, success, cancel).
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QRCoder;

namespace Plugin.App.Wpf.Models
{
    public class GuestPaymentPopupModel : BaseModel
    {
        private const string ScanMessage = "Отсканируйте QR-код в приложении банка";

        public GuestPaymentPopupModel(string companyName, int orderNumber, DateTime createTime, decimal price, string qrLink)
        {
            CompanyName = companyName;
            OrderNumber = orderNumber;
            CreateTime = createTime;
            Price = price;
            QrImage = CreateQrImage(qrLink);
            Show(ScanMessage, Visibility.Visible);
        }

        public string CompanyName { get; }

        public int OrderNumber { get; }

        public DateTime CreateTime { get; }

        public decimal Price { get; }

        public ImageSource QrImage { get; }

        public string Message { get; private set; }

        public Visibility QrVisibility { get; private set; }

        public void ShowNoInternet() => Show("Нет связи с NewPay. Подождите, пожалуйста", Visibility.Collapsed);

        public void ShowYesInternet() => Show(ScanMessage, Visibility.Visible);

        public void ShowGratitude() => Show("Оплата прошла успешно. Спасибо!", Visibility.Collapsed);

        public void ShowCancel() => Show("Оплата отменена", Visibility.Collapsed);

        private void Show(string message, Visibility qrVisibility)
        {
            Message = message;
            QrVisibility = qrVisibility;
            // Both properties are notified because either may change on each call.
            OnPropertyChanged(nameof(Message));
            OnPropertyChanged(nameof(QrVisibility));
        }

        private static ImageSource CreateQrImage(string qrLink)
        {
            // A null link is encoded as an empty string. Error correction level Q keeps the code
            // readable with part of it damaged.
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(qrLink ?? string.Empty, QRCodeGenerator.ECCLevel.Q))
            {
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole stream during EndInit, so the image no longer needs the
                // stream afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                // Each QR module becomes a 20-pixel square in the PNG.
                image.StreamSource = new MemoryStream(new PngByteQRCode(data).GetGraphic(20));
                image.EndInit();
                // Freezing makes the image read-only and usable from threads other than the one
                // that built it.
                image.Freeze();
                return image;
            }
        }
    }
}
