// Stand-in for Firebase Cloud Messaging (Firebase.Messaging): there is no push service here, so no
// token is ever received.
using System;

namespace Firebase.Messaging
{
    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; }
    }

    public sealed class FirebaseMessaging
    {
        FirebaseMessaging() { }

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
    }
}
