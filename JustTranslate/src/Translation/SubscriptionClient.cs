using System;
using System.Threading.Tasks;

namespace JustTranslate.Translation
{
    public class SubscriptionClient
    {
        /// <summary>
        /// PublicationOnly lets racing threads each build an instance while only one is ever
        /// published as Current.
        /// </summary>
        static Lazy<SubscriptionClient> implementation = new Lazy<SubscriptionClient>(() => new SubscriptionClient(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

        public static bool IsSupported => implementation.Value is null ? false : true;

        public static SubscriptionClient Current { get => implementation.Value; }

        public bool IsDemo { get; private set; }

        /// <summary>
        /// Returns the number of characters that may be sent. For unregistered users a length over
        /// DEMO_TEXT_LIMIT is cut to that limit, so 5000 with a limit of 1000 gives 1000; a length
        /// at or under the limit comes back unchanged.
        /// </summary>
        public async Task<int> AddTranslationTransactionAsync(string sourceLanguage, string targetLanguage, int length)
        {
 
            // Awaited on every call, so IsDemo always reflects the latest registration status
            // before the length is adjusted.
            var isRegistered = await GUI.Registration.RegistationController.Current.Status;
            IsDemo = (isRegistered != GUI.Registration.RegistrationResult.Success);
            if (IsDemo && length > TranslationController.Current.DEMO_TEXT_LIMIT)
                length = TranslationController.Current.DEMO_TEXT_LIMIT;

            return await Task.FromResult(length);
        }

        public Task<string> GetSubscriptionId()
        {
            return Task.FromResult("Xmas42");
        }

    }
}
