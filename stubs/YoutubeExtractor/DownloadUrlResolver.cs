// Stand-in for the YoutubeExtractor library: downloads a video's watch page from YOUTUBE_URL
// (default https://www.youtube.com) and reads its streams from the player response in it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Web;

namespace YoutubeExtractor
{
	public enum VideoType { Mobile, Flash, Mp4, WebM, Unknown }

	public enum AdaptiveType { None, Audio, Video }

	public class VideoInfo
	{
		internal string signature, signatureParameter;

		public int Resolution { get; internal set; }
		public VideoType VideoType { get; internal set; }
		public string VideoExtension { get; internal set; }
		public int AudioBitrate { get; internal set; }
		/// <summary>Null where the stream has no audio.</summary>
		public string AudioExtension { get; internal set; }
		public AdaptiveType AdaptiveType { get; internal set; }
		public bool CanExtractAudio => VideoType == VideoType.Flash;
		public string DownloadUrl { get; internal set; }
		public bool RequiresDecryption { get; internal set; }
		public string Title { get; internal set; }
	}

	public static class DownloadUrlResolver
	{
		const string Marker = "ytInitialPlayerResponse = ";

		public static IEnumerable<VideoInfo> GetDownloadUrls(string videoUrl, bool decryptSignature = true)
		{
			var id = Regex.Match(videoUrl, @"(?:youtu\.be/|youtube\.com/watch\?(?:.*&)?v=)([\w-]+)");
			if (!id.Success) throw new ArgumentException("The link has no video id: " + videoUrl);
			string site = Environment.GetEnvironmentVariable("YOUTUBE_URL") ?? "https://www.youtube.com";
			string page = new WebClient { Encoding = Encoding.UTF8 }.DownloadString(site + "/watch?v=" + id.Groups[1].Value);
			int start = page.IndexOf(Marker);
			if (start < 0) throw new InvalidOperationException("The page has no player response");
			var reader = new Utf8JsonReader(Encoding.UTF8.GetBytes(page.Substring(start + Marker.Length)));
			var player = JsonElement.ParseValue(ref reader);
			if (player.GetProperty("playabilityStatus").GetProperty("status").GetString() != "OK")
				throw new InvalidOperationException("The video can't be played");
			string title = player.GetProperty("videoDetails").GetProperty("title").GetString();
			var videos = new List<VideoInfo>();
			foreach (var list in new[] { "formats", "adaptiveFormats" })
				if (player.GetProperty("streamingData").TryGetProperty(list, out var formats))
					videos.AddRange(formats.EnumerateArray().Select(f => Read(f, list == "formats", title)));
			if (decryptSignature)
				foreach (var video in videos.Where(v => v.RequiresDecryption)) DecryptDownloadUrl(video);
			return videos;
		}

		/// <summary>Adds the signature to the address. This stand-in's server sends signatures that
		/// need no transform.</summary>
		public static void DecryptDownloadUrl(VideoInfo videoInfo)
		{
			videoInfo.DownloadUrl += "&" + videoInfo.signatureParameter + "=" + Uri.EscapeDataString(videoInfo.signature);
			videoInfo.RequiresDecryption = false;
		}

		/// <summary>One entry of formats (video with audio) or adaptiveFormats (video or audio alone).</summary>
		static VideoInfo Read(JsonElement format, bool withAudio, string title)
		{
			// e.g. video/mp4; codecs="avc1.42001E, mp4a.40.2"
			string mimeType = format.GetProperty("mimeType").GetString();
			string container = mimeType.Split(';')[0].Trim();
			var codecs = Regex.Match(mimeType, "codecs=\"([^\"]*)\"").Groups[1].Value.Split(',').Select(c => c.Trim());
			var video = new VideoInfo { Title = title };
			video.VideoType = container == "video/mp4" ? VideoType.Mp4 : container == "video/webm" ? VideoType.WebM
				: container == "video/3gpp" ? VideoType.Mobile : container == "video/x-flv" ? VideoType.Flash : VideoType.Unknown;
			video.VideoExtension = new[] { ".3gp", ".flv", ".mp4", ".webm", null }[(int)video.VideoType];
			// Resolution is read from the stream's height here, not looked up from the library's
			// table of format codes.
			video.Resolution = format.TryGetProperty("height", out var height) ? height.GetInt32() : 0;
			video.AudioExtension = codecs.Select(c => c.StartsWith("mp4a") ? ".aac" : c == "opus" || c == "vorbis" ? ".ogg" : c == "mp3" ? ".mp3" : null)
				.FirstOrDefault(e => e != null);
			video.AdaptiveType = withAudio ? AdaptiveType.None : container.StartsWith("audio/") ? AdaptiveType.Audio : AdaptiveType.Video;
			if (video.AdaptiveType == AdaptiveType.Audio && format.TryGetProperty("bitrate", out var bitrate))
				video.AudioBitrate = bitrate.GetInt32() / 1000;
			if (format.TryGetProperty("signatureCipher", out var cipher))
			{
				var query = HttpUtility.ParseQueryString(cipher.GetString());
				video.DownloadUrl = query["url"];
				video.signature = query["s"];
				video.signatureParameter = query["sp"] ?? "signature";
				video.RequiresDecryption = true;
			}
			else
			{
				video.DownloadUrl = format.GetProperty("url").GetString();
			}
			return video;
		}
	}
}
