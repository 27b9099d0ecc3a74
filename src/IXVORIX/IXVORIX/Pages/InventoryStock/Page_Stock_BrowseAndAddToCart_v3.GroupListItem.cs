/*
 * Adds two Color properties to the nested GroupListItem class, for a tag's text and background.
 */
using Xamarin.Forms;

namespace IXVORIX.Pages.InventoryStock
{
    public partial class Page_Stock_BrowseAndAddToCart_v3
    {
        partial class GroupListItem
        {
            public Color tag_text_color { get; set; }
            public Color tag_background_color { get; set; }
        }
    }
}
