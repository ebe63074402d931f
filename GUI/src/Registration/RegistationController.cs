using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GUI.Services.Settings;
using GUI.Services.WebAddresses;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace GUI.Registration
{
    public enum RegistrationResult
    {
        Failed,
        NotActivated,
        Success,
        Activated,
        Deactivated,
        Exceeded
    }

    /// <summary>
    /// The licence: the registration model kept in the settings, and activation, deactivation and validation,
    /// which only the licence server can grant.
    /// </summary>
    public class RegistationController
    {
        const string ModelKey = "registration_model";
        const string LicenseServer = "https://licensing.example/v1/";

        static readonly Lazy<RegistationController> _instance = new Lazy<RegistationController>(() => new RegistationController());
        static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        RegistrationResult _lastValidation = RegistrationResult.NotActivated;

        public static RegistationController Current => _instance.Value;

        /// <summary>This build is sold outside an app store: EULA, nag screen and trial clock apply.</summary>
        public bool IsStoreProduct => false;

        public bool IsTrialVersion => _lastValidation != RegistrationResult.Success;

        public RegistrationModel Model { get; set; }

        /// <summary>The result of the last validation, without asking the server again.</summary>
        public Task<RegistrationResult> Status => ValidateLicenseAsync(false);

        /// <summary>Only a store trial expires on a date; this build meters its trial time instead.</summary>
        public Task<DateTime?> GetExpirationDateAsync() => Task.FromResult<DateTime?>(null);

        public Task<RegistrationModel> LoadModelAsync(bool reload)
        {
            if (Model == null || reload)
            {
                var json = AppSettings.Current.GetValueOrDefault(ModelKey, (string)null);
                Model = string.IsNullOrEmpty(json) ? new RegistrationModel() : JsonConvert.DeserializeObject<RegistrationModel>(json);
            }
            return Task.FromResult(Model);
        }

        public Task SaveModelAsync(RegistrationModel model)
        {
            Model = model;
            AppSettings.Current.AddOrUpdateValue(ModelKey, JsonConvert.SerializeObject(model));
            return Task.CompletedTask;
        }

        /// <summary>
        /// A serial number is groups of letters and digits whose last two characters are the hexadecimal
        /// CRC-8 of the others, e.g. "ABCD-EFGH-IJKL-xx"; only the licence server tells whether it is sold.
        /// </summary>
        public bool CheckSerialNumber(string serialNumber)
        {
            if (string.IsNullOrWhiteSpace(serialNumber))
                return false;
            var plain = Regex.Replace(serialNumber.Trim().ToUpperInvariant(), "[- ]", "");
            if (!Regex.IsMatch(plain, "^[0-9A-Z]{10,}$"))
                return false;
            var body = plain.Substring(0, plain.Length - 2);
            return Crc8.Checksum(body).ToString("X2") == plain.Substring(plain.Length - 2);
        }

        /// <summary>With online set, asks the licence server whether the activated licence is valid.</summary>
        public async Task<RegistrationResult> ValidateLicenseAsync(bool online)
        {
            if (!online)
                return _lastValidation;
            var model = await LoadModelAsync(true);
            if (!model.IsActivated)
                return _lastValidation = RegistrationResult.NotActivated;
            var answer = await AskServerAsync("validate", model);
            return _lastValidation = answer == "valid" ? RegistrationResult.Success : RegistrationResult.Failed;
        }

        public async Task<RegistrationResult> ActivateApplicationAsync()
        {
            var answer = await AskServerAsync("activate", Model);
            if (answer == "activated")
                return RegistrationResult.Activated;
            return answer == "exceeded" ? RegistrationResult.Exceeded : RegistrationResult.Failed;
        }

        public async Task<RegistrationResult> DeactivateApplicationAsync()
        {
            var answer = await AskServerAsync("deactivate", Model);
            return answer == "deactivated" ? RegistrationResult.Deactivated : RegistrationResult.Failed;
        }

        public Task PurchaseFullVersionAsync()
        {
            Device.OpenUri(new Uri(AddressService.Current.OrderPage));
            return Task.CompletedTask;
        }

        /// <summary>Posts the model to the licence server; returns its status word, or null when it refuses or cannot be reached.</summary>
        static async Task<string> AskServerAsync(string task, RegistrationModel model)
        {
            try
            {
                var content = new FormUrlEncodedContent(model.ToDictionary());
                using (var response = await Client.PostAsync(LicenseServer + task, content).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                        return null;
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    var answer = JsonConvert.DeserializeObject<Dictionary<string, string>>(body);
                    return answer != null && answer.TryGetValue("status", out var status) ? status : null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
