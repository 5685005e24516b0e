using Plugin.App.Enums;

namespace Plugin.App.Models
{
    /// <summary>
    /// Запрос к NewPay, который повторяется, пока сервер недоступен
    /// </summary>
    public class NewPayRequest
    {
        public NewPayRequestType Type { get; set; }
        public string SaleToken { get; set; }
    }
}
