/*
 * Searches a category, group and stock item tree for a stock code, and works out how many more
 * units of a code a cart may still take. CalculateBuyableAmount looks the item up with
 * SearchStockItemInCategory, then starts from its stock less what the cart uses. It caps that by
 * the purchase limit and, for a bundle, by the stock left of each part. UsedInCart counts units
 * used both directly and inside bundle orders, and ParseInt turns the server's numeric strings
 * into ints.
 */
namespace IXVORIX
{
    public static class InventoryHelper
    {
        /// <summary>
        /// Returns the first item whose stock_code matches, in category, group and item order, or
        /// null if none matches. Null categories and null group lists are skipped.
        /// </summary>
        public static InventoryStockItem SearchStockItemInCategory(InventoryCategory[] categories, string stock_code)
        {
            foreach (InventoryCategory category in categories)
            {
                if (category?.inventoryGroups == null)
                    continue;
                foreach (InventoryGroup group in category.inventoryGroups)
                {
                    if (group?.inventoryStockItems == null)
                        continue;
                    foreach (InventoryStockItem item in group.inventoryStockItems)
                    {
                        if (item.stock_code == stock_code)
                            return item;
                    }
                }
            }
            return null;
        }

        // How many more units of stock_code the cart may take: its stock (and the stock of what a bundle holds)
        // less what the cart already uses, and its purchase limit less what the cart already has of it.
        public static int CalculateBuyableAmount(InventoryCategory[] categories, PlaceOrderObject.InventoryOrder[] cart, string stock_code)
        {
            InventoryStockItem item = SearchStockItemInCategory(categories, stock_code);
            if (item == null)
                return 0;

            // Counts only direct orders of this code. It is used for the purchase limit, while
            // UsedInCart also counts units inside bundles for the stock check.
            int inCart = 0;
            foreach (PlaceOrderObject.InventoryOrder order in cart)
            {
                if (order.item.stock_code == stock_code)
                    inCart += order.OrderAmount;
            }

            // Example: stock_qty "10", with 2 ordered directly and one bundle order holding 3 of
            // this code, gives 10 - (2 + 3) = 5.
            int buyable = ParseInt(item.stock_qty) - UsedInCart(cart, stock_code);

            int limit = ParseInt(item.purchase_limit);
            // A limit of 0, or one that does not parse, means no cap. With limit "4" and 2 already
            // in the cart, the result drops from 5 to 2.
            if (limit > 0 && limit - inCart < buyable)
                buyable = limit - inCart;

            if (item.is_bundle == "1" && item.bundle_contents != null)
            {
                foreach (InventoryStockItem.BundleContent content in item.bundle_contents)
                {
                    if (content.qty <= 0)
                        continue;
                    InventoryStockItem part = SearchStockItemInCategory(categories, content.stock_code);
                    int partLeft = part == null ? 0 : ParseInt(part.stock_qty) - UsedInCart(cart, content.stock_code);
                    // Integer division gives the whole bundles each part can still fill. A part
                    // with 7 in stock, 1 used in the cart and 2 needed per bundle allows 6 / 2 = 3
                    // bundles. A part that cannot be found counts as 0 left, and parts with qty 0
                    // or less are skipped.
                    if (partLeft / content.qty < buyable)
                        buyable = partLeft / content.qty;
                }
            }

            // The result is the smallest of the three bounds. It can be 0 or below once the cart
            // already takes all the stock.
            return buyable;
        }

        // units of stock_code the cart takes, directly and inside bundles
        static int UsedInCart(PlaceOrderObject.InventoryOrder[] cart, string stock_code)
        {
            int used = 0;
            foreach (PlaceOrderObject.InventoryOrder order in cart)
            {
                if (order.item.stock_code == stock_code)
                    used += order.OrderAmount;
                if (order.item.is_bundle == "1" && order.item.bundle_contents != null)
                {
                    foreach (InventoryStockItem.BundleContent content in order.item.bundle_contents)
                    {
                        // Each bundle order adds its content's qty times the number of bundles
                        // ordered, so 2 bundles holding 3 each add 6.
                        if (content.stock_code == stock_code)
                            used += content.qty * order.OrderAmount;
                    }
                }
            }
            return used;
        }

        static int ParseInt(string value)
        {
            // If TryParse fails, result stays 0, so null, empty or non-numeric text reads as 0.
            int.TryParse(value, out int result);
            return result;
        }
    }
}
