// Stand-in for Xamarin.Forms Application: Current, MainPage, the lifecycle (SendStart/SendSleep/SendResume,
// called by the text phone) and Properties kept in a JSON file so that they last from one start to the next.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        static Application current;
        IDictionary<string, object> properties;
        bool started;

        public Application()
        {
            current = this;
        }

        public static Application Current
        {
            get { return current; }
            set { current = value; }
        }

        /// <summary>The file Properties are loaded from and saved to (env IXVORIX_PROPERTIES, else "ixvorix.properties.json").</summary>
        public static string PropertiesFile { get; set; } = Environment.GetEnvironmentVariable("IXVORIX_PROPERTIES") ?? "ixvorix.properties.json";

        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        public Page MainPage
        {
            get { return GetField<Page>(); }
            set
            {
                var old = MainPage;
                if (old == value)
                {
                    return;
                }
                if (started)
                {
                    old?.SendDisappearing();
                }
                RemoveLogicalChild(old);
                SetField(value);
                AddLogicalChild(value);
                if (started)
                {
                    value?.SendAppearing();
                }
            }
        }

        public IDictionary<string, object> Properties
        {
            get
            {
                if (properties == null)
                {
                    properties = new Dictionary<string, object>();
                    if (File.Exists(PropertiesFile))
                    {
                        var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
                        var loaded = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(PropertiesFile), settings);
                        if (loaded != null)
                        {
                            properties = loaded;
                        }
                    }
                }
                return properties;
            }
        }

        public Task SavePropertiesAsync()
        {
            File.WriteAllText(PropertiesFile, JsonConvert.SerializeObject(Properties, Formatting.Indented));
            return Task.CompletedTask;
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        /// <summary>The app starts: OnStart, then the page on top appears.</summary>
        public void SendStart()
        {
            started = true;
            OnStart();
            MainPage?.SendAppearing();
        }

        /// <summary>The app goes to the background: OnSleep, and Properties are saved.</summary>
        public void SendSleep()
        {
            OnSleep();
            SavePropertiesAsync();
        }

        public void SendResume()
        {
            OnResume();
        }
    }
}
