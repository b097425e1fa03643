// Stand-in for LeanLoader: a real HTTP request (a form POST of the post params when they are set, else a GET),
// started and answered on the main thread. A good body is kept in PlayerPrefs under the URL when the cache is used,
// and answers a failed request when the cache is the backup.
using UnityEngine;

public class LLOptions
{
    internal Action<string> onLoad, onError;
    internal bool useCache, useCacheAsBackup;
    internal Dictionary<string, object> postParams;

    public LLOptions setOnLoad(Action<string> onLoad)
    {
        this.onLoad = onLoad;
        return this;
    }

    public LLOptions setOnError(Action<string> onError)
    {
        this.onError = onError;
        return this;
    }

    public LLOptions setUseCache(bool useCache)
    {
        this.useCache = useCache;
        return this;
    }

    public LLOptions setUseCacheAsBackup(bool useCacheAsBackup)
    {
        this.useCacheAsBackup = useCacheAsBackup;
        return this;
    }

    public LLOptions setPostParams(Dictionary<string, object> postParams)
    {
        this.postParams = postParams;
        return this;
    }
}

public class LeanLoading
{
    public float progress;
}

public static class LeanLoader
{
    private static readonly HttpClient client = new HttpClient();

    public static LeanLoading load(string url, LLOptions options)
    {
        Engine.CheckMainThread("LeanLoader.load");
        LeanLoading loading = new LeanLoading();
        Request(url, options, loading);
        return loading;
    }

    private static async void Request(string url, LLOptions options, LeanLoading loading)
    {
        string body = null, error = null;
        try
        {
            HttpResponseMessage response = options.postParams == null ? await client.GetAsync(url)
                : await client.PostAsync(url, new FormUrlEncodedContent(options.postParams.ToDictionary(p => p.Key, p => Convert.ToString(p.Value))));
            body = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
        }
        catch (Exception e)
        {
            error = e.Message;
        }
        Engine.Post(() =>
        {
            loading.progress = 1;
            if (error == null && options.useCache)
            {
                PlayerPrefs.SetString(url, body);
            }
            if (error != null && options.useCacheAsBackup && PlayerPrefs.GetString(url) != "")
            {
                body = PlayerPrefs.GetString(url);
                error = null;
            }
            if (error == null)
            {
                options.onLoad?.Invoke(body);
            }
            else
            {
                options.onError?.Invoke(error);
            }
        });
    }
}
