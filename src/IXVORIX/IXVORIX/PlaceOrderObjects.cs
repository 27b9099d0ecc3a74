/*
 * Plain data holders for placing an order. The two types for SF lockers and self-take points share
 * code, name, district, full address and opening hours; lockers add region, routing and an isHot
 * flag. LastPlacedOrder records the choices made in the previous order.
 */
namespace IXVORIX
{
    public class SFLockerObject
    {
        public string address_code;
        public string ship_name;
        public string allotRouter;
        public string district;
        public string fulladdress;
        public string region;
        public string sunday_hour;
        public string working_hour;
        public bool isHot;
    }

    public class SFSelftakeObject
    {
        public string address_code;
        public string ship_name;
        public string district;
        public string fulladdress;
        public string sunday_hour;
        public string working_hour;
    }

    // kept as JSON under "last_placed_order_object"
    public class LastPlacedOrder
    {
        public string ship_id;
        public string sf_code;
        public string sf_sublocker;
        public string base_id;
        public string ship_name_long;
        /// <summary>
        /// The only numeric field here; the others are strings.
        /// </summary>
        public int selected_region;
    }
}
