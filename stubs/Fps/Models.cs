// Stand-in for the maker's NewPay client libraries (FpsRestClients, FpsSocketClients): the models the
// plug-in reads. The routes and JSON are this stand-in's own; stubs/NewPayServer answers the same.
using System;
using System.Collections.Generic;

namespace FpsRestClients.Models
{
    public class FpsSettings
    {
        public string ApiKey { get; set; }
        public int PayLifetimeInSecond { get; set; }
        public Uri Server { get; set; }
        public string UserToken { get; set; }
        public string PosKey { get; set; }
    }

    public class OrderItem
    {
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
        public string Title { get; set; }
    }

    public enum FpsResponseCode
    {
        Ok,
        Error
    }

    // Ok = 0; иначе номер ошибки сервера NewPay как есть.
    public enum FpsResponseCodeError
    {
        Ok = 0
    }

    public class FpsResponse
    {
        public FpsResponseCode Code { get; set; }
        public FpsResponseCodeError CodeError { get; set; }
        public string Error { get; set; }
    }

    public class FpsDataSocket
    {
        public string SocketServer { get; set; }
        public string AccessToken { get; set; }
    }

    public class FpsCreateResponse : FpsResponse
    {
        public string SaleToken { get; set; }
        public string QrKey { get; set; }
        public FpsDataSocket DataSocket { get; set; }
    }

    public class FpsCheckResponse : FpsResponse
    {
        public bool Result { get; set; }
    }

    public class FpsPos
    {
        public string Key { get; set; }
        public string Name { get; set; }
    }

    public class FpsPosResponse : FpsResponse
    {
        public List<FpsPos> Pos { get; set; } = new List<FpsPos>();
    }
}

namespace FpsSocketClients.Models
{
    public class DataPay
    {
        public decimal TotalCost { get; set; }
    }

    public class PaymentMessage
    {
        public bool Result { get; set; }
        public string SaleToken { get; set; }
        public DataPay DataPay { get; set; }
    }
}
