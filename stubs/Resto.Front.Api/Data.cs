// Stand-in for iikoFront's data types (Resto.Front.Api.Data.*): the interfaces the plug-in reads,
// and plain classes that the in-memory host (FrontHost.cs) and its callers fill.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Resto.Front.Api.Data.Payments;

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        int Number { get; }
        DateTime OpenTime { get; }
        decimal ResultSum { get; }
        decimal ProcessedPaymentsSum { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
    }

    public interface IProduct
    {
        string Name { get; }
        decimal Price { get; }
    }

    public interface IOrderRootItem
    {
    }

    public interface IOrderModifierItem
    {
        IProduct Product { get; }
        decimal ResultSum { get; }
    }

    public interface IOrderProductItem : IOrderRootItem
    {
        IProduct Product { get; }
        decimal Amount { get; }
        decimal Price { get; }
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderServiceItem : IOrderRootItem
    {
        IProduct Service { get; }
        decimal Price { get; }
    }

    public interface ISimpleModifier
    {
        IProduct Product { get; }
    }

    public interface IGroupModifier
    {
        IReadOnlyList<ISimpleModifier> Items { get; }
    }

    public interface IOrderCompoundItemComponent
    {
        IProduct Product { get; }
        decimal Price { get; }
    }

    public interface IOrderCompoundItem : IOrderRootItem
    {
        decimal Amount { get; }
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
        IReadOnlyList<IGroupModifier> AvailableCommonGroupModifiers { get; }
        IReadOnlyList<ISimpleModifier> AvailableCommonSimpleModifiers { get; }
        IReadOnlyList<IGroupModifier> AvailableComponentGroupModifiers { get; }
        IReadOnlyList<ISimpleModifier> AvailableComponentSimpleModifiers { get; }
    }

    public class Product : IProduct
    {
        public string Name { get; set; }
        public decimal Price { get; set; }
    }

    public class OrderModifierItem : IOrderModifierItem
    {
        public IProduct Product { get; set; }
        public decimal ResultSum { get; set; }
    }

    public class OrderProductItem : IOrderProductItem
    {
        public IProduct Product { get; set; }
        public decimal Amount { get; set; } = 1;
        public decimal Price { get; set; }
        public List<OrderModifierItem> Modifiers { get; } = new List<OrderModifierItem>();
        public IReadOnlyList<IOrderModifierItem> AssignedModifiers => Modifiers;
    }

    public class Order : IOrder
    {
        public int Number { get; set; }
        public DateTime OpenTime { get; set; } = DateTime.Now;
        /// <summary>
        /// ResultSum and ProcessedPaymentsSum are plain values the caller sets, and nothing here
        /// recomputes them from Items or Payments; adding or deleting payments through the host
        /// leaves both unchanged, unlike iikoFront, which derives these sums from the order itself.
        /// </summary>
        public decimal ResultSum { get; set; }
        public decimal ProcessedPaymentsSum { get; set; }
        public List<IOrderRootItem> OrderItems { get; } = new List<IOrderRootItem>();
        public List<IPaymentItem> PaymentItems { get; } = new List<IPaymentItem>();
        public IReadOnlyList<IOrderRootItem> Items => OrderItems;
        public IReadOnlyList<IPaymentItem> Payments => PaymentItems;
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public enum PaymentTypeKind
    {
        Cash,
        Card,
        External
    }

    public interface IPaymentType
    {
        Guid Id { get; }
        string Name { get; }
        PaymentTypeKind Kind { get; }
    }

    public interface IPaymentItem
    {
        bool IsPrepay { get; }
        IPaymentType Type { get; }
        decimal Sum { get; }
    }

    public class ExternalPaymentItemAdditionalData
    {
        public string CustomData { get; set; }
    }

    public class PaymentType : IPaymentType
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public PaymentTypeKind Kind { get; set; }
    }

    public class PaymentItem : IPaymentItem
    {
        public bool IsPrepay { get; set; }
        public IPaymentType Type { get; set; }
        public decimal Sum { get; set; }
        public ExternalPaymentItemAdditionalData AdditionalData { get; set; }
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface IPointOfSale
    {
    }

    public interface IRestaurant
    {
        string CompanyName { get; }
    }

    public interface ITerminal
    {
        Guid Id { get; }
        string Name { get; }
    }

    public class Restaurant : IRestaurant
    {
        public string CompanyName { get; set; }
    }

    public class Terminal : ITerminal
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
    }
}

namespace Resto.Front.Api.Data.Organization.Sections
{
    public interface IPrinterRef
    {
    }
}

namespace Resto.Front.Api.Data.Print
{
    public class Document
    {
        public XElement Markup { get; set; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }
}
