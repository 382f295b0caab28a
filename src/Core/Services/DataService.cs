using GroundSchool.Core.DataModels.UserDatabase;

namespace GroundSchool.Core.Services
{
    /// <summary>The user's data on this device.</summary>
    public class DataService
    {
        /// <summary>Forgets the cloud account (when a site-licence user signs out).</summary>
        public void ClearCloudCredentials()
        {
            UserSetting.IsCloudLoggedIn = false;
            UserSetting.Email = string.Empty;
            UserSetting.Password = string.Empty;
        }
    }
}
