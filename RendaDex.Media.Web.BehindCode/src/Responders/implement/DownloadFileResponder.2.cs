/*
 * Answers plain-text queries about files and cache servers, writing directly to the response
 * instead of ResponseModel objects. Process matches the trimmed action exactly, with case kept,
 * and calls one handler. Resource ids and cache-server addresses come from ResourceService,
 * CacheServerService and PlayerService. The file handlers map the src or dir virtual path to a
 * physical path with MapPath, and most of them also require SecurityTool.CheckSecurityPath to
 * pass, answering 404 otherwise. GetContent streams a file from an optional byte offset in
 * 131072-byte chunks, and the listing handlers return site-relative paths separated by newlines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Service;
using RendaDex.Media.Serialization;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
	public class DownloadFileResponder : BaseResponder, IResponder
	{
		/// <summary>
		/// Equals 131072, the same size GetContent uses for its read buffer.
		/// </summary>
		private const int BLOACKSIZE = 0x20000;

		public string ID
		{
			get
			{
				return "downloadFile";
			}
		}

		/// <summary>
		/// Overrides the base Prepare with an empty body, so no base preparation runs for this
		/// responder.
		/// </summary>
		public override void Prepare()
		{
		}
		public void Process()
		{
			HttpRequest request = HttpContext.Current.Request;
			HttpResponse response = HttpContext.Current.Response;
			string text = request.Params.Get("action");
			if (text != null)
			{
				text = text.Trim();
			}
			// Only Trim is applied, so action names must arrive in lower case exactly as written;
			// null or unknown actions write nothing.
			switch (text)
			{
			case "getdocresourceids":
				this.GetdocResourceIDs(request, response);
				break;
			case "cacheserverinfo":
				this.GetCacheserverinfo(request, response);
				break;
			case "getresourceserver":
				this.GetResourceServer(request, response);
				break;
			case "hash":
				this.GetHash(request, response);
				break;
			case "content":
				this.GetContent(request, response);
				break;
			case "404":
				this.Is404(request, response);
				break;
			case "list":
				this.List(request, response);
				break;
			case "length":
				this.GetLength(request, response);
				break;
			case "files":
				this.GetFiles(request, response);
				break;
			case "directorys":
				this.GetDirectories(request, response);
				break;
			}
		}
		/// <summary>
		/// Lists the resources stored under a converted-document folder. src is lower-cased and
		/// given the ".convert" suffix if it lacks one, so "Deck.PPT" becomes "deck.ppt.convert".
		/// The answer is one "id,path" line per resource, with the path lower-cased; an empty src
		/// or no matches only log and leave the body empty.
		/// </summary>
		private void GetdocResourceIDs(HttpRequest request, HttpResponse response)
		{
			string text = request.Params.Get("src");
			string text2 = "src=" + text;
			if (string.IsNullOrEmpty(text))
			{
				BaseResponder.nlog.Info(text2);
				return;
			}
			text = text.ToLower();
			if (!text.EndsWith(".convert"))
			{
				text += ".convert";
			}
			ResourceService resourceService = (ResourceService)ServiceManager.GetByType(typeof(ResourceService));
			List<ResourceModel> list = resourceService.FindByFolderName(text);
			if (list.Count == 0)
			{
				BaseResponder.nlog.Info("modes.Count == 0");
				return;
			}
			BaseResponder.nlog.Info("modes.Count == " + list.Count);
			StringBuilder stringBuilder = new StringBuilder();
			foreach (ResourceModel current in list)
			{
				stringBuilder.AppendFormat("{0},{1}\n", current.Id, current.Path.ToLower());
			}
			response.Write(stringBuilder.ToString());
		}
		/// <summary>
		/// Writes "ip:port" for the cache server whose numeric id is in csid. long.Parse throws on
		/// a non-numeric csid, and deveviceID is only logged. An unknown id is logged and answered
		/// with an empty body.
		/// </summary>
		private void GetCacheserverinfo(HttpRequest request, HttpResponse response)
		{
			string text = request.Params.Get("csid");
			string text2 = request.Params.Get("deveviceID");
			if (string.IsNullOrEmpty(text))
			{
				response.Write("csid is empty!");
				return;
			}
			long id = long.Parse(text);
			BaseResponder.nlog.Info("{0} => {1}", new object[]
			{
				text,
				text2
			});
			CacheServerService cacheServerService = ServiceManager.GetByType(typeof(CacheServerService)) as CacheServerService;
			CacheServerModel cacheServerModel = cacheServerService.TryGetByID(id);
			if (cacheServerModel == null)
			{
				BaseResponder.nlog.Info("未找到缓存服务器记录=>{0}", new object[]
				{
					text
				});
				return;
			}
			response.Write(string.Format("{0}:{1}", cacheServerModel.Ip, cacheServerModel.Port));
		}
		/// <summary>
		/// Chooses a resource server address for a device, skipping any address listed in cl, a
		/// semicolon-separated list sent by the caller. cl must be present because Split is called
		/// on it directly.
		/// </summary>
		private void GetResourceServer(HttpRequest request, HttpResponse response)
		{
			string text = request.Params.Get("deviceID");
			string @params = request.Params.Get("cl");
			string[] array = @params.Split(new char[]
			{
				';'
			});
			string text2 = "";
			if (string.IsNullOrEmpty(text))
			{
				response.Write("deviceId is empty!");
			}
			PlayerService playerService = ServiceManager.GetByType(typeof(PlayerService)) as PlayerService;
			PlayerAttributeModel playerAttributeModel = playerService.FindAttributeByDidAndName(text, "cacheserver");
			if (playerAttributeModel != null && !string.IsNullOrEmpty(playerAttributeModel.Value))
			{
				string value = playerAttributeModel.Value;
				long id = long.Parse(value);
				CacheServerService cacheServerService = ServiceManager.GetByType(typeof(CacheServerService)) as CacheServerService;
				CacheServerModel cacheServerModel = cacheServerService.TryGetByID(id);
				if (cacheServerModel != null)
				{
					string text3 = string.Format("{0}://{1}:{2}", ConfigurationHelper<ServerConfiguration>.Current.WebProtocol, cacheServerModel.Ip, cacheServerModel.Port);
					if (!this.InStringList(text3, array))
					{
						text2 = text3;
					}
				}
			}
			// Falls back to WebConfiguration.CacheServer when the device has no usable server or
			// its address is excluded. If cl contains both the device's server and the configured
			// one, the body is empty.
			if (string.IsNullOrEmpty(text2))
			{
				string text4 = WebConfiguration.CacheServer;
				if (!this.InStringList(text4, array))
				{
					text2 = text4;
				}
			}
			response.Write(text2);
		}
		/// <summary>
		/// Compares str with each entry exactly and case-sensitively; an empty list returns false.
		/// </summary>
		private bool InStringList(string str, string[] strList)
		{
			string[] array = strList;
			for (int i = 0; i < array.Length; i++)
			{
				string text = array[i];
				if (text == str)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Writes the byte length of the mapped file, or sets 404 if the file does not exist or
		/// fails the path check.
		/// </summary>
		private void GetLength(HttpRequest request, HttpResponse response)
		{
			string @params = request.Params.Get("src");
			@params = request.MapPath(@params);
			if (File.Exists(@params) && SecurityTool.CheckSecurityPath(@params))
			{
				FileInfo fileInfo = new FileInfo(@params);
				response.Write(fileInfo.Length);
				return;
			}
			response.StatusCode = 404;
		}
		/// <summary>
		/// Writes the hash string that ServerTool.GetOrBuildFileHash returns for the mapped file,
		/// with the same existence and path checks as GetLength.
		/// </summary>
		private void GetHash(HttpRequest request, HttpResponse response)
		{
			string @params = request.Params.Get("src");
			@params = request.MapPath(@params);
			if (File.Exists(@params) && SecurityTool.CheckSecurityPath(@params))
			{
				string orBuildFileHash = ServerTool.GetOrBuildFileHash(@params);
				response.Write(orBuildFileHash);
				return;
			}
			response.StatusCode = 404;
		}
		/// <summary>
		/// Writes "True" when the file is absent and "False" when it exists. A missing src is
		/// logged and answered with "True".
		/// </summary>
		private void Is404(HttpRequest request, HttpResponse response)
		{
			string @params = request.Params.Get("src");
			if (@params == null)
			{
				BaseResponder.nlog.Error("DownloadFileResponder=>Is404,src=null");
				response.Write(true);
				return;
			}
			@params = request.MapPath(@params);
			response.Write(!File.Exists(@params));
		}
		/// <summary>
		/// Streams a file as an attachment, from the byte offset given in offset to the end of the
		/// file.
		/// </summary>
		private void GetContent(HttpRequest request, HttpResponse response)
		{
			string @params = request.Params.Get("src");
			@params = request.MapPath(@params);
			if (!File.Exists(@params) || !SecurityTool.CheckSecurityPath(@params))
			{
				response.StatusCode = 404;
				return;
			}
			long num = 0L;
			long num2 = 0L;
			string params2 = request.Params.Get("offset");
			if (!string.IsNullOrEmpty(params2))
			{
				// A non-numeric offset makes TryParse set num to 0, so streaming starts at the
				// beginning.
				long.TryParse(params2, out num);
			}
			FileInfo fileInfo = new FileInfo(@params);
			num2 = fileInfo.Length;
			// An offset past the end gives 404. An offset equal to the length gives Content-Length
			// 0, and the loop below does not run.
			if (num > fileInfo.Length)
			{
				response.StatusCode = 404;
				return;
			}
			response.CacheControl = "private";
			response.ContentType = "application/octet-stream";
			response.AddHeader("Accept-Ranges", "bytes");
			// Content-Length is the remaining byte count. For example, a 300000-byte file at
			// offset 100000 gives 200000, sent as one 131072-byte chunk followed by 68928 bytes.
			response.AddHeader("Content-Length", (num2 - num).ToString());
			response.AddHeader("Content-Disposition", string.Format("attachment;filename={0}", @params));
			response.BufferOutput = true;
			byte[] buffer = new byte[131072];
			long num3 = num;
			try
			{
				using (FileStream fileStream = new FileStream(@params, FileMode.Open, FileAccess.Read))
				{
					fileStream.Seek(num3, SeekOrigin.Begin);
					int num4 = 0;
					// num3 tracks the next file position, and a read of zero bytes ends the loop
					// early.
					while (num3 < num2)
					{
						num4 = fileStream.Read(buffer, 0, 131072);
						if (num4 <= 0)
						{
							break;
						}
						try
						{
							response.OutputStream.Write(buffer, 0, num4);
							response.OutputStream.Flush();
							// Each chunk is flushed to the client and the buffered output is
							// cleared before the next read.
							response.Flush();
							response.Clear();
							num3 += (long)num4;
							continue;
						}
						catch (IOException ex)
						{
							// IO and HTTP errors are logged, and the loop continues without
							// advancing num3.
							BaseResponder.nlog.Error<IOException>(ex);
							continue;
						}
						catch (HttpException ex2)
						{
							BaseResponder.nlog.Error<HttpException>(ex2);
							continue;
						}
						catch (Exception ex3)
						{
							BaseResponder.nlog.Error<Exception>(ex3);
							// For other errors, the stream is moved back to num3 so that the same
							// chunk is read again.
							fileStream.Seek(num3, SeekOrigin.Begin);
							continue;
						}
					}
					return;
				}
			}
			catch (Exception ex4)
			{
				BaseResponder.nlog.Error<Exception>(ex4);
			}
		}
		/// <summary>
		/// Lists every file under dir, recursively, skipping .hash, .preview.flv and .preview.jpg
		/// files in any letter case.
		/// </summary>
		private void List(HttpRequest request, HttpResponse response)
		{
			string path = request.MapPath("/");
			string @params = request.Params.Get("dir");
			string path2 = request.MapPath(@params);
			if (!Directory.Exists(path2) || !SecurityTool.CheckSecurityPath(path2))
			{
				response.StatusCode = 404;
				return;
			}
			string[] files = Directory.GetFiles(path2, "*", SearchOption.AllDirectories);
			List<string> list = new List<string>();
			string[] array = files;
			for (int i = 0; i < array.Length; i++)
			{
				string text = array[i];
				if (!(text.ToLower().EndsWith(".hash") | text.ToLower().EndsWith(".preview.flv")) && !text.ToLower().EndsWith(".preview.jpg"))
				{
					// Strips the mapped site root and turns backslashes into slashes. With the
					// root mapped to C:\site\, C:\site\media\a.mp4 becomes /media/a.mp4.
					string item = "/" + text.Replace(path, "").Replace("\\", "/");
					list.Add(item);
				}
			}
			// Entries are joined with \n and have no trailing newline; an empty folder yields an
			// empty body.
			string str = string.Join("\n", list.ToArray());
			response.Write(str);
		}
		/// <summary>
		/// Works like List, but returns only the files directly inside dir.
		/// </summary>
		private void GetFiles(HttpRequest request, HttpResponse response)
		{
			string path = request.MapPath("/");
			string @params = request.Params.Get("dir");
			string path2 = request.MapPath(@params);
			if (!Directory.Exists(path2) || !SecurityTool.CheckSecurityPath(path2))
			{
				response.StatusCode = 404;
				return;
			}
			string[] files = Directory.GetFiles(path2, "*", SearchOption.TopDirectoryOnly);
			List<string> list = new List<string>();
			string[] array = files;
			for (int i = 0; i < array.Length; i++)
			{
				string text = array[i];
				if (!(text.ToLower().EndsWith(".hash") | text.ToLower().EndsWith(".preview.flv")) && !text.ToLower().EndsWith(".preview.jpg"))
				{
					string item = "/" + text.Replace(path, "").Replace("\\", "/");
					list.Add(item);
				}
			}
			string str = string.Join("\n", list.ToArray());
			response.Write(str);
		}
		/// <summary>
		/// Gives the same output shape for the direct subdirectories of dir; the suffix filter is
		/// applied to directory names too.
		/// </summary>
		private void GetDirectories(HttpRequest request, HttpResponse response)
		{
			string path = request.MapPath("/");
			string @params = request.Params.Get("dir");
			string path2 = request.MapPath(@params);
			if (!Directory.Exists(path2) || !SecurityTool.CheckSecurityPath(path2))
			{
				response.StatusCode = 404;
				return;
			}
			string[] directories = Directory.GetDirectories(path2, "*", SearchOption.TopDirectoryOnly);
			List<string> list = new List<string>();
			string[] array = directories;
			for (int i = 0; i < array.Length; i++)
			{
				string text = array[i];
				if (!(text.ToLower().EndsWith(".hash") | text.ToLower().EndsWith(".preview.flv")) && !text.ToLower().EndsWith(".preview.jpg"))
				{
					string item = "/" + text.Replace(path, "").Replace("\\", "/");
					list.Add(item);
				}
			}
			string str = string.Join("\n", list.ToArray());
			response.Write(str);
		}
	}
}
