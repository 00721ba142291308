/*
 * Serves the schedule screen's API. Process reads the request's "action" value and hands off to
 * one loader per display style. Each loader reads the device id, a zero-based page number and the
 * page size from the request. It queries one of the three DAL objects held in fields, reshapes the
 * rows into a department, doctor and time-slot model, and passes that model to ResponseWrite. Each
 * loader adds one to the client's page number before querying and subtracts it again in the reply.
 * Exceptions are rethrown, so nothing is written for a failed request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RendaDex.Media.Model.Web;
using System.Timers;
using System.Data;
using System.Web;
using WIT120.HWG.Model;
using WIT120.HWG.Server.DAL;
using WIT120.HWG.Server.Common;

namespace RendaDex.Media.Web.BehindCode.Responders.HWG
{
    /// <summary>
    /// 排班屏——API接口
    /// </summary>
    public class ScheduleResponder : BaseResponder, IResponder
    {
        /// <summary>
        /// Fixed identifier returned through the IResponder contract.
        /// </summary>
        public string ID
        {
            get { return "Schedule"; }
        }

        /// <summary>
        /// The three DAL objects are created once per responder instance and shared by every loader
        /// below.
        /// </summary>
        ViewDoctorCardDAL OVDCDal = new ViewDoctorCardDAL();
        ViewDoctorScheduleDAL OVDSDal = new ViewDoctorScheduleDAL();
        ConfigsDal OCDal = new ConfigsDal();
        public void Process()
        {
            // Uses the ambient HttpContext, so this only works inside an ASP.NET request.
            var request = HttpContext.Current.Request;
            var response = HttpContext.Current.Response;

            // "styleA" and "styleD" share one loader; "Register" and any unknown action fall
            // through without writing a response.
            String action = request.Params.Get("action");
            switch (action)
            {
                //获取医生出诊表
                case "styleB":
                    LoadAll(request, response);
                    break;
                //获取专家出诊表
                case "styleC":
                    LoadResource(request, response);
                    break;
                //获取医生卡片
                case "styleA":
                    LoadDocCard(request, response);
                    break;
                //获取医生卡片
                case "styleD":
                    LoadDocCard(request, response);
                    break;
                //获取医生坐诊卡片
                case "styleE":
                    LoadStyleE(request, response);
                    break;
                //匿名请求设备号
                case "Register":
                    break;
                //医生坐诊卡片
                case "styleG":
                    LoadStyleG(request, response);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 加载全部医生数据
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void LoadAll(HttpRequest request, HttpResponse response)
        {
            string DeviceId = request.Params.Get("DeviceId");
            // The client sends a zero-based page; the DAL gets it one-based. For example, curPage
            // "0" becomes "1" here and is reported back as 0. Convert.ToInt32 turns a missing
            // value into 0, so that case also means the first page.
            int currPage = Convert.ToInt32(request.Params.Get("curPage")) + 1;
            string string_curPage = currPage.ToString();
            string pageSize = request.Params.Get("pageSize");
            // Boolean.Parse accepts only "true" or "false" (case-insensitive), so a missing or
            // other value throws before the try block; true maps to 1, false to 0.
            int isExport = int.Parse(Boolean.Parse(request.Params.Get("Expert")) ? "1" : "0");
            String docType = request.Params.Get("docType");
            ResponseModel oResponseModel = new ResponseModel();
            DoctorScheduleModel doctorScModel = new DoctorScheduleModel();
            List<ViewDoctorSchedule> lstViewDoctorSchedules = new List<ViewDoctorSchedule>();
            List<ViewDoctorSchedule> _lstViewDoctorSchedule = new List<ViewDoctorSchedule>();

            try
            {

                // Any docType containing "All" is replaced by the four fixed type names. Otherwise
                // the value is treated as a comma-separated list of types.
                if (docType.Contains("All"))
                {
                    docType = "GeneralDoctor,ExpertDoctor,SpecialDoctor,FamousDoctor";
                }
                string[] types = docType.Split(',');

                foreach (var item in types)
                {
                    docType = item;
                    // Each doctor type is queried with the same page number, page size and the
                    // constant "3". Results are appended in type order.
                    _lstViewDoctorSchedule = OVDSDal.GetScheduleByDeviceId(DeviceId, string_curPage, pageSize, docType, "3").ToList();
                    lstViewDoctorSchedules.AddRange(_lstViewDoctorSchedule);
                }


                doctorScModel.title = "出诊时间";
                if (lstViewDoctorSchedules != null || lstViewDoctorSchedules.Count > 0)
                {
                    List<Kept> kepts = new List<Kept>();
                    Kept kept = null;
                    //获取科室列表并且去重

                    var _lstViewDoctorSchedule2 = lstViewDoctorSchedules.Where(o => o.DepartmentID != "0").ToList();
                    // Rows with DepartmentID "0" are excluded, and one row is kept per
                    // DepartmentID to give the department headings.
                    List<ViewDoctorSchedule> lstDepartDoctor = _lstViewDoctorSchedule2.DistinctBy(a => a.DepartmentID).ToList();
                    foreach (var department in lstDepartDoctor)
                    {
                        kept = new Kept();
                        kept.keptId = department.DepartmentID;
                        kept.keptName = department.DepartmentName;
                        //循环科室下医生
                        //获取医生医生列表并去重
                        List<Doct> docts = new List<Doct>();
                        doctorScModel.totalSize = department.MaxPage;
                        doctorScModel.curPage = Convert.ToInt32(string_curPage) - 1;
                        Doct doct = null;
                        // Doctors are taken from the full result list, one entry per DoctorID
                        // within the current department.
                        List<ViewDoctorSchedule> lstDepartDoctor2 = lstViewDoctorSchedules.Where(a => a.DepartmentID == department.DepartmentID).ToList().DistinctBy(a => a.DoctorID).ToList();
                        foreach (var docter in lstDepartDoctor2)
                        {
                            doct = new Doct();
                            doct.doctorId = docter.DoctorID;
                            // The doctor id "PT001" is shown with a fixed label and an empty title
                            // instead of the name and title stored on the row.
                            if (doct.doctorId == "PT001")
                            {
                                doct.doctorName = "普通医生";
                                doct.doctorTitle = "";
                            }
                            else
                            {
                                doct.doctorName = docter.DoctorName;
                                doct.doctorTitle = docter.DoctorTitle;
                            }
                            // These are all of this doctor's rows in this department; the grid
                            // below filters them by session and weekday.
                            List<ViewDoctorSchedule> lstDoctorTime = lstViewDoctorSchedules.Where(a => a.DepartmentID == department.DepartmentID && a.DoctorID == docter.DoctorID).ToList();
                            DataItem dataticc = null;
                            List<DataItem> dataItems = null;
                            RowDataItem rowdataItems = null;
                            List<RowDataItem> lstRowDataItems = new List<RowDataItem>();
                            // Builds two rows, for WorkSessionID "1" and "2". The loop index is
                            // compared as a string against WorkSessionID.
                            for (int i = 1; i < 3; i++)
                            {

                                rowdataItems = new RowDataItem();
                                dataItems = new List<DataItem>();
                                // Seven columns, starting today and running forward one day at a
                                // time, so the first column is always today.
                                for (int j = 0; j < 7; j++)
                                {
                                    dataticc = new DataItem();
                                    List<ViewDoctorSchedule> lstDoctorTime2 = new List<ViewDoctorSchedule>();
                                    DayOfWeek day = DateTime.Today.AddDays(j).DayOfWeek;
                                    // Converts .NET's Sunday = 0 numbering to Monday = 1 … Sunday
                                    // = 7 to match WeekdayNum. For example, if today is Saturday,
                                    // j = 0, 1, 2 give 6, 7, 1.
                                    int weekday = day == DayOfWeek.Sunday ? 7 : (int)day;
                                    lstDoctorTime2 = lstDoctorTime.Where(a => a.WorkSessionID == i.ToString() && a.WeekdayNum == weekday).ToList();
                                    dataticc.itemName = GetWeekday(weekday);
                                    dataticc.itemDate = DateTime.Today.AddDays(j).ToString("MM-dd");
                                    if (lstDoctorTime2 != null && lstDoctorTime2.Count > 0)
                                    {

                                        // Only the first matching row's session name is shown;
                                        // more rows for the same session and weekday are ignored.
                                        dataticc.itemValue = lstDoctorTime2.FirstOrDefault().WorkSessionName;

                                    }
                                    else
                                    {
                                        // An empty string marks a day with no session, so every
                                        // row always has seven cells.
                                        dataticc.itemValue = "";
                                    }
                                    dataItems.Add(dataticc);
                                }

                                rowdataItems.dataItems = dataItems;
                                lstRowDataItems.Add(rowdataItems);
                            }
                            doct.rowDataItems = lstRowDataItems;
                            docts.Add(doct);
                        }
                        kept.docts = docts;
                        kepts.Add(kept);
                    }
                    doctorScModel.kepts = kepts;
                }
                // The final page count is the highest MaxPage among rows whose Row is 0.
                doctorScModel.totalSize =Convert.ToInt32(lstViewDoctorSchedules.Where(p => p.Row == 0).OrderByDescending(p => p.MaxPage).FirstOrDefault().MaxPage);
                doctorScModel.curPage = Convert.ToInt32(string_curPage) - 1;
                nlog.Debug("排班屏ALL--END");
            }
            catch (Exception ex)
            {
                oResponseModel.Fourth = ex.Message;
                oResponseModel.First = false;
                // Rethrowing skips ResponseWrite below, so a failure produces no schedule model in
                // the response.
                throw ex;
            }
            // Hands the finished model to ResponseWrite for output.
            ResponseWrite(doctorScModel);
        }

        /// <summary>
        /// 加载专家数据
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void LoadResource(HttpRequest request, HttpResponse response)
        {
            string DeviceId = request.Params.Get("DeviceId");
            int currPage = Convert.ToInt32(request.Params.Get("curPage")) + 1;
            string string_curPage = currPage.ToString();
            string pageSize = request.Params.Get("pageSize");
            int isExport = int.Parse(Boolean.Parse(request.Params.Get("Expert")) ? "1" : "0");

            ResponseModel oResponseModel = new ResponseModel();
            DoctorScheduleModel doctorScModel = new DoctorScheduleModel();

            try
            {
                // Unlike LoadAll, the expert flag is passed to the DAL here, and there is a single
                // query with no doctor-type loop.
                List<ViewDoctorSchedule> LVDoctorSchedules = OVDSDal.GetViewDoctorResource(DeviceId, string_curPage, pageSize, isExport).ToList();
                doctorScModel.title = "今日专家出诊";
                if (LVDoctorSchedules != null || LVDoctorSchedules.Count > 0)
                {
                    List<Kept> kepts = new List<Kept>();
                    Kept kept = null;
                    //获取科室列表并且去重

                    var _lstViewDoctorSchedule2 = LVDoctorSchedules.Where(o => o.DepartmentID != null).ToList();
                    List<ViewDoctorSchedule> lstDepartDoctor = _lstViewDoctorSchedule2.DistinctBy(a => a.DepartmentID).ToList();
                    foreach (var department in lstDepartDoctor)
                    {
                        kept = new Kept();
                        kept.keptId = department.DepartmentID;
                        kept.keptName = department.DepartmentName;
                        doctorScModel.totalSize = department.MaxPage;
                        doctorScModel.curPage = Convert.ToInt32(string_curPage) - 1;


                        //循环科室下医生
                        List<Doct> docts = new List<Doct>();
                        //获取医生医生列表并去重
                        Doct doct = null;

                        List<ViewDoctorSchedule> lstDepartDoctor2 = LVDoctorSchedules.Where(a => a.DepartmentID == department.DepartmentID).ToList().DistinctBy(a => a.DoctorID).ToList();
                        foreach (var docter in lstDepartDoctor2)
                        {
                            doct = new Doct();
                            doct.doctorId = docter.DoctorID;
                            doct.doctorName = docter.DoctorName;
                            doct.doctorTitle = docter.DoctorTitle;
                            // The session name shown next to the doctor comes from the doctor's
                            // first row in this department.
                            doct.WorkSessionName = docter.WorkSessionName;
                            List<ViewDoctorSchedule> lstDoctorTime = LVDoctorSchedules.Where(a => a.DepartmentID == department.DepartmentID && a.DoctorID == docter.DoctorID).ToList();
                            DataItem dataticc = null;
                            List<DataItem> dataItems = null;
                            RowDataItem rowdataItems = null;
                            List<RowDataItem> lstRowDataItems = new List<RowDataItem>();
                            // Two rows, for WorkSessionID "1" and "2", each with four cells.
                            for (int i = 1; i < 3; i++)
                            {

                                rowdataItems = new RowDataItem();
                                dataItems = new List<DataItem>();
                                for (int j = 0; j < 4; j++)
                                {
                                    dataticc = new DataItem();
                                    // Every cell uses today's weekday (Monday = 1 … Sunday = 7),
                                    // so this view only shows today's sessions.
                                    int weekday = DateTime.Today.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)DateTime.Today.DayOfWeek;
                                    List<ViewDoctorSchedule> lstDoctorTime2 = lstDoctorTime.Where(a => a.WorkSessionID == i.ToString() && a.WeekdayNum == weekday).ToList();
                                    // The same filtered rows go into every cell; the column index
                                    // j alone decides which field SetResourceDateItem reports (0
                                    // time, 1 amount, 2 booked amount, 3 status).
                                    dataticc = SetResourceDateItem(lstDoctorTime2, j);
                                    dataItems.Add(dataticc);
                                }

                                rowdataItems.dataItems = dataItems;
                                lstRowDataItems.Add(rowdataItems);
                            }
                            doct.rowDataItems = lstRowDataItems;
                            docts.Add(doct);
                        }
                        kept.docts = docts;
                        kepts.Add(kept);
                    }
                    doctorScModel.kepts = kepts;
                }
                // The page count is taken from the first row whose Row is 0, in DAL order, without
                // sorting by MaxPage.
                doctorScModel.totalSize =Convert.ToInt32(LVDoctorSchedules.Where(p => p.Row == 0).FirstOrDefault().MaxPage);
                doctorScModel.curPage = Convert.ToInt32(string_curPage) - 1;
            }
            catch (Exception ex)
            {
                oResponseModel.Fourth = ex.Message;
                oResponseModel.First = false;
                throw ex;
            }
            ResponseWrite(doctorScModel);
        }

        /// <summary>
        /// 加载医生卡片数据
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void LoadDocCard(HttpRequest request, HttpResponse response)
        {
            string DeviceId = request.Params.Get("DeviceId");
            // Convert.ToInt32 gives 0 when this is missing; the value is passed to both DAL
            // queries as it is.
            int isShowScheduleTime = Convert.ToInt32(request.Params.Get("isShowScheduleTime"));
            string string_curPage = (Convert.ToInt32(request.Params.Get("curPage")) + 1).ToString();
            string pageSize = request.Params.Get("pageSize");
            // IsToday decides which DAL query is used. Boolean.Parse throws if it is missing.
            bool IsToday = Boolean.Parse(request.Params.Get("IsToday"));
            int isExport = int.Parse(Boolean.Parse(request.Params.Get("Expert")) ? "1" : "0");
            String docType = request.Params.Get("docType");

            ResponseModel oResponseModel = new ResponseModel();
            ScheduleModel doctorScModel = new ScheduleModel();

            try
            {
                List<ViewDoctorCard> viewDoctorCards = new List<ViewDoctorCard>();
                List<ViewDoctorCard> _viewDoctorCards = new List<ViewDoctorCard>();

                // Without the today flag, cards are fetched per doctor type, as in LoadAll; with
                // it, one query filtered by the expert flag is used.
                if(!IsToday)
                {
                    if (docType.Contains("All"))
                    {
                        docType = "GeneralDoctor,ExpertDoctor,SpecialDoctor,FamousDoctor";
                    }
                    string[] types = docType.Split(',');

                    foreach (var item in types)
                    {
                        docType =item; 
                       // This call takes the page number before the page size; the today query
                       // below takes them in the reverse order.
                       _viewDoctorCards = OVDCDal.GetIntroduceByDeviceId(DeviceId, string_curPage, pageSize, docType, isShowScheduleTime).ToList();
                        viewDoctorCards.AddRange(_viewDoctorCards);
                    }
                }
                else
                {
                    viewDoctorCards = OVDCDal.GetViewDoctorCardTodayByPage(DeviceId, isShowScheduleTime, pageSize, string_curPage, isExport).ToList();

                }
               
                // The parameter value of this configuration entry is used as the prefix of each
                // doctor's image path.
                Configs oConfig = OCDal.oGetConfigByParamCode("0100002");
                List<Doctors> dts = new List<Doctors>();
                Doctors dt = null;
                if (viewDoctorCards.Count > 0)
                {
                    foreach (var doctor in viewDoctorCards)
                    {
                        // Cards with ID 0 are not doctors; they are skipped here and used only for
                        // the page count below.
                        if (doctor.ID == 0)
                        {
                            continue;
                        }
                        dt = new Doctors();
                        dt.doctorId = doctor.DoctorID;
                        dt.departmentName = doctor.DepartmentName;
                        dt.doctorInfo = doctor.DoctorIntroduction;
                        dt.doctorName = doctor.DoctorName;
                        dt.doctorTitle = doctor.DoctorTitle;
                        // For DoctorID "D01" the image path is the configured prefix followed by
                        // "/opt/resources/doctor/D01.png".
                        dt.doctorImage = oConfig.ParamValue + "/opt/resources/doctor/" + doctor.DoctorID +".png";
                        // Every returned card gets the same fixed schedule label.
                        dt.schedule = "出诊";
                        dts.Add(dt);
                    }
                }
                // The page count is the highest MaxPage among cards with ID 0.
                doctorScModel.totalSize = Convert.ToInt32(viewDoctorCards.Where(p => p.ID == 0).OrderByDescending(p => p.MaxPage).FirstOrDefault().MaxPage);
                doctorScModel.curPage = Convert.ToInt32(string_curPage) - 1;
                // The doctor list is set through setDoctors rather than by assigning a property.
                doctorScModel.setDoctors(dts);
            }
            catch (Exception ex)
            {
                oResponseModel.Fourth = ex.Message;
                oResponseModel.First = false;
                throw ex;
            }
            ResponseWrite(doctorScModel);
        }

        /// <summary>
        /// 加载坐诊医生卡片数据
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void LoadStyleE(HttpRequest request, HttpResponse response)
        {
            string DeviceId = request.Params.Get("DeviceId");
            string string_curPage = (Convert.ToInt32(request.Params.Get("curPage")) + 1).ToString();
            string pageSize = request.Params.Get("pageSize");
            bool IsToday = Boolean.Parse(request.Params.Get("IsToday"));
            int isExport = int.Parse(Boolean.Parse(request.Params.Get("Expert")) ? "1" : "0");

            ResponseModel oResponseModel = new ResponseModel();
            ScheduleModelE doctorScModel = new ScheduleModelE();
            try
            {
                List<ViewDoctorCard> viewDoctors = new List<ViewDoctorCard>();
                // Chooses between the general and the today-only style E query; both take the page
                // size before the page number.
                if (!IsToday)
                {
                    viewDoctors = OVDCDal.GetViewDoctorScheduleStyleE(DeviceId, pageSize, string_curPage, isExport).ToList();
                }
                else
                {
                    viewDoctors = OVDCDal.GetViewDoctorScheduleTodayStyleE(DeviceId, pageSize, string_curPage, isExport).ToList();
                }
               Configs oConfig = OCDal.oGetConfigByParamCode("0100002");
                List<DoctorsE> doctorEnew = new List<DoctorsE>();
                DoctorsE dtE = null;
                if (viewDoctors.Count > 0)
                {    
                    foreach (ViewDoctorCard doctor in viewDoctors)
                    {
                        // Cards with ID 0 are skipped as doctors and are used for the page count.
                        if (doctor.ID == 0)
                        {
                            continue;
                        }
                        dtE = new DoctorsE();
                        dtE.doctorId = doctor.DoctorID;
                        dtE.departmentName = doctor.DepartmentName;
                        dtE.doctorInfo = doctor.DoctorIntroduction;
                        dtE.doctorName = doctor.DoctorName;
                        dtE.doctorTitle = doctor.DoctorTitle;
                        dtE.doctorImage = oConfig.ParamValue + "/opt/resources/doctor/" + doctor.DoctorID + ".png";
                        dtE.WorkSessionName = doctor.WorkSessionName;
                        doctorEnew.Add(dtE);
                    }
                    
                    // Sets the page count from the first card in the list.
                    doctorScModel.totalPage = Convert.ToInt32(viewDoctors.FirstOrDefault().MaxPage);
                }
                // This replaces the value set inside the branch, so the reported page count comes
                // from the first card whose ID is 0.
                doctorScModel.totalPage = Convert.ToInt32(viewDoctors.Where(p => p.ID == 0).FirstOrDefault().MaxPage);
                doctorScModel.curPage = Convert.ToInt32(string_curPage) - 1;
                doctorScModel.setDoctors(doctorEnew);
            }
            catch (Exception ex)
            {
                oResponseModel.Fourth = ex.Message;
                oResponseModel.First = false;
                throw ex;
            }
            ResponseWrite(doctorScModel);
        }

        /// <summary>
        /// 医生坐诊卡片
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public void LoadStyleG(HttpRequest request, HttpResponse response)
        {
            string DeviceId = request.Params.Get("DeviceId");
            string curpage = (Convert.ToInt32(request.Params.Get("curPage"))+1).ToString();
            string pageSize = request.Params.Get("pageSize");
            int isExport = int.Parse(Boolean.Parse(request.Params.Get("Expert")) ? "1" : "0");

            ResponseModel oResponseModel = new ResponseModel();
            // This Doct is fully qualified because another type named Doct is used by LoadAll and
            // LoadResource.
            WIT120.HWG.Model.Exchange.Schedule.StyleG.Doct doct = new WIT120.HWG.Model.Exchange.Schedule.StyleG.Doct();
            List<WIT120.HWG.Model.Exchange.Schedule.StyleG.Doct> doctlist = new List<WIT120.HWG.Model.Exchange.Schedule.StyleG.Doct>();
            TimeSection ts = new TimeSection();
            List<TimeSection> tslist = new List<TimeSection>();
            Dept dept = new Dept();
            List<Dept> deptlist = new List<Dept>();
            DoctorScheduleModel1 dsmodel1 = new DoctorScheduleModel1();
            List<ViewDoctorSchedule> listdoct = new List<ViewDoctorSchedule>();
            List<ViewDoctorSchedule> tsdoct = new List<ViewDoctorSchedule>();
            List<ViewDoctorSchedule> tsdoct2 = new List<ViewDoctorSchedule>();
            try
            {

                // Fetches the whole schedule for the device; paging for this style is done in
                // memory below.
                listdoct = OVDSDal.GetScheduleStyleG(DeviceId);

                dsmodel1.Tag = null;
                // Fixed check code sent with every style G response.
                dsmodel1.checkCode = "StyleGScheduleModel";
                // With the expert flag set, only rows whose IsSpecialist equals the specialist
                // label are kept.
                listdoct = isExport == 1 ? listdoct.Where(x => x.IsSpecialist == "专家").ToList() : listdoct;
                if (listdoct != null || listdoct.Count > 0)
                {
                    dsmodel1.deptList = new List<Dept>();

                    foreach (var item1 in listdoct)
                    {
                        // A new department starts whenever DepartmentID differs from that of the
                        // previous department built. Rows therefore need to arrive grouped by
                        // department, or a department is added again each time it reappears.
                        if (dept.deptCode != item1.DepartmentID)
                        {
                            dept = new Dept();
                            dept.deptCode = item1.DepartmentID;
                            dept.deptName = item1.DepartmentName;
                            // All rows of this department are collected and then split into time
                            // sections.
                            tsdoct = listdoct.Where(x => x.DepartmentID == dept.deptCode).ToList();
                            tslist = new List<TimeSection>();
                            ts = new TimeSection();
                            foreach (var item2 in tsdoct)
                            {
                                // A new time section starts when WorkSessionName changes, so
                                // within a department the rows need to be grouped by session name.
                                if (ts.name != item2.WorkSessionName)
                                {
                                    ts = new TimeSection();
                                    ts.name = item2.WorkSessionName;
                                    // The doctors in a section are every row of the department
                                    // with that session name, in list order, with no removal of
                                    // duplicates.
                                    tsdoct2 = tsdoct.Where(x => x.WorkSessionName == ts.name).ToList();
                                    doctlist = new List<WIT120.HWG.Model.Exchange.Schedule.StyleG.Doct>();

                                    foreach (var item3 in tsdoct2)
                                    {

                                        doct = new WIT120.HWG.Model.Exchange.Schedule.StyleG.Doct();
                                        doct.doctorId = item3.DoctorID;
                                        doct.doctorName = item3.DoctorName;
                                        doct.doctorTitle = item3.DoctorTitle;
                                        doctlist.Add(doct);

                                    }
                                    ts.doctList = doctlist;
                                    tslist.Add(ts);

                                }

                            }

                            dept.timeSections = tslist;
                            dsmodel1.deptList.Add(dept);
                        }
                    }
                    // Pages the department list in memory. For pageSize 5 and curpage 2 (client
                    // sent 1), Take(10) then Skip(5) leaves departments 6 to 10.
                    dsmodel1.deptList = dsmodel1.deptList.Take(int.Parse(pageSize) * int.Parse(curpage)).Skip(int.Parse(pageSize) * (int.Parse(curpage) - 1)).ToList();
                    dsmodel1.curPage = (int.Parse(curpage) - 1);
                    // Page count is the number of distinct departments divided by pageSize,
                    // rounded up. For example, 12 departments and pageSize 5 give 12 / 5 + 1 = 3,
                    // and 10 departments give exactly 2. pageSize must parse as a positive
                    // integer, or this division throws.
                    if (listdoct.DistinctBy(p => new { p.DepartmentID }).Count() % int.Parse(pageSize) == 0)
                    {
                        dsmodel1.totalPage = listdoct.DistinctBy(p => new { p.DepartmentID }).Count() / int.Parse(pageSize);

                    }
                    else
                    {
                        dsmodel1.totalPage = (listdoct.DistinctBy(p => new { p.DepartmentID }).Count() / int.Parse(pageSize)) + 1;
                    }

                }
            }
            catch (Exception ex)
            {
                oResponseModel.Fourth = ex.Message;
                oResponseModel.First = false;
                throw ex;
            }

            ResponseWrite(dsmodel1);
        }

        /// <summary>
        /// Maps Monday = 1 … Saturday = 6 to Chinese weekday labels. 0, 7 and any other value give
        /// a Sunday label; 0 uses a different wording from 7 and the default.
        /// </summary>
        public String GetWeekday(int daynum)
        {
            switch (daynum)
            {
                case 0:
                    return "星期天";
                case 1:
                    return "星期一";
                case 2:
                    return "星期二";
                case 3:
                    return "星期三";
                case 4:
                    return "星期四";
                case 5:
                    return "星期五";
                case 6:
                    return "星期六";
                case 7:
                    return "星期日";
                default:
                    return "星期日";
            }
        }

        /// <summary>
        /// daynum is a column index, not a day. Values 0 to 3 select the session text, the resource
        /// amount, the booked amount or the status of the first row in the list.
        /// </summary>
        public DataItem SetResourceDateItem(List<ViewDoctorSchedule> list, int daynum)
        {
            DataItem dataticc = new DataItem();
            switch (daynum+1)
            {
                case 1:
                    dataticc.itemName = "出诊时间";
                    if (list != null && list.Count > 0)
                    {

                        // Prefers WorkSession and falls back to WorkSessionName when it is null.
                        dataticc.itemValue = list.FirstOrDefault().WorkSession != null ? list.FirstOrDefault().WorkSession : list.FirstOrDefault().WorkSessionName;

                    }
                    else
                    {
                        // With a null or empty list, the label is still set and the value is an
                        // empty string, so the column keeps its heading.
                        dataticc.itemValue = "";
                    }
                    return dataticc;
                case 2:
                    dataticc.itemName = "号量";
                    if (list != null && list.Count > 0)
                    {

                        dataticc.itemValue = list.FirstOrDefault().ResourceAmount.ToString();

                    }
                    else
                    {
                        dataticc.itemValue = "";
                    }
                    return dataticc;
                case 3:
                    dataticc.itemName = "已挂号量";

                    if (list != null && list.Count > 0)
                    {

                        dataticc.itemValue = list.FirstOrDefault().PromptedAmount.ToString();

                    }
                    else
                    {
                        dataticc.itemValue = "";
                    }
                    return dataticc;
                case 4:
                    dataticc.itemName = "出诊状态";
                    if (list != null && list.Count > 0)
                    {

                        dataticc.itemValue = list.FirstOrDefault().Status;

                    }
                    else
                    {
                        dataticc.itemValue = "";
                    }
                    return dataticc;
                default:
                    // Any other index returns an item with neither name nor value set.
                    return dataticc;
            }

        }

    }
}
