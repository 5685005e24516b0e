/*
 * Decides whether an order should be ignored by checking its items for a product with one fixed
 * name.
 */
using System;
using System.Linq;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Extensions
{
    public static class OrderExtensions
    {
        /// <summary>
        /// Ignored <see cref="IOrder"/>
        /// </summary>
        /// <param name="order">iiko заказ</param>
        /// <returns><c>true</c> если заказ нужно игнорировать <c>false</c> если заказ нужно учитывать </returns>
        public static bool CanIgnored(this IOrder order)
        {
            if (order is null) throw new ArgumentNullException(nameof(order));

            // Returns true as soon as one item qualifies. A null order throws, and an order with
            // no items gives false.
            return order.Items.Any(item => CanIgnored(item));
        }

        private static bool CanIgnored(this IOrderRootItem orderItem)
        {
            var orderProduct = orderItem as IOrderProductItem;
            // Items that are not product items never qualify. A product item qualifies when its
            // own product or any assigned modifier's product has the fixed name, ignoring case.
            if (orderProduct == null)
                return false;

            return orderProduct.Product.Name.Equals("Приятного аппетита", StringComparison.OrdinalIgnoreCase) ||
                   orderProduct.AssignedModifiers.Any(item =>
                       item.Product.Name.Equals("Приятного аппетита", StringComparison.OrdinalIgnoreCase));
        }
    }
}
