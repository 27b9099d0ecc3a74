using Newtonsoft.Json;
using Plugin.SecureStorage;
using System;
using System.Security.Cryptography;
using System.Text;

namespace IXVORIX
{
    // The logged-in account, kept AES-encrypted in Application.Current.Properties under a random key of this install that
    // stays in the phone's key store (Plugin.SecureStorage).
    public static class UserAccountManager
    {
        const string KEY_UserAccount = "user_account_aes";

        // where older versions kept the account (Plugin.SecureStorage)
        const string SS_UserID = "user_id";
        const string SS_Username = "username";
        const string SS_UserPassword = "password";
        const string SS_UserTel = "user_tel";
        const string SS_WarehouseID = "warehouse_id";

        /// <summary>
        /// This key is left out of the migration's delete list. The stored account can be read only
        /// while this key remains.
        /// </summary>
        const string SS_AesKey = "user_account_aes_key";

        class Account
        {
            public string user_id;
            public string user_name;
            public string password;
            public string tel;
            public string warehouse_id;
        }

        /// <summary>
        /// Every getter decrypts the account again. Reading two of them can mix two accounts if a
        /// login happens between the reads.
        /// </summary>
        public static string UserID => Load()?.user_id;
        public static string Username => Load()?.user_name;
        public static string UserPassword => Load()?.password;
        public static string UserTel => Load()?.tel;

        public static bool IsUserLoggedIn()
        {
            Account account = Load();
            // Only the id, name and password must be present; tel and warehouse_id may be empty.
            return account != null && !string.IsNullOrEmpty(account.user_id) && !string.IsNullOrEmpty(account.user_name) && !string.IsNullOrEmpty(account.password);
        }

        public static void UserLoggedIn(string user_id, string user_name, string password, string tel, string warehouse_id)
        {
            Save(new Account { user_id = user_id, user_name = user_name, password = password, tel = tel, warehouse_id = warehouse_id });
        }

        public static void UserLoggedOut()
        {
            Xamarin.Forms.Application.Current.Properties.Remove(KEY_UserAccount);
            Xamarin.Forms.Application.Current.SavePropertiesAsync();
        }

        public static void MergerFromCrossSecureStorageToAes()
        {
            var storage = CrossSecureStorage.Current;
            // The old username key marks an install that has not been migrated yet.
            if (!storage.HasKey(SS_Username))
                return;

            // An account already kept in the new form wins over the old values.
            if (!IsUserLoggedIn())
            {
                UserLoggedIn(storage.GetValue(SS_UserID), storage.GetValue(SS_Username), storage.GetValue(SS_UserPassword),
                    storage.GetValue(SS_UserTel), storage.GetValue(SS_WarehouseID));
            }

            // The old entries are removed even when they were not copied, so the migration runs at
            // most once.
            foreach (string key in new[] { SS_UserID, SS_Username, SS_UserPassword, SS_UserTel, SS_WarehouseID })
            {
                if (storage.HasKey(key))
                    storage.DeleteKey(key);
            }
        }

        static byte[] AesKey()
        {
            string key = CrossSecureStorage.Current.GetValue(SS_AesKey);
            if (key == null)
            {
                // 32 random bytes give an AES-256 key. It is kept as hyphenated hex, e.g.
                // "1F-A0-…".
                key = BitConverter.ToString(RandomNumberGenerator.GetBytes(32));
                CrossSecureStorage.Current.SetValue(SS_AesKey, key);
            }
            return Libs.StringToBytes(key);
        }

        static void Save(Account account)
        {
            byte[] plain = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(account));
            using (Aes aes = Aes.Create())
            {
                aes.Key = AesKey();
                // A fresh IV on every save means saving the same account twice gives different
                // text.
                aes.GenerateIV();
                byte[] cipher = aes.EncryptCbc(plain, aes.IV);
                // The stored form is the IV followed by the ciphertext, both in the same
                // hyphenated hex form. Load depends on this order.
                Libs.SetKeyProperty(KEY_UserAccount, BitConverter.ToString(aes.IV) + "-" + BitConverter.ToString(cipher));
            }
        }

        static Account Load()
        {
            string stored = Libs.GetKeyProperty(KEY_UserAccount);
            if (string.IsNullOrEmpty(stored))
                return null;
            try
            {
                byte[] bytes = Libs.StringToBytes(stored);
                using (Aes aes = Aes.Create())
                {
                    aes.Key = AesKey();
                    // The AES IV is always 16 bytes, one block. The first 16 bytes are the IV and
                    // the rest is the ciphertext.
                    byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(bytes, 16, bytes.Length - 16), new ReadOnlySpan<byte>(bytes, 0, 16));
                    return JsonConvert.DeserializeObject<Account>(Encoding.UTF8.GetString(plain));
                }
            }
            catch (CryptographicException)
            {
                // written under another key: not readable here
                return null;
            }
        }
    }
}
