// Small working replacement for the LeanLoader image loader: downloads on a worker (loopback only: no other network here), makes the texture on the main thread, caches per URL.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

public class LLOptions
{
	internal bool useCache;
	internal int cacheLife = 86400;
	internal Action<Texture2D> onLoad;
	internal Action<Texture2D, Dictionary<string, object>> onLoadWithParam;
	internal Dictionary<string, object> onLoadParam;

	public LLOptions setUseCache(bool useCache) { this.useCache = useCache; return this; }
	public LLOptions setCacheLife(int cacheLife) { this.cacheLife = cacheLife; return this; }
	public LLOptions setOnLoad(Action<Texture2D> onLoad) { this.onLoad = onLoad; return this; }
	public LLOptions setOnLoad(Action<Texture2D, Dictionary<string, object>> onLoad) { onLoadWithParam = onLoad; return this; }
	public LLOptions setOnLoadParam(Dictionary<string, object> onLoadParam) { this.onLoadParam = onLoadParam; return this; }
}

public static class LeanLoader
{
	private static readonly Dictionary<string, (Texture2D texture, DateTime expires)> cache = new Dictionary<string, (Texture2D, DateTime)>();

	public static void load(string url, LLOptions options)
	{
		if (options.useCache && cache.TryGetValue(url, out var cached) && cached.expires > DateTime.UtcNow)
		{
			Engine.Post(() => Deliver(cached.texture, options));
			return;
		}
		Task.Run(async () => {
			byte[] bytes;
			try
			{
				if (!new Uri(url).IsLoopback)
					throw new HttpRequestException("no network here but loopback");
				using (HttpClient client = new HttpClient())
					bytes = await client.GetByteArrayAsync(url);
			}
			catch (Exception ex)
			{
				Engine.Post(() => Debug.LogWarning("LeanLoader - load() failed url=" + url + " error=" + ex.Message));
				return;
			}
			Engine.Post(() => {
				Texture2D texture = new Texture2D(2, 2);
				texture.LoadImage(bytes);
				if (options.useCache)
					cache[url] = (texture, DateTime.UtcNow.AddSeconds(options.cacheLife));
				Deliver(texture, options);
			});
		});
	}

	private static void Deliver(Texture2D texture, LLOptions options)
	{
		if (options.onLoad != null)
			options.onLoad(texture);
		if (options.onLoadWithParam != null)
			options.onLoadWithParam(texture, options.onLoadParam);
	}
}
