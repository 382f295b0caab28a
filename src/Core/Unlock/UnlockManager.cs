using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.Services;
using Newtonsoft.Json;
using TinyIoC;

namespace GroundSchool.Core.Unlock
{
    /// <summary>Where the unlock codes are kept (the app keeps them in the registry).</summary>
    public interface IConfettiRepository
    {
        IEnumerable<string> Load();

        void Save(string confetti);

        void Clear();
    }

    /// <summary>
    /// Unlock codes ("confetti"): base64 of the licence's JSON, a dot, base64 of its RSA-SHA256 signature. Only the vendor's
    /// public key is here; its private half exists nowhere, so no valid code can be made from this repository.
    /// </summary>
    public class UnlockManager
    {
        const string PublicKey = "<RSAKeyValue><Modulus>zMwpbj6r0ejr9DNTenfi+Fc2KmfCSj6svBO57oWMCkdaNexUla3XK+xg1MdNmGUwJYY85+8ADg3upiCP/8NsTnMzn6OiXH8O5BH1UC5Atc1W89vkpcsIIga6P+k6QnbbC0GqWHqpjHpY93RDGjwWEGRWbGJ28QZp53xflTefXAsH1UyUhhZJpnEtA8KP9DlcH/ZZ9qTv3h58nsRoJgiU5VtI4VntYRbC4a07bfs5CpHkWMgYfKu4W546lwXBesYkBT1/t2j9PGZ7UnzzK42KMMhYX7GfnzwgIBZMXYYb8GfJutgUFJJJMvkc3TRHps2gQ+JXqdUBtz9tf0pg/SoxjQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        readonly IConfettiRepository repository;

        public UnlockManager(IConfettiRepository repository)
        {
            this.repository = repository;
        }

        public static UnlockManager Instance => TinyIoCContainer.Current.Resolve<UnlockManager>();

        /// <summary>The licensee of the stored codes (empty strings when there is none).</summary>
        public static UnlockUser User => Instance.Licences.FirstOrDefault()?.User ?? new UnlockUser();

        public int[] UnlockedGroupIds => Licences.SelectMany(l => l.Groups ?? new int[0]).Distinct().OrderBy(id => id).ToArray();

        public bool IsAtLeastOneGroupUnlocked => UnlockedGroupIds.Length > 0;

        public bool IsCurrentGroupUnlocked => UnlockedGroupIds.Contains(Setting.GroupId);

        public bool IsSiteLicense => Licences.Any(l => l.Site);

        /// <summary>The stored codes that verify.</summary>
        IEnumerable<Licence> Licences => repository.Load().Select(Read).Where(l => l != null);

        public bool IsValidConfetti(string confetti) => Read(confetti) != null;

        public void ProcessConfetti(string confetti)
        {
            if (IsValidConfetti(confetti))
                repository.Save(confetti.Trim());
        }

        public void Relock() => repository.Clear();

        /// <summary>Asks the licence server for the codes of this licensee; stores those that verify.</summary>
        public void UpdateConfettiFromServer()
        {
            var result = ApiCloudService.Default.PostAsync("licence/confetti", new { email = User.Email }).Sync();
            if (result.IsSuccess)
            {
                foreach (var code in result.Value["codes"]?.Values<string>() ?? new string[0])
                    ProcessConfetti(code);
            }
        }

        static Licence Read(string confetti)
        {
            var parts = (confetti ?? "").Trim().Split('.');
            if (parts.Length != 2)
                return null;
            try
            {
                var payload = Convert.FromBase64String(parts[0]);
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(PublicKey);
                    if (!rsa.VerifyData(payload, Convert.FromBase64String(parts[1]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                        return null;
                }
                return JsonConvert.DeserializeObject<Licence>(Encoding.UTF8.GetString(payload));
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException || e is JsonException)
            {
                return null;
            }
        }

        class Licence
        {
            public int[] Groups { get; set; }

            public bool Site { get; set; }

            public UnlockUser User { get; set; }
        }
    }

    public class UnlockUser
    {
        public string Email { get; set; } = "";

        public string FullName { get; set; } = "";

        public string CompanyLogoBase64 { get; set; } = "";

        /// <summary>The licence details as HTML.</summary>
        public string GetFormatterInfo() => Email == "" && FullName == ""
            ? "No unlock code is registered on this computer."
            : $"Licensed to: {FullName}<br/>Email: {Email}";
    }
}
