/*
 * Handles the resource recipe requests, choosing a handler from the "action" parameter: recipes
 * and their items are found, created, changed, copied and deleted, and items are checked,
 * unchecked or resubmitted. Every handler reads its input from request parameters, often as a JSON
 * "data" value. It calls ResourceRecipeService or ResourceRecipeItemService, which it gets from
 * ServiceManager, and ends with one ResponseWrite of a ResponseModel. In that model, First is the
 * success flag, Second the payload and Fourth the exception message. After a change succeeds, an
 * ActionLogModel of type "resourcerecipelog" is added, using the user stored in the session under
 * "USER". Item listings are enriched from the mapped files on disk, and media length is read from
 * the diagnostic output of ffmpeg.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Web;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.File;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Service;
using RendaDex.Media.Serialization;
using RendaDex.Media.Web.BehindCode.Utility;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
	public class ResourceRecipeResponder : BaseResponder, IResponder
	{
		#region IResponder Members

		public string ID
		{
			// The key that this responder is registered under.
			get { return "resourcerecipe"; }
		}

		public void Process()
		{
			HttpRequest request = HttpContext.Current.Request;
			HttpResponse response = HttpContext.Current.Response;

			// The action parameter is required: when it is missing, Params.Get returns null and
			// ToLower throws before any handler runs. An action that matches no case writes no
			// response at all.
			string action = request.Params.Get("action").ToLower();
			switch (action)
			{
				case "findall":
					this.FindAll(request, response);
					break;
				case "create":
					this.Create(request, response);
					break;
				case "modify":
					this.Modify(request, response);
					break;
				case "delete":
					this.Delete(request, response);
					break;
				case "copy":
					this.Copy(request, response);
					break;
				case "findbyrecipeid":
					this.FindItemsByRid(request, response);
					break;
				case "saveitem":
					this.SaveItem(request, response);
					break;
				case "deleteitem":
					this.DeleteItem(request, response);
					break;
				case "checkitem":
					this.CheckItem(request, response);
					break;
				case "uncheckitem":
					this.UncheckItem(request, response);
					break;
				case "resubmititem":
					// Resubmitting shares the UncheckItem handler; the flag only switches the
					// service call and the log wording.
					this.UncheckItem(request, response, true);
					break;
				case "myrecipe":
					this.FindMyRecipeByPid(request, response);
					break;
				case "myitemsbypid":
					this.FindMyItemsByPid(request, response);
					break;
			}
		}

		#endregion

		#region private methods

		/// <summary>
		/// Loads the recipe given by recipeId, renames it to the name parameter and passes it with
		/// its items to recipeService.Copy. When the source recipe is missing, the response carries
		/// a "not exist" message instead of throwing.
		/// </summary>
		private void Copy(HttpRequest request, HttpResponse response)
		{
			string id = request.Params.Get("recipeId");
			string name = request.Params.Get("name");
			ResponseModel result = new ResponseModel();

			try
			{
				ResourceRecipeService recipeService =
					ServiceManager.GetByType(typeof(ResourceRecipeService)) as ResourceRecipeService;
				ResourceRecipeModel recipeModel = recipeService.FindById(id);

				if (recipeModel != null)
				{
					recipeModel.Name = name;
					// The Id is blanked on the loaded model and on every item before they reach
					// Copy, so the copy is written from this data rather than bound to the source
					// records.
					recipeModel.Id = string.Empty;
					var recipeItemService =
						ServiceManager.GetByType(typeof(ResourceRecipeItemService)) as
						ResourceRecipeItemService;

					var itemList = recipeItemService.FindByRecipeId(id);
					var timeNow = DateTime.Now;
					DateTime timemin = new DateTime(1990, 1, 1);

					UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;

					foreach (var itemModel in itemList)
					{
						itemModel.Id = string.Empty;
						// Copied items are reset to the unchecked state with no checker, using the
						// same fixed minimum CheckTime that SaveItem gives new items.
						itemModel.CheckTime = timemin;
						itemModel.State = "unchecked";
						itemModel.CheckUserId = string.Empty;
					}

					var flag = recipeService.Copy(recipeModel, itemList);
					result.First = flag;
					// The renamed recipe model is returned to the client whether Copy succeeded or
					// not.
					result.Second = recipeModel;

					if (flag)
					{
                        recipeService.AddActionLog(new ActionLogModel
						{
							Actions = Translate("New resource recipe") + ": " + recipeModel.Name,
							Ip = ClientTool.GetIpAddress(),
							Time = DateTime.Now,
							Type = "resourcerecipelog",
							Account = userModel.Account,
							UserName = userModel.Name
						});
					}
				}
				else
				{
					result.First = false;
					result.Fourth = "resource recipe not exist";
				}
			}
			catch (Exception ex)
			{
				result.First = false;
				result.Fourth = ex.Message;
			}

			this.ResponseWrite(result);
		}

		/// <summary>
		/// Deserializes one recipe from "data", stamps the creator and both times, and adds it; the
		/// Id returned by Add decides success.
		/// </summary>
		private void Create(HttpRequest request, HttpResponse response)
		{
			ResponseModel result = new ResponseModel();
			string data = request.Params.Get("data");

			try
			{
				var userModel = HttpContext.Current.Session["USER"] as UserModel;
				ResourceRecipeModel recipeModel = JsonHelper.DeserializeObject<ResourceRecipeModel>(data);
				ResourceRecipeService recipeService =
					ServiceManager.GetByType(typeof(ResourceRecipeService)) as ResourceRecipeService;

				recipeModel.CreateUserId = userModel.Id;
				// CreateTime and ModifyTime get the same instant, so a new recipe starts out as
				// never modified.
				recipeModel.CreateTime = recipeModel.ModifyTime = DateTime.Now;
				string recordId = recipeService.Add(recipeModel);

				if (string.IsNullOrEmpty(recordId))
					result.First = false;
				else
				{
					result.First = true;
					// The returned record Id is written back onto the model so the client receives
					// the stored identity.
					recipeModel.Id = recordId;
					result.Second = recipeModel;

                    recipeService.AddActionLog(new ActionLogModel
					{
						Actions = Translate("New resource recipe") + ": " + recipeModel.Name,
						Ip = ClientTool.GetIpAddress(),
						Time = DateTime.Now,
						Type = "resourcerecipelog",
						Account = userModel.Account,
						UserName = userModel.Name
					});
				}
			}
			catch (Exception ex)
			{
				result.First = false;
				result.Fourth = ex.Message;
			}

			this.ResponseWrite(result);
		}

		/// <summary>
		/// Deletes the recipes whose Ids are listed in "data" and logs their names as one
		/// comma-joined string.
		/// </summary>
		private void Delete(HttpRequest request, HttpResponse response)
		{
			ResponseModel result = new ResponseModel();
			string data = request.Params.Get("data");

			try
			{
				List<string> pidList = JsonHelper.DeserializeObject<List<string>>(data);
				ResourceRecipeService recipeService =
					ServiceManager.GetByType(typeof(ResourceRecipeService)) as ResourceRecipeService;

				StringBuilder recipeName = new StringBuilder();
				var recipeItemService =
					ServiceManager.GetByType(typeof(ResourceRecipeItemService)) as ResourceRecipeItemService;

				var allId = new List<string>();

				foreach (string id in pidList)
				{
					var itemList = recipeItemService.FindByRecipeId(id);
					foreach (var item in itemList)
					{
						allId.Add(item.Id);
					}
				}

				foreach (string id in pidList)
				{
					// Names are read before Delete runs, because the records cannot be looked up
					// afterwards. An Id with no recipe makes FindById(id).Name throw, and the
					// catch reports failure before anything is deleted.
					recipeName.AppendFormat("{0},", recipeService.FindById(id).Name);
				}

				// This drops the trailing comma, so "A,B," becomes "A,B". An empty Id list leaves
				// the builder empty, Remove throws, and the request fails before Delete is called.
				recipeName.Remove(recipeName.Length - 1, 1);
				bool flag = recipeService.Delete(pidList);
				result.First = flag;

				if (flag)
				{
					UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
                    recipeService.AddActionLog(new ActionLogModel
					{
						Actions = Translate("Delete resource recipe") + ": " + recipeName.ToString(),
						Ip = ClientTool.GetIpAddress(),
						Time = DateTime.Now,
						Type = "resourcerecipelog",
						Account = userModel.Account,
						UserName = userModel.Name
					});
				}
			}
			catch (Exception ex)
			{
				result.First = false;
				result.Fourth = ex.Message;
			}

			this.ResponseWrite(result);
		}

		private void FindAll(HttpRequest request, HttpResponse response)
		{
			ResponseModel result = new ResponseModel();
			try
			{
				ResourceRecipeService recipeService =
					ServiceManager.GetByType(typeof(ResourceRecipeService)) as ResourceRecipeService;

				// Returns every recipe as the payload, with no filtering.
				result.Second = recipeService.FindAll();
				result.First = true;
			}
			catch (Exception ex)
			{
				result.First = false;
				result.Fourth = ex.Message;
			}

			ResponseWrite(result);
		}

		/// <summary>
		/// Overwrites a recipe from the JSON in "data" and echoes the model back in Second,
		/// whatever Modify returned.
		/// </summary>
		private void Modify(HttpRequest request, HttpResponse response)
		{
			ResponseModel result = new ResponseModel();
			string data = request.Params.Get("data");

			try
			{
				var recipeModel = JsonHelper.DeserializeObject<ResourceRecipeModel>(data);
				var recipeService =
					ServiceManager.GetByType(typeof(ResourceRecipeService)) as ResourceRecipeService;
				var flag = recipeService.Modify(recipeModel);

				result.First = flag;
				result.Second = recipeModel;

				var userModel = HttpContext.Current.Session["USER"] as UserModel;
				if (flag)
				{
                    recipeService.AddActionLog(new ActionLogModel
					{
						Actions = Translate("Modify resource recipe") + ": " + recipeModel.Name,
						Ip = ClientTool.GetIpAddress(),
						Time = DateTime.Now,
						Type = "resourcerecipelog",
						Account = userModel.Account,
						UserName = userModel.Name
					});
				}
			}
			catch (Exception ex)
			{
				result.First = false;
				result.Fourth = ex.Message;
			}

			ResponseWrite(result);
		}

		/// <summary>
		/// Marks the listed item Ids as checked by the session user, then loads the items again to
		/// log their names.
		/// </summary>
		private void CheckItem(HttpRequest request, HttpResponse response)
		{
			string data = request.Params.Get("data");
			var result = new ResponseModel();

			try
			{
				var idList = JsonHelper.DeserializeObject<List<string>>(data);
				var recipeItemService =
					ServiceManager.GetByType(typeof(ResourceRecipeItemService)) as ResourceRecipeItemService;
				var userModel = HttpContext.Current.Session["USER"] as UserModel;

				var flag = recipeItemService.Check(idList, userModel.Id);
				result.First = flag;

				if (flag)
				{
					var itemNames = new StringBuilder();
					var itemList = recipeItemService.FindByIds(idList);
					foreach (var rsItem in itemList)
					{
						itemNames.AppendFormat("{0},", rsItem.Name);
					}
					// When FindByIds returns no items, the builder is empty and Remove throws
					// after Check has already succeeded, so the response reports failure.
					itemNames.Remove(itemNames.Length - 1, 1);

					recipeItemService.AddActionLog(new ActionLogModel
					{
						Actions = Translate("Check") + Translate("Resource Recipe Item") + ": " + itemNames.ToString(),
						Ip = ClientTool.GetIpAddress(),
						Time = DateTime.Now,
						Type = "resourcerecipelog",
						Account = userModel.Account,
						UserName = userModel.Name
					});
				}
			}
			catch (Exception ex)
			{
				result.First = false;
				result.Fourth = ex.Message;
			}

			ResponseWrite(result);
		}

		/// <summary>
		/// Names are collected before the items are deleted, since FindByIds cannot find them
		/// afterwards. As with the other handlers, an empty result makes the comma trim throw and
		/// the request fails.
		/// </summary>
		private void DeleteItem(HttpRequest request, HttpResponse response)
		{
			string data = request.Params.Get("data");
			var result = new ResponseModel();

			try
			{
				List<string> idList = JsonHelper.DeserializeObject<List<string>>(data);
				ResourceRecipeItemService recipeItemService =
					ServiceManager.GetByType(typeof(ResourceRecipeItemService)) as ResourceRecipeItemService;
				UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;

				var itemNames = new StringBuilder();
				var itemList = recipeItemService.FindByIds(idList);
				foreach (var rsItem in itemList)
				{
					itemNames.AppendFormat("{0},", rsItem.Name);
				}
				itemNames.Remove(itemNames.Length - 1, 1);

				var flag = recipeItemService.Delete(idList);
				result.First = flag;
				if (flag)
				{
					recipeItemService.AddActionLog(new ActionLogModel
					{
						Actions = Translate("Delete") + Translate("Resource Recipe Item") + ": " + itemNames.ToString(),
						Ip = ClientTool.GetIpAddress(),
						Time = DateTime.Now,
						Type = "resourcerecipelog",
						Account = userModel.Account,
						UserName = userModel.Name
					});
				}
			}
			catch (Exception ex)
			{
				result.First = false;
				result.Fourth = ex.Message;
			}

			ResponseWrite(result);
		}

		/// <summary>
		/// Items are returned only when createUserPermission is exactly "all". Any other value
		/// still answers with First true and an empty Second.
		/// </summary>
		private void FindItemsByRid(HttpRequest request, HttpResponse response)
		{
			string recipeId = request.Params.Get("recipeId");
			string createUserPermission = request.Params.Get("createUserPermission");

			ResponseModel result = new ResponseModel();

			try
			{
				var recipeItemService =
					ServiceManager.GetByType(typeof(ResourceRecipeItemService)) as ResourceRecipeItemService;
				List<ResourceRecipeItemModel> itemList = recipeItemService.FindByRecipeId(recipeId);
				var userModel = HttpContext.Current.Session["USER"] as UserModel;

				if (createUserPermission == "all")
				{
					result.Second = itemList;
				}

				result.First = true;
			}
			catch (Exception ex)
			{
				result.First = false;
				result.Fourth = ex.Message;
			}

			this.ResponseWrite(result);
		}

		/// <summary>
		/// Finds the recipe for a user and the part given by pid. When no userid parameter is
		/// given, the session user's Id is used.
		/// </summary>
		private void FindMyRecipeByPid(HttpRequest request, HttpResponse response)
		{
			string partId = request.Params.Get("pid");
			string userId = request.Params.Get("userid");
			string createUserPermission = request.Params.Get("createUserPermission");
			ResponseModel result = new ResponseModel();

			try
			{
				var userModel = HttpContext.Current.Session["USER"] as UserModel;
				if (string.IsNullOrEmpty(userId))
					userId = userModel.Id;

				var recipeService =
					ServiceManager.GetByType(typeof(ResourceRecipeService)) as ResourceRecipeService;
				var recipeItem = recipeService.FindByUserAndTimePart(userId, partId);

				result.Second = recipeItem;

				result.First = true;
			}
			catch (Exception ex)
			{
				result.First = false;
				result.Fourth = ex.Message;
			}

			this.ResponseWrite(result);
		}

		/// <summary>
		/// Lists a user's items for a part and fills in file details for each one. Third carries
		/// the session user's name, not the name of the user whose items are listed.
		/// </summary>
		private void FindMyItemsByPid(HttpRequest request, HttpResponse response)
		{
			string userId = request.Params.Get("userid");
			string partId = request.Params.Get("pid");
			ResponseModel result = new ResponseModel();
			UserModel userModel = HttpContext.Current.Session["USER"] as UserModel;
			// This fallback runs before the try block, so a missing session user here is not
			// turned into an error response.
			if (string.IsNullOrEmpty(userId))
				userId = userModel.Id;

			try
			{
				var recipeService =
					ServiceManager.GetByType(typeof(ResourceRecipeService)) as ResourceRecipeService;
				var userService =
					ServiceManager.GetByType(typeof(UserService)) as UserService;
				var userNameModel = userService.FindById(userId);

				List<ResourceRecipeItemModel> recipeItem = recipeService.FindItemsByUidAndPartId(userId, partId);

				foreach (var model in recipeItem)
				{
					// Each item's Path is mapped to a server file for its creation date and size.
					// Its length comes from GetVideoOrMusicLength, and the (int) cast drops the
					// fractional seconds.
					var resource = this.GetFileInfo(request, model.Path);
					model.ResourceDate = resource.FileDate;
					model.Size = resource.FileSize;
					model.Length = (int)this.GetVideoOrMusicLength(request, model.Path);
					// The owner name is looked up once before the loop, and an empty string is
					// used when the user is not found.
					model.UserName = ((userNameModel == null) ? "" : userNameModel.Name);
				}

				result.First = true;
				result.Second = recipeItem;
				result.Third = userModel.Name;
			}
			catch (Exception ex)
			{
				result.First = false;
				result.Third = string.Empty;
				result.Fourth = ex.Message;
			}

			this.ResponseWrite(result);
		}

		/// <summary>
		/// Saves a mixed list of new and existing items in one call. An item without an Id counts
		/// as new and is set up as unchecked, with the session user as CheckUserId. Items with an
		/// Id are passed through unchanged and logged as modifications.
		/// </summary>
		private void SaveItem(HttpRequest request, HttpResponse response)
		{
			string data = request.Params.Get("data");
			var result = new ResponseModel();

			var flag = false;

			try
			{
				List<ResourceRecipeItemModel> itemList =
					JsonHelper.DeserializeObject<List<ResourceRecipeItemModel>>(data);
				var userModel = HttpContext.Current.Session["USER"] as UserModel;
				DateTime timeNow = DateTime.Now;
				DateTime timemin = new DateTime(1990, 1, 1);
				StringBuilder newItemNames = new StringBuilder();
				StringBuilder updateItemNames = new StringBuilder();

				foreach (var itemModel in itemList)
				{
					if (string.IsNullOrEmpty(itemModel.Id))
					{
						itemModel.CheckTime = timemin;
						itemModel.CheckUserId = userModel.Id;
						itemModel.State = "unchecked";
						// Names go into separate builders so the new and modified items each get
						// their own log entry, and each entry is written only when its builder is
						// not empty.
						newItemNames.AppendFormat("{0},", itemModel.Name);
					}
					else
					{
						updateItemNames.AppendFormat("{0},", itemModel.Name);
					}
				}

				var recipeItemService =
					ServiceManager.GetByType(typeof(ResourceRecipeItemService)) as ResourceRecipeItemService;

				flag = recipeItemService.Save(itemList);
				if (flag)
				{
					var itemIds = new List<string>();
					foreach (var itemModel in itemList)
					{
						// itemIds holds every item in the list, new and updated alike, so
						// autoCheck applies Check to all of them.
						itemIds.Add(itemModel.Id);
					}

					//auto check the new items
					if (request.Params.Get("autoCheck").ToLower() == "true")
						recipeItemService.Check(itemIds, userModel.Id);

					if (newItemNames.Length > 0)
					{
						// Trims the trailing comma here, after the length test, so an empty
						// builder is never trimmed.
						newItemNames.Remove(newItemNames.Length - 1, 1);
                        recipeItemService.AddActionLog(new ActionLogModel
						{
							Actions = Translate("New") + Translate("Resource Recipe Item") + ": " + newItemNames.ToString(),
							Ip = ClientTool.GetIpAddress(),
							Time = DateTime.Now,
							Type = "resourcerecipelog",
							Account = userModel.Account,
							UserName = userModel.Name
						});
					}

					if (updateItemNames.Length > 0)
					{
						updateItemNames.Remove(updateItemNames.Length - 1, 1);
                        recipeItemService.AddActionLog(new ActionLogModel
						{
							Actions = Translate("Modify") + Translate("Resource Recipe Item") + ": " + updateItemNames.ToString(),
							Ip = ClientTool.GetIpAddress(),
							Time = DateTime.Now,
							Type = "resourcerecipelog",
							Account = userModel.Account,
							UserName = userModel.Name
						});
					}
				}

				result.First = flag;
			}
			catch (Exception ex)
			{
				result.First = false;
				result.Fourth = ex.Message;
			}

			ResponseWrite(result);
		}

		/// <summary>
		/// Unchecks the listed items, or resubmits them when resubmit is true, always acting as the
		/// session user. The item names are loaded only after the change succeeds, for the log
		/// entry.
		/// </summary>
		private void UncheckItem(HttpRequest request, HttpResponse response, bool resubmit = false)
		{
			string data = request.Params.Get("data");
			var result = new ResponseModel();

			try
			{
				var idList = JsonHelper.DeserializeObject<List<string>>(data);
				ResourceRecipeItemService recipeItemService =
					ServiceManager.GetByType(typeof(ResourceRecipeItemService)) as ResourceRecipeItemService;
				var userModel = HttpContext.Current.Session["USER"] as UserModel;

				// Both service calls take the same Id list and user Id; they differ only in which
				// state change they request.
				var flag = resubmit ? recipeItemService.Resubmit(idList, userModel.Id) : recipeItemService.UnCheck(idList, userModel.Id);
				result.First = flag;
				if (flag)
				{
					var itemNames = new StringBuilder();
					var itemList = recipeItemService.FindByIds(idList);
					foreach (var rsItem in itemList)
					{
						itemNames.AppendFormat("{0},", rsItem.Name);
					}
					itemNames.Remove(itemNames.Length - 1, 1);

					recipeItemService.AddActionLog(new ActionLogModel
					{
						Actions = Translate(resubmit ? "ReSubmit" : "Uncheck") + Translate("Resource Recipe Item") + ": " + itemNames.ToString(),
						Ip = ClientTool.GetIpAddress(),
						Time = DateTime.Now,
						Type = "resourcerecipelog",
						Account = userModel.Account,
						UserName = userModel.Name
					});
				}
			}
			catch (Exception ex)
			{
				result.First = false;
				result.Fourth = ex.Message;
			}

			ResponseWrite(result);
		}

		#endregion

		/// <summary>
		/// Maps a virtual path to a server file and reports its creation time as a string and its
		/// size in whole thousands of bytes. Integer division means 2500 bytes gives 2. A missing
		/// file yields an empty date and a size of 0.
		/// </summary>
		private FileResult GetFileInfo(HttpRequest request, string path)
		{
			string fileName = request.MapPath(path);

			FileResult result = new FileResult();
			if (File.Exists(fileName))
			{
				FileInfo fileInfo = new FileInfo(fileName);
				result.FileDate = fileInfo.CreationTime.ToString();
				result.FileSize = fileInfo.Length / 1000;
			}
			else
			{
				result.FileDate = "";
				result.FileSize = 0;
			}

			return result;
		}

		/// <summary>
		/// A small value type that carries file details back from GetFileInfo.
		/// </summary>
		private struct FileResult
		{
			public string FileDate { get; set; }
			public long FileSize { get; set; }
			public string VideoLength { get; set; }
		}

		#region private

		/// <summary>
		/// Runs ffmpeg with only an input file. ffmpeg then prints the stream information,
		/// including a "Duration: HH:MM:SS" line, on standard error. That duration is cut from the
		/// last "Duration: " occurrence and converted to seconds by GetSeconds. A missing file
		/// returns 0 without starting a process.
		/// </summary>
		private double GetVideoOrMusicLength(HttpRequest request, string fileName)
		{
			string result = string.Empty;
			string runResult = "";
			using (Process controlProc = new Process())
			{
				controlProc.StartInfo.UseShellExecute = false;//是否使用操作系统shell启动
				controlProc.StartInfo.ErrorDialog = false;
				controlProc.StartInfo.RedirectStandardError = true;//重定向输出
				controlProc.StartInfo.CreateNoWindow = false;
				controlProc.StartInfo.FileName = WebConfiguration.FfmpegPath;//ffmpeg命令程序
				//通过ffmpeg来获取视频信息的命令
				fileName = request.MapPath(fileName);
				if (!File.Exists(fileName))
				{
					return 0;
				}
				// The mapped path is wrapped in quotes so that paths with spaces stay a single
				// argument.
				controlProc.StartInfo.Arguments = " -i \"" + fileName + "\"";

				controlProc.Start();
				StreamReader errorOutput = controlProc.StandardError;
				// The wait is limited to one second. ReadToEnd then blocks until ffmpeg closes its
				// error stream.
				controlProc.WaitForExit(1000);
				runResult = errorOutput.ReadToEnd();
				if (!string.IsNullOrEmpty(runResult))
				{
					string videoType = VideoResolution(runResult);

					// Takes exactly eight characters after the marker, the hours, minutes and
					// seconds, so fractional seconds are dropped: "Duration: 00:03:25.40" gives
					// "00:03:25".
					result = runResult.Substring(runResult.LastIndexOf("Duration: ") + "Duration: ".Length, "00:00:00".Length);

					// When VideoResolution gives an empty result and no audio stream appears, the
					// duration is forced to zero.
					if (string.IsNullOrEmpty(videoType) && runResult.LastIndexOf("Audio: ") == -1)
					{
						result = "00:00:00";
					}
				}
				controlProc.Close();
			}
			return this.GetSeconds(result);
		}
		/// <summary>
		/// Turns an "HH:MM:SS" string into seconds. DateTime.TryParse reads it as that time on the
		/// current date, and subtracting today's midnight leaves the time of day. For example,
		/// "00:01:30" gives 90 and "01:00:00" gives 3600. A string that does not parse, such as an
		/// empty one, gives 0.
		/// </summary>
		private double GetSeconds(string duration)
		{
			DateTime dUration;
			if (DateTime.TryParse(duration, out dUration))
			{
				TimeSpan ts1 = new TimeSpan(dUration.Ticks);
				TimeSpan ts2 = new TimeSpan(DateTime.Now.Date.Ticks);
				TimeSpan ts3 = ts1.Subtract(ts2);
				return ts3.TotalSeconds;
			}
			else
			{
				return 0;
			}
		}
		#endregion
	}
}
