/*
 * Stream kinds, stream message kinds, and callback delegates for Twitter requests and streamed
 * responses.
 */
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace Twitter
{
    public enum StreamType
    {
        PublicFilter,
        PublicSample,
        User,
        Site
    }

    public enum StreamMessageType
    {
        Tweet,
        StatusDeletionNotice,
        LocationDeletionNotice,
        LimitNotice,
        WithheldContentNotice,
        DisconnectMessage,
        StallWarning,
        FriendsList,
        FriendsListStr,
        DirectMessage,
        StreamEvent,
        /// <summary>
        /// None is last, with value 11, after the eleven message kinds.
        /// </summary>
        None
    }

    /// <summary>
    /// Reports a success flag together with the response string.
    /// </summary>
    public delegate void TwitterCallback(bool success, string response);
    /// <summary>
    /// Delivers one streamed response string along with the message kind it was classified as.
    /// </summary>
    public delegate void TwitterStreamCallback(string response, StreamMessageType messageType);
}
