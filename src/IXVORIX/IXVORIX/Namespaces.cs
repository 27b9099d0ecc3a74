// Namespaces and types that the app's files name in using lines and that hold nothing the app uses.

namespace IXVORIX.Models { }
namespace IXVORIX.Lang { }
namespace IXVORIX.Managers { }
namespace IXVORIX.Classes { }
namespace IXVORIX.OtherClass { }
namespace IXVORIX.AlertWrapper { }
namespace IXVORIX.PagesComponent { }
namespace IXVORIX.Api.Models { }
namespace IXVORIX.DataAccess.RestApi { }
namespace IXVORIX.Services.Manager { }
namespace IXVORIX.CustomRenderer { }
namespace IXVORIX.CustomClass.RegisteredGoodLayoutObject { }
namespace IXVORIX.SwipePages { }
namespace IXVORIX.Pages.Popup { }
namespace IXVORIX.Pages.PopUp { }

namespace IXVORIX
{
    /// <summary>
    /// These hold nothing. Removing one breaks every file that names it.
    /// </summary>
    public static class Interfaces { }

    public static class HttpServices { }
}

namespace IXVORIX.Data
{
    /// <summary>
    /// Empty. Other files name it.
    /// </summary>
    public static class Message { }
}
