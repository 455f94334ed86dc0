// Stand-in for the Facebook SDK for Unity (FB, FBResult, FacebookDelegate, Facebook.HttpMethod),
// written from the game's calls. There is no Facebook here: login succeeds only for the local user
// the host or a test has set, and the graph answers "/me" with that user's own profile and the
// friends given to that user. As in the SDK, callbacks come later, on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Facebook
{
    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }
}

public delegate void FacebookDelegate(FBResult result);

public class FBResult
{
    internal FBResult(string text, string error)
    {
        Text = text;
        Error = error;
    }

    public string Text { get; private set; }
    public string Error { get; private set; }
}

public static class FB
{
    class User
    {
        public string id;
        public string name;
        public string firstName;
        public string pictureUrl;
        public readonly List<User> friends = new List<User>();
    }

    class Runner : MonoBehaviour
    {
        void Update()
        {
            Action[] due = s_queue.ToArray();
            s_queue.Clear();
            foreach (Action a in due)
                a();
        }
    }

    static readonly List<Action> s_queue = new List<Action>();
    static Runner s_runner;
    static User s_user;

    public static bool IsLoggedIn { get; private set; }
    public static string AccessToken { get; private set; }

    static void Later(Action action)
    {
        if (s_runner == null)
        {
            s_queue.Clear();
            GameObject go = new GameObject("FacebookSDK");
            UnityEngine.Object.DontDestroyOnLoad(go);
            s_runner = go.AddComponent<Runner>();
        }
        s_queue.Add(action);
    }

    public static void Init(Action onInitComplete, Action<bool> onHideUnity, string authResponse)
    {
        Later(onInitComplete);
    }

    public static void Login(string scope, FacebookDelegate callback)
    {
        if (s_user != null)
        {
            IsLoggedIn = true;
            AccessToken = "token-" + s_user.id + "-" + Guid.NewGuid().ToString("N");
        }
        string text = IsLoggedIn
            ? JsonSerializer.Serialize(new { is_logged_in = true, user_id = s_user.id, access_token = AccessToken })
            : JsonSerializer.Serialize(new { is_logged_in = false, cancelled = true });
        FBResult result = new FBResult(text, null);
        Later(() => callback(result));
    }

    public static void Logout()
    {
        IsLoggedIn = false;
        AccessToken = null;
    }

    public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback)
    {
        FBResult result;
        string path = query.Split('?')[0].Trim('/');
        if (!IsLoggedIn)
            result = new FBResult(null, "not logged in");
        else if (path != "me" || method != Facebook.HttpMethod.GET)
            result = new FBResult(null, "unsupported request " + method + " " + query);
        else
        {
            Dictionary<string, object> me = Profile(s_user);
            me["friends"] = new { data = s_user.friends.Select(Profile) };
            result = new FBResult(JsonSerializer.Serialize(me), null);
        }
        Later(() => callback(result));
    }

    static Dictionary<string, object> Profile(User user)
    {
        return new Dictionary<string, object>
        {
            { "id", user.id },
            { "name", user.name },
            { "first_name", user.firstName },
            { "picture", new { data = new { url = user.pictureUrl } } }
        };
    }

    /// <summary>Not a Facebook API, for the host/tests: the person who logs in on this device
    /// (null for nobody). Changing it logs out. The picture defaults to a local address that
    /// serves nothing.</summary>
    public static void SetLocalUser(string id, string name, string firstName, string pictureUrl = null)
    {
        Logout();
        s_user = id == null ? null : NewUser(id, name, firstName, pictureUrl);
    }

    /// <summary>Not a Facebook API, for the host/tests: a friend of the local user, listed in
    /// "/me" as the user's own profile is.</summary>
    public static void AddLocalFriend(string id, string name, string firstName, string pictureUrl = null)
    {
        s_user.friends.Add(NewUser(id, name, firstName, pictureUrl));
    }

    static User NewUser(string id, string name, string firstName, string pictureUrl)
    {
        return new User
        {
            id = id,
            name = name,
            firstName = firstName,
            pictureUrl = pictureUrl ?? "http://127.0.0.1:9/picture/" + id + ".jpg"
        };
    }
}
