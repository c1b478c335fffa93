// Stand-in for Plugin.FacebookClient: the account signed in on the stand-in device is the setting
// ELNERA_DEVICE_ACCOUNT (an e-mail). With it set, a request completes with that account's profile;
// without it, the request is canceled.
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.FacebookClient.Abstractions;

namespace Plugin.FacebookClient.Abstractions
{
    public enum FacebookActionStatus { Canceled, Unauthorized, Completed, Error }

    public enum FacebookPermissionType { Read, Publish }

    public class FBEventArgs<T> : EventArgs
    {
        public FBEventArgs(T data, FacebookActionStatus status, string message = "")
        {
            Data = data;
            Status = status;
            Message = message;
        }

        public T Data { get; }
        public FacebookActionStatus Status { get; }
        public string Message { get; }
    }
}

namespace Plugin.FacebookClient
{
    public interface IFacebookClient
    {
        bool IsLoggedIn { get; }
        event EventHandler<FBEventArgs<string>> OnUserData;
        void Logout();
        Task<FBEventArgs<string>> RequestUserDataAsync(string[] fields, string[] permissions, FacebookPermissionType permissionType = FacebookPermissionType.Read);
    }

    public static class CrossFacebookClient
    {
        public static IFacebookClient Current { get; } = new DeviceFacebookClient();

        class DeviceFacebookClient : IFacebookClient
        {
            public bool IsLoggedIn { get; private set; }
            public event EventHandler<FBEventArgs<string>> OnUserData;

            public void Logout() => IsLoggedIn = false;

            /// <summary>
            /// Unlike the plugin, which logs in with the given permissions and then fetches the
            /// listed fields, this stub shows no login and ignores fields, permissions and
            /// permissionType; the profile has the same four keys for any request.
            /// </summary>
            public Task<FBEventArgs<string>> RequestUserDataAsync(string[] fields, string[] permissions, FacebookPermissionType permissionType = FacebookPermissionType.Read)
            {
                var email = Environment.GetEnvironmentVariable("ELNERA_DEVICE_ACCOUNT");
                FBEventArgs<string> result;
                if (string.IsNullOrEmpty(email))
                {
                    result = new FBEventArgs<string>(null, FacebookActionStatus.Canceled, "User canceled");
                }
                else
                {
                    IsLoggedIn = true;
                    var name = email.Split('@')[0];
                    var profile = JsonConvert.SerializeObject(new { id = name, first_name = name, last_name = "", email });
                    result = new FBEventArgs<string>(profile, FacebookActionStatus.Completed);
                }
                OnUserData?.Invoke(this, result);
                return Task.FromResult(result);
            }
        }
    }
}
