using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace GUI.Services.WebAddresses
{
    /// <summary>The web addresses of the product, read from a JSON resource of the application.</summary>
    public class AddressService
    {
        public static AddressService Current { get; private set; } = new AddressService();

        public string HomePage { get; set; }
        public string SupportPage { get; set; }
        public string PrivacyPolicy { get; set; }
        public string Newsletter { get; set; }
        public string OrderPage { get; set; }
        public string FaceBook { get; set; }
        public string Twitter { get; set; }

        /// <summary>Reads the addresses from the embedded resource of the page's assembly.</summary>
        public static async Task InitAddressServiceAsync(Page page, string resourceName)
        {
            using (var stream = page.GetType().GetTypeInfo().Assembly.GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(stream))
                Current = JsonConvert.DeserializeObject<AddressService>(await reader.ReadToEndAsync());
        }
    }
}
