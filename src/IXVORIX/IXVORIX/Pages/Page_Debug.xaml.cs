/*
 * Debug page that only runs the XAML setup and the shared page initialisation; its click handler
 * has an empty body.
 */
using Acr.UserDialogs;
using IXVORIX.Api.Models;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IXVORIX.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page_Debug : ContentPage
    {
        public Page_Debug()
        {
            InitializeComponent();
            Libs.PageInit(this);


        }


        void Handle_Clicked(object sender, EventArgs e)
        {
        }
    }

}
