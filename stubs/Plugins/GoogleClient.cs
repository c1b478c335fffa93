// Stand-in for Plugin.GoogleClient: the account signed in on the stand-in device is the setting
// ELNERA_DEVICE_ACCOUNT (an e-mail). With it set, a login completes with that account's profile;
// without it, the login is canceled.
using System;
using System.Threading.Tasks;
using Plugin.GoogleClient.Shared;

namespace Plugin.GoogleClient.Shared
{
    public enum GoogleActionStatus { Canceled, Unauthorized, Completed, Error }

    public class GoogleUser
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public Uri Picture { get; set; }
    }

    public class GoogleClientResultEventArgs<T> : EventArgs
    {
        public GoogleClientResultEventArgs(T data, GoogleActionStatus status, string message = "")
        {
            Data = data;
            Status = status;
            Message = message;
        }

        public T Data { get; }
        public GoogleActionStatus Status { get; }
        public string Message { get; }
    }
}

namespace Plugin.GoogleClient
{
    public interface IGoogleClientManager
    {
        string ActiveToken { get; }
        event EventHandler<GoogleClientResultEventArgs<GoogleUser>> OnLogin;
        void Logout();
        Task<GoogleClientResultEventArgs<GoogleUser>> LoginAsync();
    }

    public static class CrossGoogleClient
    {
        public static IGoogleClientManager Current { get; } = new DeviceGoogleClient();

        class DeviceGoogleClient : IGoogleClientManager
        {
            public string ActiveToken { get; private set; }
            public event EventHandler<GoogleClientResultEventArgs<GoogleUser>> OnLogin;

            public void Logout() => ActiveToken = null;

            public Task<GoogleClientResultEventArgs<GoogleUser>> LoginAsync()
            {
                var email = Environment.GetEnvironmentVariable("ELNERA_DEVICE_ACCOUNT");
                GoogleClientResultEventArgs<GoogleUser> result;
                if (string.IsNullOrEmpty(email))
                {
                    result = new GoogleClientResultEventArgs<GoogleUser>(null, GoogleActionStatus.Canceled, "User canceled");
                }
                else
                {
                    // ActiveToken is a random GUID made here, whereas the plugin holds the access
                    // token that Google issued at login.
                    ActiveToken = Guid.NewGuid().ToString("N");
                    var name = email.Split('@')[0];
                    // Picture points to a local file named after the account, not to a Google
                    // profile image.
                    var user = new GoogleUser { Id = name, Name = name, Email = email, Picture = new Uri("file:///" + name + ".png") };
                    result = new GoogleClientResultEventArgs<GoogleUser>(user, GoogleActionStatus.Completed);
                }
                OnLogin?.Invoke(this, result);
                return Task.FromResult(result);
            }
        }
    }
}
