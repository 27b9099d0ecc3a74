/*
 * Request bodies posted to the app's action endpoints. The generic classes keep tuple-style field
 * names, and JsonProperty renames each one when Newtonsoft.Json serialises, so the JSON carries
 * the key the server expects. The type parameters decide whether a value goes out as a JSON string
 * or number. The non-generic classes have no attributes, so their field names are the keys. Every
 * constructor copies its arguments into fields in parameter order, so argument order must follow
 * the key order.
 */
using Newtonsoft.Json;

namespace IXVORIX
{
    // Request bodies: each serialises to the keys its siblings send for the same action.

    // forget_username_request_sms
    public class TelPostAction<T1, T2>
    {
        /// <summary>
        /// new TelPostAction&lt;string, string&gt;("forget_username_request_sms", "12345678")
        /// serialises to {"action":"forget_username_request_sms","tel":"12345678"}.
        /// </summary>
        [JsonProperty("action")] public T1 Item1;
        [JsonProperty("tel")] public T2 Item2;

        public TelPostAction(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }
    }

    // Page_Browser OutgoingLogistic parameters
    public class OutgoingLogisticParams<T1, T2>
    {
        /// <summary>
        /// There is no action key, since these are parameters passed to a page and not a post
        /// action.
        /// </summary>
        [JsonProperty("parcel_id")] public T1 Item1;
        [JsonProperty("ship_name")] public T2 Item2;

        public OutgoingLogisticParams(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }
    }

    // payment actions of one parcel
    public class ParcelPostAction<T1, T2, T3, T4>
    {
        [JsonProperty("action")] public T1 Item1;
        [JsonProperty("username")] public T2 Item2;
        /// <summary>
        /// The account password travels in each of these bodies along with the username.
        /// </summary>
        [JsonProperty("password")] public T3 Item3;
        [JsonProperty("parcel_id")] public T4 Item4;

        public ParcelPostAction(T1 item1, T2 item2, T3 item3, T4 item4)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
            Item4 = item4;
        }
    }

    // simple_selftake_fee_calculator
    public class WeightPostAction<T1, T2, T3>
    {
        [JsonProperty("action")] public T1 Item1;
        [JsonProperty("userid")] public T2 Item2;
        /// <summary>
        /// T3 decides the JSON type: an int 5 gives "weight":5, while a string "5" gives
        /// "weight":"5".
        /// </summary>
        [JsonProperty("weight")] public T3 Item3;

        public WeightPostAction(T1 item1, T2 item2, T3 item3)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
        }
    }

    // simple_delivery_fee_calculator
    public class WeightAreaPostAction<T1, T2, T3, T4>
    {
        [JsonProperty("action")] public T1 Item1;
        [JsonProperty("userid")] public T2 Item2;
        [JsonProperty("weight")] public T3 Item3;
        /// <summary>
        /// Same keys as WeightPostAction plus area, for fee requests that depend on the delivery
        /// region.
        /// </summary>
        [JsonProperty("area")] public T4 Item4;

        public WeightAreaPostAction(T1 item1, T2 item2, T3 item3, T4 item4)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
            Item4 = item4;
        }
    }

    // dimensional_weight_calculator
    public class DimensionsPostAction<T1, T2, T3, T4, T5>
    {
        [JsonProperty("action")] public T1 Item1;
        [JsonProperty("userid")] public T2 Item2;
        /// <summary>
        /// dx, dy and dz each have their own type parameter, so the three sizes may even be sent as
        /// different JSON types.
        /// </summary>
        [JsonProperty("dx")] public T3 Item3;
        [JsonProperty("dy")] public T4 Item4;
        [JsonProperty("dz")] public T5 Item5;

        public DimensionsPostAction(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
            Item4 = item4;
            Item5 = item5;
        }
    }

    // get_address_code_list
    public class RequestParams<T1, T2, T3>
    {
        /// <summary>
        /// Sends the same three keys as BaseProgressDataSourcePostAction, but with caller-chosen
        /// value types.
        /// </summary>
        [JsonProperty("action")] public T1 Item1;
        [JsonProperty("username")] public T2 Item2;
        [JsonProperty("password")] public T3 Item3;

        public RequestParams(T1 item1, T2 item2, T3 item3)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
        }
    }

    // get_base_ship_charge
    public class BaseProgressDataSourcePostAction
    {
        /// <summary>
        /// Without JsonProperty the field names are the JSON keys, so renaming a field changes what
        /// the server receives.
        /// </summary>
        public string action;
        public string username;
        public string password;

        public BaseProgressDataSourcePostAction(string action, string username, string password)
        {
            this.action = action;
            this.username = username;
            this.password = password;
        }
    }

    // available_ship_by_ship_ids_and_parcels
    public class MultipleParcelPostAction
    {
        public string action;
        public string username;
        public string password;
        /// <summary>
        /// Serialised as a JSON array of strings. A null array is written as null, because
        /// Newtonsoft.Json includes null values by default.
        /// </summary>
        public string[] incoming_parcel_id_array;
        public string address_id;
        /// <summary>
        /// An int, so it is sent as a JSON number and never as text.
        /// </summary>
        public int region_tier;
        public string base_id;

        public MultipleParcelPostAction(string action, string username, string password, string[] incoming_parcel_id_array, string address_id, int region_tier, string base_id)
        {
            this.action = action;
            this.username = username;
            this.password = password;
            this.incoming_parcel_id_array = incoming_parcel_id_array;
            this.address_id = address_id;
            this.region_tier = region_tier;
            this.base_id = base_id;
        }
    }

    // get_sf_locker_list, get_sf_selftake_list
    public class DistrictRegionShipIDPostAction
    {
        public string action;
        public string username;
        public string password;
        /// <summary>
        /// Device id, OS and locale are sent along with the address and ship selection for these
        /// list requests.
        /// </summary>
        public string device_id;
        public string device_OS;
        public string locale;
        public string address_id;
        public int region_tier;
        public string ship_id;

        public DistrictRegionShipIDPostAction(string action, string username, string password, string device_id, string device_OS, string locale, string address_id, int region_tier, string ship_id)
        {
            this.action = action;
            this.username = username;
            this.password = password;
            this.device_id = device_id;
            this.device_OS = device_OS;
            this.locale = locale;
            this.address_id = address_id;
            this.region_tier = region_tier;
            this.ship_id = ship_id;
        }
    }
}
