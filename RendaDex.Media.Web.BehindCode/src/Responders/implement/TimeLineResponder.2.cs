/*
 * Handles time line requests. Process routes the "action" parameter to one of three operations,
 * each behind the common permission check: adding a named time part, deleting a time part by id,
 * or modifying a program line. Each operation reads its input from the request, calls
 * TimeLineService and answers with a ResponseModel whose First is the success flag.
 */
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.Web;
using RendaDex.Media.Serialization;
using RendaDex.Media.Service;
using System;
using System.Collections.Generic;
using System.Web;

namespace RendaDex.Media.Web.BehindCode.Responders.implement
{
	public class TimeLineResponder : BaseResponder, IResponder
	{
		private void AddTimePart(HttpRequest request, HttpResponse response)
		{
			ResponseModel model = new ResponseModel();
			model.First = false;
			try
			{
				bool flag2 = false;
				TimePartModel model2 = JsonHelper.DeserializeObject<TimePartModel>(request["data"]);
				if (model2 != null)
				{
					TimeLineService byType = ServiceManager.GetByType(typeof(TimeLineService)) as TimeLineService;
					bool flag3 = false;
					IList<TimePartModel> list = byType.LoadAllTimePartByLine(model2.LineId);
					foreach (TimePartModel model3 in list)
					{
						// A name clashes only with a different record on the same line, so
						// resubmitting a part with its own ID is not a clash. The comparison is
						// ordinal and case-sensitive.
						if (model3.Name.Equals(model2.Name) && (model3.ID != model2.ID))
						{
							flag3 = true;
							break;
						}
					}
					if (flag3)
					{
						model.First = false;
						model.Second = this.Translate("the name already exists");
					}
					else
					{
						// Only the time of day is kept: a Begintime of "9:05" parses to 09:05:00
						// and is stored as "09:05:00". An unparseable value throws and yields the
						// abnormal-system message.
						DateTime time = DateTime.Parse(model2.Begintime);
						model2.Begintime = time.ToString("HH:mm:ss");
						string str = byType.AddTimePart(model2);
						// The service returns the new record's ID, and a blank ID counts as
						// failure. The model is still returned in Second either way.
						flag2 = !string.IsNullOrWhiteSpace(str);
						model2.ID = str;
						model.First = flag2;
						model.Second = model2;
					}
				}
			}
			catch
			{
				model.Second = this.Translate("the system is abnormal");
			}
			finally
			{
				this.ResponseWrite(model, false);
			}
		}

		private void DeleteTimePart(HttpRequest request, HttpResponse response)
		{
			ResponseModel model = new ResponseModel();
			model.First = false;
			try
			{
				bool flag2 = false;
				string str = request["id"];
				if (!string.IsNullOrWhiteSpace(str))
				{
					TimeLineService byType = ServiceManager.GetByType(typeof(TimeLineService)) as TimeLineService;
					flag2 = byType.DeleteTimePart(str);
				}
				model.First = flag2;
				// Second is "success" even when no id was given or the delete returned false, so
				// callers must read First.
				model.Second = "success";
			}
			catch
			{
				model.Second = this.Translate("the system is abnormal");
			}
			finally
			{
				this.ResponseWrite(model, false);
			}
		}

		public string ID =>
			"timeline";

		public void Process()
		{
			HttpRequest request = HttpContext.Current.Request;
			HttpResponse response = HttpContext.Current.Response;
			string key = request.Params.Get("action");
			switch (key)
			{
				case "addTimepart":
					if (this.CheckPermission(this.CommonPermission, true))
						this.AddTimePart(request, response);
					break;

				case "deleteTimepart":
					if (this.CheckPermission(this.CommonPermission, true))
						this.DeleteTimePart(request, response);
					break;

				case "saveProgramLine":
					if (this.CheckPermission(this.CommonPermission, true))
						this.SaveProgramLine(request, response);
					break;
			}
		}

		private void SaveProgramLine(HttpRequest request, HttpResponse response)
		{
			bool updateResult = false;
			ProgramLineModel item = JsonHelper.DeserializeObject<ProgramLineModel>(request["data"]);
			if (item != null)
			{
				// Exactly one trailing comma is stripped from each list, so "1,3,5," becomes
				// "1,3,5". This method has no try block, so a null list or a service exception
				// propagates instead of writing a response.
				if (item.Weeks.EndsWith(","))
				{
					item.Weeks = item.Weeks.Remove(item.Weeks.Length - 1);
				}
				if (item.PlayerIds.EndsWith(","))
				{
					item.PlayerIds = item.PlayerIds.Remove(item.PlayerIds.Length - 1);
				}
				if (item.DeviceIds.EndsWith(","))
				{
					item.DeviceIds = item.DeviceIds.Remove(item.DeviceIds.Length - 1);
				}
				TimeLineService byType = ServiceManager.GetByType(typeof(TimeLineService)) as TimeLineService;
				updateResult = byType.ModifyProgramLine(item);
			}
			ResponseModel model = new ResponseModel();
			model.First = updateResult;
			this.ResponseWrite(model, false);
		}
	}
}
